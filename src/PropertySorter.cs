/*
 * Orders a settings object's properties for the property editor. GetPropertiesSupported turns
 * property listing on, and GetProperties sorts the descriptors it gets from TypeDescriptor.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace NORNERIO.Define
{
    /// <summary>
    /// Lists a settings object's properties by PropertyOrder, ties by name, as the property editor
    /// shows them.
    /// </summary>
    public class PropertySorter : ExpandableObjectConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(value, attributes);
            // A property without PropertyOrder counts as order 0, so it comes before those with a
            // positive order. Equal orders go by ordinal name, where uppercase letters come before
            // lowercase ones.
            string[] aNames = pdc.Cast<PropertyDescriptor>()
                .OrderBy(pd => (pd.Attributes[typeof(PropertyOrderAttribute)] as PropertyOrderAttribute)?.Order ?? 0)
                .ThenBy(pd => pd.Name, StringComparer.Ordinal)
                .Select(pd => pd.Name)
                .ToArray();
            return pdc.Sort(aNames);
        }
    }
}
