using System;
using System.Collections;
using System.Reflection;

namespace NORNERIO.Algo.PDI
{
    public static class DeepCopyHelper
    {
        /// <summary>
        /// Recursive copy over public members only. The type needs a public parameterless
        /// constructor, or Activator throws. Null returns null.
        /// </summary>
        public static object Copy(this object obj)
        {
            if (obj == null)
                return null;
            object objValue;
            Type objType = obj.GetType();
            // A boxed value type is returned as is. Storing it in a field or property copies the
            // value anyway.
            if (objType.IsValueType)
            {
                objValue = obj;
            }
            else
            {
                objValue = Activator.CreateInstance(objType);
                MemberInfo[] members = obj.GetType().GetMembers();
                foreach (MemberInfo member in members)
                {

                    if (member.MemberType == MemberTypes.Field)
                    {
                        FieldInfo f = (FieldInfo)member;

                        object oldValue = f.GetValue(obj);

                        // ICloneable members copy themselves and everything else recurses. A
                        // string's Clone returns the same instance, so strings stay shared.
                        if (oldValue is ICloneable)
                            f.SetValue(objValue, (oldValue as ICloneable).Clone());
                        else
                            f.SetValue(objValue, Copy(oldValue));
                    }
                    else if (member.MemberType == MemberTypes.Property)
                    {
                        PropertyInfo p = (PropertyInfo)member;
                        // Properties without a public setter, and indexers such as a dictionary's
                        // Item, are skipped, so their values are not carried into the copy.
                        MethodInfo mSet = p.GetSetMethod(false);
                        if (mSet != null && p.GetIndexParameters().Length == 0)
                        {
                            object oldValue = p.GetValue(obj, null);
                            if (oldValue is ICloneable)
                                p.SetValue(objValue, (oldValue as ICloneable).Clone(), null);
                            else
                                p.SetValue(objValue, Copy(oldValue), null);
                        }
                    }
                }
                // A list's elements sit behind its indexer, which is skipped above, so they are
                // copied one by one in the same way.
                if (obj is IList)
                    foreach (object oldValue in (IList)obj)
                        ((IList)objValue).Add(oldValue is ICloneable ? (oldValue as ICloneable).Clone() : Copy(oldValue));
            }
            return objValue;
        }

    }
}
