using System;

namespace LANNERIO.DataTypes
{
//<auto_generated>
    public partial struct SFrac16 : IComparable
    {
        public int CompareTo(object obj)
        {
            // A null argument throws instead of returning 1.
            if (obj == null) throw new NullReferenceException();
            if (obj is SFrac16)
            {
                SFrac16 objSFrac16 = (SFrac16)obj;
                // The comparison goes through float, so it can order values differently from the <
                // and > operators.
                return ((float)this).CompareTo((float)objSFrac16);
            }
            else
                throw new ArgumentException("Object is not a SFrac16");
        }
    }
//</auto_generated>
}
