/*
 * Holds a 24-bit unsigned number, 0 to 0xFFFFFF, in an int. Each operator sends its int result
 * through the constructor. Leaving the range therefore throws OverflowException instead of
 * wrapping.
 */
using System;

namespace LANNERIO.DataTypes
{
//<auto_generated>
    [Serializable]
    public partial struct U24
    {
        const int maxValue = 0xffffff;
        const int minValue = 0x00;
        public static readonly U24 MaxValue = new U24(maxValue);
        public static readonly U24 MinValue = new U24(minValue);
        public int value;
        public U24(int x)
        {
            // The operators depend on this check: 0xFFFFFF + 1 and 0 - 1 both throw here.
            if (x > maxValue || x < minValue) throw new OverflowException();
            value = x;
        }
        public static U24 operator +(U24 x, U24 y)
        {
            return new U24(checked(x.value + y.value));
        }
        public static U24 operator ++(U24 x)
        {
            return new U24(checked(++x.value));
        }
        public static U24 operator --(U24 x)
        {
            return new U24(checked(--x.value));
        }
        public static U24 operator +(U24 x)
        {
            return new U24(x.value);
        }
        public static U24 operator -(U24 x, U24 y)
        {
            return new U24(checked(x.value - y.value));
        }
        public static U24 operator *(U24 x, U24 y)
        {
            // Large products overflow int inside checked first, so 0x10000 * 0x10000 throws before
            // the constructor runs; smaller products above 0xFFFFFF throw in the constructor.
            return new U24(checked(x.value * y.value));
        }
        public static U24 operator /(U24 x, U24 y)
        {
            // A zero divisor throws DivideByZeroException.
            return new U24(x.value / y.value);
        }
        public static U24 operator -(U24 x)
        {
            return new U24(checked(0 - x.value));
        }
        public static U24 operator <<(U24 x, int n)
        {
            // Shifting 0x800000 left by 1 gives 0x1000000, and shifting it by 8 sets the sign bit;
            // both fall outside the range and throw.
            return new U24(x.value << n);
        }
        public static U24 operator >>(U24 x, int n)
        {
            return new U24(x.value >> n);
        }
        public static bool operator ==(U24 x, U24 y) { return x.value == y.value; }
        public static bool operator !=(U24 x, U24 y) { return x.value != y.value; }
        public static bool operator >(U24 x, U24 y) { return x.value > y.value; }
        public static bool operator <(U24 x, U24 y) { return x.value < y.value; }
        public static bool operator >=(U24 x, U24 y) { return x.value >= y.value; }
        public static bool operator <=(U24 x, U24 y) { return x.value <= y.value; }
        public static bool operator true(U24 x) { return x.value != 0; }
        public static bool operator false(U24 x) { return x.value == 0; }
        public static implicit operator U24(int x) { return new U24(x); }
        public static implicit operator int(U24 x) { return x.value; }
        /// <summary>
        /// Every value up to 0xFFFFFF fits the 24-bit float significand, so this conversion is
        /// exact.
        /// </summary>
        public static explicit operator float(U24 x) { return x.value; }
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public override string ToString()
        {
            return ((int)this).ToString();
        }
        public string ToString(string format)
        {
            return ((int)this).ToString(format);
        }
        public static U24 Parse(string s)
        {
            // int.Parse accepts any int text; values outside 0 to 0xFFFFFF then throw in the
            // constructor.
            return (U24)int.Parse(s);
        }
    }
//</auto_generated>
}
