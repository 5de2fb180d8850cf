using System;

namespace LANNERIO.DataTypes
{
//<auto_generated>
    public partial struct Frac16 : IComparable
    {
        /// <summary>
        /// A number out of range is clamped to MaxValue or MinValue; it is compared as a float,
        /// since the cast throws OverflowException for it.
        /// </summary>
        public static Frac16 ToFrac16(float number)
        {
            if (number > (float)MaxValue)
                return MaxValue;
            else if (number < (float)MinValue)
                return MinValue;
            else
                return (Frac16)number;
        }
        public static Frac16 ToFrac16ByScale(float number, float max)
        {
            // The input is normalised to the ratio number / max and scaled by 32767/32768, so
            // number == max maps to just under 1.0.
            return ToFrac16(number / max * short.MaxValue / 32768);
        }
        public int CompareTo(object obj)
        {
            // A null argument sorts first, as IComparable requires.
            if (obj == null) return 1;
            if (obj is Frac16)
            {
                Frac16 objFrac16 = (Frac16)obj;
                return ((float)this).CompareTo((float)objFrac16);
            }
            else
                throw new ArgumentException("Object is not a Frac16");
        }
    }
//</auto_generated>
}
