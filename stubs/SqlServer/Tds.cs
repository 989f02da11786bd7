// Stands in for SQL Server, which cannot run here: the TDS 7.4 packets and tokens, as far as the
// framework's SqlClient uses them (see MS-TDS).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// The column and value types the stand-in sends back.
    /// </summary>
    internal enum ColType
    {
        Int,
        BigInt,
        DateTime,
        NVarChar
    }

    /// <summary>
    /// Splits messages into packets and joins packets into messages.
    /// </summary>
    internal sealed class PacketStream
    {
        private readonly Stream stream;

        public int PacketSize = 4096;

        public PacketStream(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// Reads one whole message; null when the client has gone.
        /// </summary>
        public byte[] Read(out byte type)
        {
            type = 0;
            var data = new MemoryStream();
            while (true)
            {
                byte[] header = ReadExactly(8);
                if (header == null)
                {
                    return null;
                }
                type = header[0];
                byte[] body = ReadExactly(((header[2] << 8) | header[3]) - 8);
                if (body == null)
                {
                    return null;
                }
                data.Write(body, 0, body.Length);
                // Only the end-of-message bit of the status byte is read; the reset-connection
                // bits, which make SQL Server reset the session's state before the request, are
                // ignored.
                if ((header[1] & 1) != 0)
                {
                    return data.ToArray();
                }
            }
        }

        /// <summary>
        /// Writes a message as packets of at most PacketSize bytes.
        /// </summary>
        public void Write(byte type, byte[] payload)
        {
            int offset = 0;
            byte id = 1;
            do
            {
                int chunk = Math.Min(PacketSize - 8, payload.Length - offset);
                bool last = offset + chunk >= payload.Length;
                int length = chunk + 8;
                // The SPID and window bytes are always sent as 0; SQL Server puts the session's
                // SPID in bytes 4 and 5.
                byte[] header = { type, (byte)(last ? 1 : 0), (byte)(length >> 8), (byte)length, 0, 0, id++, 0 };
                stream.Write(header, 0, 8);
                stream.Write(payload, offset, chunk);
                offset += chunk;
            }
            while (offset < payload.Length);
            stream.Flush();
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    return null;
                }
                read += n;
            }
            return buffer;
        }
    }

    /// <summary>
    /// Reads the fields of a client message, little-endian.
    /// </summary>
    internal sealed class RequestReader
    {
        private static readonly Encoding Ansi = GetAnsi();
        private readonly byte[] data;

        public int Position;

        /// <summary>
        /// The TDS type of the last value read, for the trace.
        /// </summary>
        public byte LastType;

        public RequestReader(byte[] data)
        {
            this.data = data;
        }

        public bool AtEnd
        {
            get { return Position >= data.Length; }
        }

        public byte Byte()
        {
            return data[Position++];
        }

        public ushort UShort()
        {
            Position += 2;
            return BitConverter.ToUInt16(data, Position - 2);
        }

        public int Int()
        {
            Position += 4;
            return BitConverter.ToInt32(data, Position - 4);
        }

        public ulong ULong()
        {
            Position += 8;
            return BitConverter.ToUInt64(data, Position - 8);
        }

        public byte[] Bytes(int count)
        {
            byte[] result = new byte[count];
            Array.Copy(data, Position, result, 0, count);
            Position += count;
            return result;
        }

        public string Unicode(int chars)
        {
            return Encoding.Unicode.GetString(Bytes(chars * 2));
        }

        public string BVarChar()
        {
            return Unicode(Byte());
        }

        /// <summary>
        /// Skips the ALL_HEADERS block at the start of batches, RPCs and transaction requests.
        /// </summary>
        public void SkipAllHeaders()
        {
            int length = BitConverter.ToInt32(data, Position);
            Position += length;
        }

        /// <summary>
        /// Reads one RPC parameter: its TYPE_INFO and value, as a plain .NET value. The program
        /// sends INTN, DATETIMN, VARCHAR, NVARCHAR and NCHAR.
        /// </summary>
        public object Value(out bool isNull)
        {
            byte type = Byte();
            LastType = type;
            object value;
            switch (type)
            {
                case 0x26: // INTN
                case 0x6F: // DATETIMN
                    Byte();
                    value = Fixed(type, Byte());
                    break;
                case 0xA7: // BIGVARCHR
                case 0xE7: // NVARCHAR
                case 0xEF: // NCHAR
                    bool plp = UShort() == 0xFFFF;
                    Bytes(5);
                    byte[] raw = plp ? Plp() : Short();
                    value = Text(type, raw);
                    break;
                default:
                    throw new SqlError(8016, "The stand-in does not read parameters of TDS type 0x" + type.ToString("X2") + ".");
            }
            isNull = value == null;
            return value;
        }

        private object Fixed(byte type, int length)
        {
            if (length == 0)
            {
                return null;
            }
            int start = Position;
            Position += length;
            if (type == 0x26)
            {
                return length == 1 ? data[start] : length == 2 ? BitConverter.ToInt16(data, start) :
                    length == 4 ? BitConverter.ToInt32(data, start) : (object)BitConverter.ToInt64(data, start);
            }
            if (length == 4)
            {
                return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(data, start)).AddMinutes(BitConverter.ToUInt16(data, start + 2));
            }
            return Writer.FromDateTime(BitConverter.ToInt32(data, start), BitConverter.ToUInt32(data, start + 4));
        }

        private byte[] Short()
        {
            ushort length = UShort();
            return length == 0xFFFF ? null : Bytes(length);
        }

        private byte[] Plp()
        {
            ulong total = ULong();
            if (total == ulong.MaxValue)
            {
                return null;
            }
            var buffer = new MemoryStream();
            int chunk;
            while ((chunk = Int()) != 0)
            {
                buffer.Write(Bytes(chunk), 0, chunk);
            }
            return buffer.ToArray();
        }

        private static object Text(byte type, byte[] raw)
        {
            if (raw == null)
            {
                return null;
            }
            return type == 0xA7 ? Ansi.GetString(raw) : Encoding.Unicode.GetString(raw);
        }

        private static Encoding GetAnsi()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            return Encoding.GetEncoding(1252);
        }
    }

    /// <summary>
    /// Builds the tokens of a server response, little-endian.
    /// </summary>
    internal sealed class Writer
    {
        /// <summary>
        /// SQL_Latin1_General_CP1_CI_AS: LCID 0x409, case-insensitive, sort id 52 (code page 1252).
        /// </summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public const ushort DoneMore = 0x01;
        public const ushort DoneError = 0x02;
        public const ushort DoneCount = 0x10;

        private static readonly DateTime Base = new DateTime(1900, 1, 1);
        private readonly MemoryStream buffer = new MemoryStream();
        private readonly BinaryWriter writer;

        public Writer()
        {
            writer = new BinaryWriter(buffer, Encoding.Unicode);
        }

        public byte[] ToArray()
        {
            writer.Flush();
            return buffer.ToArray();
        }

        public void Byte(byte value)
        {
            writer.Write(value);
        }

        public void UShort(int value)
        {
            writer.Write((ushort)value);
        }

        public void Int(int value)
        {
            writer.Write(value);
        }

        public void Bytes(byte[] value)
        {
            writer.Write(value);
        }

        public void BVarChar(string value)
        {
            writer.Write((byte)value.Length);
            writer.Write(Encoding.Unicode.GetBytes(value));
        }

        public void UsVarChar(string value)
        {
            writer.Write((ushort)value.Length);
            writer.Write(Encoding.Unicode.GetBytes(value));
        }

        public void Done(byte token, ushort status, ushort command, long count)
        {
            writer.Write(token);
            writer.Write(status);
            writer.Write(command);
            writer.Write(count);
        }

        public void Error(SqlError error)
        {
            byte[] text = Encoding.Unicode.GetBytes(error.Message);
            writer.Write((byte)0xAA);
            writer.Write((ushort)(4 + 1 + 1 + 2 + text.Length + 1 + 2 * "StandIn".Length + 1 + 4));
            writer.Write(error.Number);
            writer.Write((byte)1);
            writer.Write((byte)16);
            UsVarChar(error.Message);
            BVarChar("StandIn");
            BVarChar("");
            writer.Write(1);
        }

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            writer.Write((byte)0xE3);
            writer.Write((ushort)(3 + newValue.Length + oldValue.Length));
            writer.Write(type);
            writer.Write((byte)newValue.Length);
            writer.Write(newValue);
            writer.Write((byte)oldValue.Length);
            writer.Write(oldValue);
        }

        /// <summary>
        /// An ENVCHANGE of a string value, whose lengths count characters.
        /// </summary>
        public void EnvChange(byte type, string newValue, string oldValue)
        {
            writer.Write((byte)0xE3);
            writer.Write((ushort)(3 + 2 * (newValue.Length + oldValue.Length)));
            writer.Write(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        /// <summary>
        /// LOGINACK for TDS 7.4 from "Microsoft SQL Server" 11.0.2100 (2012), so LINQ to SQL works in
        /// its 2008 mode.
        /// </summary>
        public void LoginAck()
        {
            const string name = "Microsoft SQL Server";
            writer.Write((byte)0xAD);
            writer.Write((ushort)(1 + 4 + 1 + 2 * name.Length + 4));
            writer.Write((byte)1);
            writer.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            BVarChar(name);
            writer.Write(new byte[] { 11, 0, 0x08, 0x34 });
        }

        public void ColMetadata(IList<string> names, IList<ColType> types, IList<bool> plp)
        {
            writer.Write((byte)0x81);
            writer.Write((ushort)names.Count);
            for (int i = 0; i < names.Count; i++)
            {
                // Each column is sent with user type 0 and flags 1 (nullable), whatever its
                // definition; SQL Server sets these flags, such as nullability and identity, from
                // the column itself.
                writer.Write(0);
                writer.Write((ushort)1);
                TypeInfo(types[i], plp[i]);
                BVarChar(names[i]);
            }
        }

        public void Row(IList<ColType> types, IList<bool> plp, object[] values)
        {
            writer.Write((byte)0xD1);
            for (int i = 0; i < values.Length; i++)
            {
                Value(types[i], plp[i], values[i]);
            }
        }

        public void ReturnValue(int ordinal, string name, ColType type, object value)
        {
            bool plp = value is string text && text.Length > 4000;
            writer.Write((byte)0xAC);
            writer.Write((ushort)ordinal);
            BVarChar(name);
            writer.Write((byte)1);
            writer.Write(0);
            writer.Write((ushort)1);
            TypeInfo(type, plp);
            Value(type, plp, value);
        }

        public void ReturnStatus(int status)
        {
            writer.Write((byte)0x79);
            writer.Write(status);
        }

        /// <summary>
        /// The type a value of a result column or output parameter is sent as, when its column
        /// declares none.
        /// </summary>
        public static ColType TypeOf(object value)
        {
            switch (value)
            {
                case long number:
                    return number < int.MinValue || number > int.MaxValue ? ColType.BigInt : ColType.Int;
                case int _:
                case short _:
                case byte _:
                case null:
                    return ColType.Int;
                case DateTime _:
                    return ColType.DateTime;
                default:
                    return ColType.NVarChar;
            }
        }

        /// <summary>
        /// Days since 1900-01-01 and 1/300 seconds, as the datetime type holds them.
        /// </summary>
        public static DateTime FromDateTime(int days, uint ticks)
        {
            return Base.AddDays(days).AddMilliseconds(Math.Round(ticks * 10 / 3.0));
        }

        private void TypeInfo(ColType type, bool plp)
        {
            switch (type)
            {
                case ColType.Int: writer.Write(new byte[] { 0x26, 4 }); break;
                case ColType.BigInt: writer.Write(new byte[] { 0x26, 8 }); break;
                case ColType.DateTime: writer.Write(new byte[] { 0x6F, 8 }); break;
                default:
                    writer.Write((byte)0xE7);
                    // Text columns always declare 8000 bytes, or PLP, rather than the column's own
                    // length as SQL Server sends it.
                    writer.Write((ushort)(plp ? 0xFFFF : 8000));
                    writer.Write(Collation);
                    break;
            }
        }

        private void Value(ColType type, bool plp, object value)
        {
            if (value == null)
            {
                if (type == ColType.NVarChar)
                {
                    if (plp)
                    {
                        writer.Write(ulong.MaxValue);
                    }
                    else
                    {
                        writer.Write((ushort)0xFFFF);
                    }
                }
                else
                {
                    writer.Write((byte)0);
                }
                return;
            }
            switch (type)
            {
                case ColType.Int:
                    writer.Write((byte)4);
                    writer.Write(Convert.ToInt32(value));
                    break;
                case ColType.BigInt:
                    writer.Write((byte)8);
                    writer.Write(Convert.ToInt64(value));
                    break;
                case ColType.DateTime:
                    DateTime date = (DateTime)value;
                    writer.Write((byte)8);
                    writer.Write((date.Date - Base).Days);
                    writer.Write((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 3 / 10));
                    break;
                default:
                    byte[] bytes = Encoding.Unicode.GetBytes(value.ToString());
                    if (plp)
                    {
                        writer.Write((ulong)bytes.Length);
                        if (bytes.Length > 0)
                        {
                            writer.Write(bytes.Length);
                            writer.Write(bytes);
                        }
                        writer.Write(0);
                    }
                    else
                    {
                        writer.Write((ushort)bytes.Length);
                        writer.Write(bytes);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// An error to send to the client as an ERROR token, with a SQL Server error number.
    /// </summary>
    internal sealed class SqlError : Exception
    {
        public SqlError(int number, string message) : base(message)
        {
            Number = number;
        }

        public int Number { get; private set; }
    }
}
