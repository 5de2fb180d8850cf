/*
 * Orders Nibble values by their stored byte, so they sort as plain numbers 0 to 15; an argument
 * that is neither null nor a Nibble raises ArgumentException.
 */
using System;

namespace LANNERIO.DataTypes
{
//<auto_generated>
    public partial struct Nibble : IComparable
    {
        public int CompareTo(object obj)
        {
            // A null argument sorts first, as IComparable requires.
            if (obj == null) return 1;
            if (obj is Nibble)
            {
                Nibble objNibble = (Nibble)obj;
                return value.CompareTo(objNibble.value);
            }
            else
                throw new ArgumentException("Object is not a Nibble");
        }
    }
//</auto_generated>
}
