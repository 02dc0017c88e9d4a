using System;

namespace NORNERIO.Define
{
    /// <summary>
    /// The place of a setting in the property editor; PropertySorter lists by it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : Attribute
    {
        private readonly int m_nOrder;

        public PropertyOrderAttribute(int nOrder)
        {
            m_nOrder = nOrder;
        }

        public int Order
        {
            get { return m_nOrder; }
        }
    }
}
