/*
 * Represents a software floating-point number: a Q15 Frac16 mantissa times 2 raised to the sbyte
 * scale. Arithmetic works on mantissas and scales separately and ends in Scale, which shifts the
 * mantissa up to at least 0.5 in magnitude and lowers the scale to match. That gives == one form
 * to compare field by field. Ordering, formatting and conversion to Frac16 go through float.
 */
using System;
using System.Xml.Serialization;

namespace LANNERIO.DataTypes
{
//<auto_generated>
    [Serializable]
    public partial struct SFrac16
    {
        public static readonly SFrac16 Epsilon = new SFrac16(1, sbyte.MinValue);
        public static readonly SFrac16 MaxValue = new SFrac16(short.MaxValue, sbyte.MaxValue);
        public static readonly SFrac16 MinValue = new SFrac16(short.MinValue, sbyte.MaxValue);
        /// <summary>
        /// XML serialization skips this field and carries the same raw bits through the value
        /// property, alongside scale.
        /// </summary>
        [XmlIgnore] public Frac16 frac16;
        public short value
        {
            get { return frac16.RAW; }
            set { frac16.RAW = value; }
        }
        public sbyte scale;
        public SFrac16(short x, sbyte scale) { this.frac16.RAW = x; this.scale = scale; }
        public static SFrac16 operator +(SFrac16 x, SFrac16 y)
        {
            // Both mantissas are halved so their sum cannot overflow a short, and the one with the
            // smaller scale is shifted further to align exponents (at most 31 bits, as an int
            // shift count is taken modulo 32). The result scale is the larger scale plus one.
            int re = checked(x.scale - y.scale);
            if (re > 0)
            {
                // Example: 1.0 (16384, scale 1) plus 0.5 (16384, scale 0) gives re = 1 and value =
                // 8192 + (16384 >> 2) = 12288 at scale 2, which is 0.375 * 4 = 1.5. Scale then
                // makes it 24576 at scale 1.
                x.value = checked((short)((x.value >> 1) + (y.value >> Math.Min(re + 1, 31))));
                // The checked increment throws OverflowException when the larger scale is already
                // 127.
                x.scale = checked(++x.scale);
            }
            else
            {
                x.value = checked((short)((x.value >> Math.Min(-re + 1, 31)) + (y.value >> 1)));
                x.scale = checked(++y.scale);
            }
            return Scale(x);
        }
        public static SFrac16 operator ++(SFrac16 x)
        {
            // The short 1 converts through float to mantissa 16384 at scale 1, so this adds
            // exactly one.
            x += (SFrac16)(short)1;
            return Scale(x);
        }
        public static SFrac16 operator --(SFrac16 x)
        {
            x -= (SFrac16)(short)1;
            return Scale(x);
        }
        public static SFrac16 operator +(SFrac16 x)
        {
            x.frac16 = +(x.frac16);
            return Scale(x);
        }
        public static SFrac16 operator -(SFrac16 x, SFrac16 y)
        {
            int re = checked(x.scale - y.scale);
            if (re > 0)
            {
                x.value = checked((short)((x.value >> 1) - (y.value >> Math.Min(re + 1, 31))));
                x.scale = checked(++x.scale);
            }
            else
            {
                x.value = checked((short)((x.value >> Math.Min(-re + 1, 31)) - (y.value >> 1)));
                x.scale = checked(++y.scale);
            }
            return Scale(x);
        }
        public static SFrac16 operator *(SFrac16 x, SFrac16 y)
        {
            // Mantissas multiply as Q15 fractions and scales add: 0.5*2^1 times 0.5*2^2 gives 8192
            // at scale 3, which Scale turns into 16384 at scale 2, that is 2.
            x.frac16 = x.frac16 * y.frac16;
            x.scale = checked((sbyte)(x.scale + y.scale));
            return Scale(x);
        }
        public static SFrac16 operator /(SFrac16 x, SFrac16 y)
        {
            // Halving the dividend keeps the quotient of two normalised mantissas below 1, so
            // Frac16 division does not saturate. The +1 on the scale undoes the halving: 1.0 / 0.5
            // gives 16384 at scale 2, that is 2.
            x.frac16 = (x.frac16 >> 1) / y.frac16;
            x.scale = checked((sbyte)(x.scale - y.scale + 1));
            return Scale(x);
        }
        public static SFrac16 operator -(SFrac16 x)
        {
            x.frac16 = -(x.frac16);
            return Scale(x);
        }
        /// <summary>
        /// Equality compares fields, so a value converted from Frac16 at scale 0 and its normalised
        /// form compare unequal, although &lt; and &gt; treat them as the same number.
        /// </summary>
        public static bool operator ==(SFrac16 x, SFrac16 y) { return x.frac16 == y.frac16 && x.scale == y.scale; }
        public static bool operator !=(SFrac16 x, SFrac16 y) { return x.frac16 != y.frac16 || x.scale != y.scale; }
        public static bool operator >(SFrac16 x, SFrac16 y)
        {
            return (float)x > (float)y;
        }
        public static bool operator <(SFrac16 x, SFrac16 y)
        {
            return (float)x < (float)y;
        }
        public static bool operator >=(SFrac16 x, SFrac16 y) { return !(x < y); }
        public static bool operator <=(SFrac16 x, SFrac16 y) { return !(x > y); }
        public static bool operator true(SFrac16 x) { return x.value != 0; }
        public static bool operator false(SFrac16 x) { return x.value == 0; }
        public static implicit operator SFrac16(short x) { return (SFrac16)(float)x; }
        public static implicit operator SFrac16(float x)
        {
            sbyte pow = 0;
            // The bounds are about plus or minus 2^127, the reach of a full mantissa at scale 127.
            if (x > (float)MaxValue || x < (float)MinValue)
            {
                throw new OverflowException();
            }
            if (x == 0)
            {
            }
            else if (x > (float)Frac16.MaxValue || x < (float)Frac16.MinValue)
            {
                // Each halving step raises pow by one: 3.0 becomes 0.75 at pow 2.
                while (x > (float)Frac16.MaxValue || x < (float)Frac16.MinValue) { pow = checked(++pow); x /= 2; }
            }
            else if (x * 2 <= (float)Frac16.MaxValue && x * 2 >= (float)Frac16.MinValue)
            {
                // Each doubling step lowers pow by one, so 0.1 becomes about 0.8 at pow -3 and
                // keeps the most fraction bits.
                while (x * 2 <= (float)Frac16.MaxValue && x * 2 >= (float)Frac16.MinValue) { pow = checked(--pow); x *= 2; }
            }
            return new SFrac16(((Frac16)x).RAW, pow);
        }
        public static implicit operator SFrac16(double x) { return (SFrac16)(float)x; }
        public static implicit operator SFrac16(Frac16 x) { return new SFrac16(x.RAW, 0); }
        public static explicit operator Frac16(SFrac16 x) { return (Frac16)(float)x; }
        public static explicit operator float(SFrac16 x) { return (float)((float)x.frac16 * Math.Pow(2, x.scale)); }
        public static explicit operator double(SFrac16 x) { return (float)x; }
        public static SFrac16 Abs(SFrac16 x)
        {
            return x >= (SFrac16)(short)0 ? x : -x;
        }
        /// <summary>
        /// Normalises the value by shifting the mantissa left until |value| &gt;= 0x4000 (0.5) or
        /// the scale is -128, lowering scale by one per step; a zero mantissa gets scale 0.
        /// </summary>
        public static SFrac16 Scale(SFrac16 x)
        {
            // Zero has the one form 0 * 2^0, so == finds it equal to any other zero.
            if (x.value != 0)
            {
                // Each step doubles the mantissa and lowers the scale by one, so the value does
                // not change: 4096 at scale 3 becomes 16384 at scale 1. The loop stops at scale
                // -128, so the smallest values stay unnormalised.
                while (Math.Abs((int)x.value) < 0x4000 && x.scale > sbyte.MinValue)
                {
                    x.value = checked((short)(x.value << 1));
                    x.scale = checked(--x.scale);

                    if (x.value == 0)
                    {
                        x.scale = 0;
                        break;
                    }
                }
            }
            else
            {
                x.scale = 0;
            }
            return x;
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
        public static SFrac16 Parse(string s)
        {
            return (SFrac16)float.Parse(s);
        }
        public static bool TryParse(string s, out SFrac16 value)
        {
            bool success = false;
            // On any failure, value stays zero with scale 0 and false is returned.
            value = (SFrac16)(short)0;
            try
            {
                value = (SFrac16)float.Parse(s);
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
