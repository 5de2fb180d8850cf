/*
 * Holds a signed Q15 fixed-point fraction: RAW is the value times 32768, so the range is -1 to
 * 32767/32768. Each operator widens to int, rescales products and quotients by 32768, and passes
 * the result through Normelise, which clamps to MinValue or MaxValue instead of wrapping.
 * Conversion from float or double throws OverflowException out of range, and formatting and
 * parsing go through float.
 */
using System;

namespace LANNERIO.DataTypes
{
//<auto_generated>
    [Serializable]
    public partial struct Frac16
    {
        public static readonly Frac16 Epsilon = new Frac16(1);
        public static readonly Frac16 MaxValue = new Frac16(short.MaxValue);
        public static readonly Frac16 MinValue = new Frac16(short.MinValue);
        /// <summary>
        /// Two's-complement count of 1/32768 steps; Epsilon is one step.
        /// </summary>
        public short RAW;
        public Frac16(short x) { RAW = x; }
        public static Frac16 operator +(Frac16 x, Frac16 y)
        {
            return Normelise(checked(x.RAW + y.RAW));
        }
        public static Frac16 operator ++(Frac16 x)
        {
            return Normelise(checked(x.RAW + Epsilon.RAW));
        }
        public static Frac16 operator --(Frac16 x)
        {
            return Normelise(checked(x.RAW - Epsilon.RAW));
        }
        public static Frac16 operator +(Frac16 x)
        {
            return Normelise(x.RAW);
        }
        public static Frac16 operator -(Frac16 x, Frac16 y)
        {
            return Normelise(checked(x.RAW - y.RAW));
        }
        public static Frac16 operator *(Frac16 x, Frac16 y)
        {
            // The int product of two Q15 values has 30 fraction bits, so dividing by 32768 returns
            // it to Q15, truncating toward zero: 16384 * 16384 (0.5 * 0.5) gives 8192 (0.25). Only
            // -1 * -1 reaches 32768, which saturates to MaxValue.
            return Normelise(checked(x.RAW * y.RAW) / 32768);
        }
        public static Frac16 operator /(Frac16 x, Frac16 y)
        {
            if (y.RAW != 0)
            {
                // The dividend is pre-scaled by 32768 so the quotient stays Q15: 8192 * 32768 /
                // 16384 = 16384, that is 0.25 / 0.5 = 0.5.
                return Normelise(checked(x.RAW * 32768) / y.RAW);
            }
            else
            {
                // A zero divisor yields the bound that matches the dividend's sign, and zero for 0
                // / 0.
                return x.RAW > 0 ? MaxValue : x.RAW < 0 ? MinValue : (Frac16)0;
            }
        }
        public static Frac16 operator -(Frac16 x)
        {
            return Normelise(checked(0 - x.RAW));
        }
        public static Frac16 operator <<(Frac16 x, int n)
        {
            // The shift runs on the int, so bits pushed past bit 15 saturate in Normelise instead
            // of being dropped.
            return Normelise(x.RAW << n);
        }
        public static Frac16 operator >>(Frac16 x, int n)
        {
            return Normelise(x.RAW >> n);
        }
        public static bool operator ==(Frac16 x, Frac16 y) { return x.RAW == y.RAW; }
        public static bool operator !=(Frac16 x, Frac16 y) { return x.RAW != y.RAW; }
        public static bool operator >(Frac16 x, Frac16 y) { return x.RAW > y.RAW; }
        public static bool operator <(Frac16 x, Frac16 y) { return x.RAW < y.RAW; }
        public static bool operator >=(Frac16 x, Frac16 y) { return x.RAW >= y.RAW; }
        public static bool operator <=(Frac16 x, Frac16 y) { return x.RAW <= y.RAW; }
        public static bool operator true(Frac16 x) { return x.RAW != 0; }
        public static bool operator false(Frac16 x) { return x.RAW == 0; }
        public static implicit operator Frac16(float x)
        {
            if (x > (float)MaxValue)
            {
                throw new OverflowException();
            }
            if (x < (float)MinValue)
            {
                throw new OverflowException();
            }
            // The product is truncated toward zero, so 0.5f gives 16384 and magnitudes below
            // 1/32768 give zero.
            return Normelise(checked((int)(x * 32768f)));
        }
        public static explicit operator float(Frac16 x) { return x.RAW / 32768f; }
        public static implicit operator Frac16(double x) { return (Frac16)(float)x; }
        public static explicit operator double(Frac16 x) { return (float)x; }
        public static Frac16 Abs(Frac16 x)
        {
            return Normelise(x.RAW >= 0 ? x.RAW : checked(0 - x.RAW));
        }
        static Frac16 Normelise(int x)
        {
            // Saturates instead of wrapping, so the 32768 produced by negating -32768 becomes
            // 32767.
            if (x >= 32768) x = MaxValue.RAW;
            else if (x < -32768) x = MinValue.RAW;
            return new Frac16(checked((short)x));
        }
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
            return ((float)this).ToString();
        }
        public string ToString(string format)
        {
            return ((float)this).ToString(format);
        }
        public static Frac16 Parse(string s)
        {
            return (Frac16)float.Parse(s);
        }
        public static bool TryParse(string s, out Frac16 value)
        {
            bool success = false;
            // Any parse or range failure is swallowed, leaving value at zero and returning false.
            value = 0;
            try
            {
                value = (Frac16)float.Parse(s);
                success = true;
            }
            catch
            {
            }
            return success;
        }
    }
//</auto_generated>
}
