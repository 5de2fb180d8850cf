using System;

namespace LANNERIO.DataTypes
{
//<auto_generated>
    public partial struct U24 : IComparable
    {
        public int CompareTo(object obj)
        {
            // A null argument sorts first, as IComparable requires.
            if (obj == null) return 1;
            if (obj is U24)
            {
                U24 objU24 = (U24)obj;
                // Ordering uses the raw integer.
                return value.CompareTo(objU24.value);
            }
            else
                throw new ArgumentException("Object is not a U24");
        }
    }
//</auto_generated>
}
