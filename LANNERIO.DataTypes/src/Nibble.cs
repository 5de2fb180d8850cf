/*
 * Holds a four-bit unsigned number, 0 to 15, in a byte. Each arithmetic and shift operator
 * computes in int and builds its result with the constructor. Any result outside 0 to 15 therefore
 * throws OverflowException instead of wrapping, and the implicit int and byte conversions throw
 * the same way.
 */
using System;

namespace LANNERIO.DataTypes
{
//<auto_generated>
    [Serializable]
    public partial struct Nibble
    {
        const byte maxValue = 0x0f;
        const byte minValue = 0x00;
        public static readonly Nibble MaxValue = new Nibble(maxValue);
        public static readonly Nibble MinValue = new Nibble(minValue);
        public byte value;
        public Nibble(int x)
        {
            // The operators rely on this check, so 9 + 9 = 18, 3 - 5 = -2 and 8 << 1 = 16 all
            // throw here.
            if (x > maxValue || x < minValue) throw new OverflowException();
            value = checked((byte)x);
        }
        public static Nibble operator +(Nibble x, Nibble y)
        {
            return new Nibble(checked(x.value + y.value));
        }
        public static Nibble operator ++(Nibble x)
        {
            // x is a copy, so the caller's variable changes only when the result is assigned back;
            // 15 + 1 throws in the constructor.
            return new Nibble(checked(++x.value));
        }
        public static Nibble operator --(Nibble x)
        {
            return new Nibble(checked(--x.value));
        }
        public static Nibble operator +(Nibble x)
        {
            return new Nibble(x.value);
        }
        public static Nibble operator -(Nibble x, Nibble y)
        {
            return new Nibble(checked(x.value - y.value));
        }
        public static Nibble operator *(Nibble x, Nibble y)
        {
            return new Nibble(checked(x.value * y.value));
        }
        public static Nibble operator /(Nibble x, Nibble y)
        {
            // Integer division truncates, so 7 / 2 = 3, and a zero divisor throws
            // DivideByZeroException before the constructor runs.
            return new Nibble(x.value / y.value);
        }
        public static Nibble operator -(Nibble x)
        {
            // Only zero survives negation; any other value goes negative and throws.
            return new Nibble(checked(0 - x.value));
        }
        public static Nibble operator <<(Nibble x, int n)
        {
            return new Nibble(x.value << n);
        }
        public static Nibble operator >>(Nibble x, int n)
        {
            return new Nibble(x.value >> n);
        }
        public static bool operator ==(Nibble x, Nibble y) { return x.value == y.value; }
        public static bool operator !=(Nibble x, Nibble y) { return x.value != y.value; }
        public static bool operator >(Nibble x, Nibble y) { return x.value > y.value; }
        public static bool operator <(Nibble x, Nibble y) { return x.value < y.value; }
        public static bool operator >=(Nibble x, Nibble y) { return x.value >= y.value; }
        public static bool operator <=(Nibble x, Nibble y) { return x.value <= y.value; }
        public static bool operator true(Nibble x) { return x.value != 0; }
        public static bool operator false(Nibble x) { return x.value == 0; }
        public static implicit operator Nibble(int x) { return new Nibble(x); }
        public static implicit operator int(Nibble x) { return x.value; }
        public static explicit operator float(Nibble x) { return x.value; }
        public static implicit operator Nibble(byte x) { return new Nibble(x); }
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
            // Formats the int value narrowed to byte, so the text is the plain decimal 0 to 15.
            return ((byte)this).ToString();
        }
        public string ToString(string format)
        {
            return ((byte)this).ToString(format);
        }
        public static Nibble Parse(string s)
        {
            // byte.Parse rejects text outside 0 to 255, and the byte conversion then rejects 16 to
            // 255; both throw.
            return (Nibble)byte.Parse(s);
        }
    }
//</auto_generated>
}
