// Part of the stand-in SQL Server (see Program.cs): writes TDS tokens and reads RPC parameter values.
using System.Buffers.Binary;
using System.Text;
using MySqlConnector;

namespace PelvoNia.Stubs.SqlServer;

/// <summary>
/// Every text column is sent with this one fixed collation, where SQL Server sends each column's
/// own collation.
/// </summary>
public sealed class Tokens
{
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    private readonly MemoryStream Buffer = new();

    public byte[] ToArray() => Buffer.ToArray();
    public void Byte(byte value) => Buffer.WriteByte(value);
    public void Bytes(byte[] value) => Buffer.Write(value);
    public void UShort(int value) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)value); Buffer.Write(b); }
    public void Int(int value) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, value); Buffer.Write(b); }
    public void Long(long value) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, value); Buffer.Write(b); }

    public byte[] BVarChar(string text) => new[] { (byte)text.Length }.Concat(Encoding.Unicode.GetBytes(text)).ToArray();

    public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
    {
        Byte(0xE3);
        UShort(1 + newValue.Length + oldValue.Length);
        Byte(type);
        Bytes(newValue);
        Bytes(oldValue);
    }

    private enum Kind { Int, BigInt, Bit, Float, Text }

    /// <summary>
    /// decimal goes out as an 8-byte FLTN float, and DateTime, Guid and every other unlisted type
    /// as NVARCHAR(MAX) text, unlike SQL Server, which sends DECIMALN, date/time and
    /// uniqueidentifier types.
    /// </summary>
    private static Kind KindOf(Type type) =>
        type == typeof(int) || type == typeof(short) || type == typeof(sbyte) || type == typeof(byte) || type == typeof(ushort) ? Kind.Int
        : type == typeof(long) || type == typeof(uint) || type == typeof(ulong) ? Kind.BigInt
        : type == typeof(bool) ? Kind.Bit
        : type == typeof(float) || type == typeof(double) || type == typeof(decimal) ? Kind.Float
        : Kind.Text;

    /// <summary>Writes the reader's current result set as COLMETADATA and ROW tokens; returns the row count.</summary>
    public int Result(MySqlDataReader reader)
    {
        var kinds = Enumerable.Range(0, reader.FieldCount).Select(i => KindOf(reader.GetFieldType(i))).ToArray();
        Byte(0x81);
        UShort(kinds.Length);
        for (var i = 0; i < kinds.Length; i++)
        {
            Int(0);
            // Every column is flagged nullable here whatever MariaDB reports, unlike SQL Server,
            // which sets the flag per column.
            UShort(0x0001 | 0x0008);
            switch (kinds[i])
            {
                case Kind.Int: Bytes(new byte[] { 0x26, 4 }); break;
                case Kind.BigInt: Bytes(new byte[] { 0x26, 8 }); break;
                case Kind.Bit: Bytes(new byte[] { 0x68, 1 }); break;
                case Kind.Float: Bytes(new byte[] { 0x6D, 8 }); break;
                // Text columns are always declared NVARCHAR(MAX) and their values sent as PLP,
                // unlike SQL Server, which uses the column's declared length.
                default: Byte(0xE7); UShort(0xFFFF); Bytes(Collation); break;
            }
            Bytes(BVarChar(reader.GetName(i)));
        }
        var rows = 0;
        while (reader.Read())
        {
            rows++;
            Byte(0xD1);
            for (var i = 0; i < kinds.Length; i++)
            {
                var value = reader.IsDBNull(i) ? null : reader.GetValue(i);
                switch (kinds[i])
                {
                    case Kind.Int: if (value == null) Byte(0); else { Byte(4); Int(Convert.ToInt32(value)); } break;
                    case Kind.BigInt: if (value == null) Byte(0); else { Byte(8); Long(Convert.ToInt64(value)); } break;
                    case Kind.Bit: if (value == null) Byte(0); else { Byte(1); Byte((byte)(Convert.ToBoolean(value) ? 1 : 0)); } break;
                    case Kind.Float: if (value == null) Byte(0); else { Byte(8); Bytes(BitConverter.GetBytes(Convert.ToDouble(value))); } break;
                    default:
                        if (value == null) { Long(-1); break; }
                        var text = Encoding.Unicode.GetBytes(value is DateTime date ? date.ToString("yyyy-MM-dd HH:mm:ss.fff") : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                        Long(text.Length);
                        if (text.Length > 0) { Int(text.Length); Bytes(text); }
                        Int(0);
                        break;
                }
            }
        }
        return rows;
    }
}

/// <summary>Reads the parts of an RPC request: names and typed parameter values.</summary>
public sealed class TdsReader
{
    private readonly byte[] Data;
    private int Position;

    public TdsReader(byte[] data, int position)
    {
        Data = data;
        Position = position;
    }

    public bool End => Position >= Data.Length;
    public byte Byte() => Data[Position++];
    public ushort UShort() { var v = BinaryPrimitives.ReadUInt16LittleEndian(Data.AsSpan(Position)); Position += 2; return v; }
    private uint UInt() { var v = BinaryPrimitives.ReadUInt32LittleEndian(Data.AsSpan(Position)); Position += 4; return v; }
    private byte[] Take(int count) { var v = Data.AsSpan(Position, count).ToArray(); Position += count; return v; }
    public string Text(int characters) => Encoding.Unicode.GetString(Take(characters * 2));

    /// <summary>Reads a TYPE_INFO and the value after it; SQL NULL gives null.</summary>
    public object Value()
    {
        var type = Byte();
        switch (type)
        {
            case 0x26: // INTN
            {
                Byte();
                var length = Byte();
                var bytes = Take(length);
                return length switch { 0 => null, 1 => bytes[0], 2 => BitConverter.ToInt16(bytes), 4 => BitConverter.ToInt32(bytes), _ => BitConverter.ToInt64(bytes) };
            }
            case 0x68: // BITN
                Byte();
                return Byte() == 0 ? null : Byte() != 0;
            case 0x6D: // FLTN
            {
                Byte();
                var length = Byte();
                var bytes = Take(length);
                return length switch { 0 => null, 4 => BitConverter.ToSingle(bytes), _ => BitConverter.ToDouble(bytes) };
            }
            case 0xE7: // NVARCHAR
            case 0xEF: // NCHAR
            case 0xA7: // BIGVARCHAR
            case 0xAF: // BIGCHAR
            {
                var maxLength = UShort();
                Take(5);
                var encoding = type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.Latin1;
                if (maxLength != 0xFFFF)
                {
                    var length = UShort();
                    return length == 0xFFFF ? null : encoding.GetString(Take(length));
                }
                // PLP: total length (all ones for NULL), then chunks closed by a zero-length chunk.
                var total = BinaryPrimitives.ReadUInt64LittleEndian(Data.AsSpan(Position));
                Position += 8;
                if (total == ulong.MaxValue) return null;
                var text = new List<byte>();
                for (var chunk = UInt(); chunk != 0; chunk = UInt()) text.AddRange(Take((int)chunk));
                return encoding.GetString(text.ToArray());
            }
            default:
                // Other parameter types, such as DATETIME2, DECIMALN or UNIQUEIDENTIFIER, throw
                // here, though SQL Server accepts them.
                throw new NotSupportedException($"parameter type 0x{type:X2} is not supported by the stand-in");
        }
    }
}
