using System;

namespace LANNERIO.DataTypes
{
//<auto_generated>
    public partial struct SFrac16 : IComparable
    {
        public int CompareTo(object obj)
        {
            // A null argument sorts first, as IComparable requires.
            if (obj == null) return 1;
            if (obj is SFrac16)
            {
                SFrac16 objSFrac16 = (SFrac16)obj;
                // The comparison goes through float, as the < and > operators do.
                return ((float)this).CompareTo((float)objSFrac16);
            }
            else
                throw new ArgumentException("Object is not a SFrac16");
        }
    }
//</auto_generated>
}
