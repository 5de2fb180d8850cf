/*
 * Declares contracts for reading and writing a typed value at a byte offset, or a bit position, in
 * a byte buffer, for its default and bounds, and for parsing text.
 */
namespace LANNERIO.DataTypes
{
//<auto_generated>
    interface IBinaryDataAccess<T>
    {
        int LengthByte { get; }

        T Read(byte[] data, int offset);
        void Write(T data, int offset);
    }

    interface IBinaryDataAccessBit<T>
    {
        int LengthBit { get; }

        T Read(byte[] data, int offset, int bit);
        void Write(T data, int offset, int bit);
    }

    interface IDataTypeInfo<T>
    {
        T Default { get;}
        T MinimumValue { get; }
        T MaximumValue { get; }
    }

    interface IDataParsable<T>
    {
        T Parse(string s);
    }
//</auto_generated>
}
