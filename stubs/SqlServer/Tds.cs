// A stand-in for SQL Server, handing each call on to MariaDB: this file holds the TDS wire format
// (packets, the tokens a server sends, the parameter values a client sends) that Program.cs uses.
using System;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Text;

/// <summary>A column of a result set, or an OUTPUT value, as TDS describes it.</summary>
sealed class Col
{
    public const byte IntN = 0x26, BitN = 0x68, FltN = 0x6D, DecimalN = 0x6A, DateTimeN = 0x6F, Guid = 0x24,
        NVarChar = 0xE7, VarBinary = 0xA5;
    public string Name;
    public byte Type;
    public int Len;     // bytes; 0xFFFF for the (max) types, whose values go as PLP chunks
    public byte Scale;

    /// <summary>The TDS type for a .NET type as MySqlConnector reports a column (size in characters or bytes).</summary>
    public static Col For(string name, Type t, int size, int scale)
    {
        Col c = new Col { Name = name ?? "", Type = IntN };
        if (t == typeof(bool) || (t == typeof(ulong) && size == 1)) { c.Type = BitN; c.Len = 1; }   // BIT(1)
        else if (t == typeof(byte)) c.Len = 1;
        else if (t == typeof(sbyte) || t == typeof(short)) c.Len = 2;
        else if (t == typeof(ushort) || t == typeof(int)) c.Len = 4;
        else if (t == typeof(uint) || t == typeof(long) || t == typeof(ulong)) c.Len = 8;
        else if (t == typeof(float) || t == typeof(double)) { c.Type = FltN; c.Len = t == typeof(float) ? 4 : 8; }
        else if (t == typeof(decimal)) { c.Type = DecimalN; c.Len = 17; c.Scale = (byte)Math.Clamp(scale, 0, 38); }
        else if (t == typeof(DateTime)) { c.Type = DateTimeN; c.Len = 8; }
        else if (t == typeof(System.Guid)) { c.Type = Guid; c.Len = 16; }
        else if (t == typeof(byte[])) { c.Type = VarBinary; c.Len = size > 0 && size <= 8000 ? size : 0xFFFF; }
        else { c.Type = NVarChar; c.Len = size > 0 && size <= 2000 ? size * 4 : 0xFFFF; }   // room for surrogate pairs
        return c;
    }
}

/// <summary>Reads a client's message: LOGIN7, SQL batch, RPC request (little-endian, UTF-16 names).</summary>
sealed class TdsReader
{
    readonly byte[] b;
    public int Pos;
    public TdsReader(byte[] body) { b = body; }
    public int Length => b.Length;
    public bool More => Pos < b.Length;
    public byte Peek => b[Pos];
    public byte U8() => b[Pos++];
    public ushort U16() { Pos += 2; return BitConverter.ToUInt16(b, Pos - 2); }
    public int I32() { Pos += 4; return BitConverter.ToInt32(b, Pos - 4); }
    public long I64() { Pos += 8; return BitConverter.ToInt64(b, Pos - 8); }
    public byte[] Bytes(int n) { byte[] r = new byte[n]; Array.Copy(b, Pos, r, 0, n); Pos += n; return r; }
    public string UStr(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
    public void SkipAllHeaders() { Pos += BitConverter.ToInt32(b, Pos); }

    /// <summary>One RPC parameter value, after its TYPE_INFO; DBNull for NULL.</summary>
    public object Value(out Type clr)
    {
        byte type = U8();
        switch (type)
        {
            case 0x30: clr = typeof(byte); return U8();
            case 0x32: clr = typeof(bool); return U8() != 0;
            case 0x34: clr = typeof(short); return (short)U16();
            case 0x38: clr = typeof(int); return I32();
            case 0x7F: clr = typeof(long); return I64();
            case 0x3B: clr = typeof(float); return BitConverter.ToSingle(Bytes(4), 0);
            case 0x3E: clr = typeof(double); return BitConverter.ToDouble(Bytes(8), 0);
            case 0x3D: clr = typeof(DateTime); return DateTimeValue(8);
            case 0x3C: clr = typeof(decimal); return Money(8);
            case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x6A: case 0x6C:
            {
                int max = U8();
                if (type == 0x6A || type == 0x6C) Pos++;    // precision
                int scale = type == 0x6A || type == 0x6C ? U8() : 0;
                clr = type == 0x24 ? typeof(Guid) : type == 0x68 ? typeof(bool) : type == 0x6F ? typeof(DateTime)
                    : type == 0x6D ? (max == 4 ? typeof(float) : typeof(double))
                    : type == 0x26 ? (max == 1 ? typeof(byte) : max == 2 ? typeof(short) : max == 4 ? typeof(int) : typeof(long))
                    : typeof(decimal);
                int len = U8();
                if (len == 0) return DBNull.Value;
                switch (type)
                {
                    case 0x24: return new Guid(Bytes(16));
                    case 0x68: return U8() != 0;
                    case 0x6F: return DateTimeValue(len);
                    case 0x6E: return Money(len);
                    case 0x6D: return len == 4 ? BitConverter.ToSingle(Bytes(4), 0) : (object)BitConverter.ToDouble(Bytes(8), 0);
                    case 0x26: return len == 1 ? U8() : len == 2 ? (short)U16() : len == 4 ? I32() : (object)I64();
                    default:
                        bool positive = U8() == 1;
                        decimal d = (decimal)new BigInteger(Bytes(len - 1), isUnsigned: true);
                        for (int i = 0; i < scale; i++) d /= 10;
                        return positive ? d : -d;
                }
            }
            case 0xA5: case 0xA7: case 0xAD: case 0xAF: case 0xE7: case 0xEF:   // (var)binary, (n)(var)char
            {
                int max = U16();
                if (type != 0xA5 && type != 0xAD) Pos += 5;  // collation
                byte[] data;
                if (max == 0xFFFF)
                {
                    long total = I64();
                    if (total == -1) data = null;
                    else { var ms = new MemoryStream(); for (int n; (n = I32()) != 0;) ms.Write(Bytes(n)); data = ms.ToArray(); }
                }
                else { int len = U16(); data = len == 0xFFFF ? null : Bytes(len); }
                return Text(type, data, out clr);
            }
            case 0x22: case 0x23: case 0x63:   // image, text, ntext
            {
                Pos += 4;
                if (type != 0x22) Pos += 5;
                int len = I32();
                return Text(type, len == -1 ? null : Bytes(len), out clr);
            }
            // Parameter types not listed here, among them date, time, datetime2, datetimeoffset,
            // xml and sql_variant, throw; SQL Server itself accepts them.
            default: throw new NotSupportedException("parameter type 0x" + type.ToString("X2") + " is not supported");
        }
    }

    static object Text(byte type, byte[] data, out Type clr)
    {
        bool binary = type == 0xA5 || type == 0xAD || type == 0x22, unicode = type == 0xE7 || type == 0xEF || type == 0x63;
        clr = binary ? typeof(byte[]) : typeof(string);
        if (data == null) return DBNull.Value;
        return binary ? data : unicode ? Encoding.Unicode.GetString(data) : (object)Encoding.Latin1.GetString(data);
    }

    DateTime DateTimeValue(int len)
    {
        int days = len == 4 ? U16() : I32();
        long time = len == 4 ? U16() * 60L * 300 : (uint)I32();   // minutes, or 1/300 s
        return new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(time * 10 / 3.0));
    }

    decimal Money(int len) => len == 4 ? I32() / 10000m : (((long)I32() << 32) | (uint)I32()) / 10000m;
}

/// <summary>Builds a server response (a tabular result message) and sends it in packets.</summary>
sealed class TdsWriter
{
    public const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    public const ushort More = 0x01, Error = 0x02, Count = 0x10, Attention = 0x20;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // Latin1 general, case-insensitive
    readonly MemoryStream ms = new MemoryStream();

    public long Position => ms.Length;
    public void Truncate(long length) => ms.SetLength(length);
    public void U8(int v) => ms.WriteByte((byte)v);
    public void U16(int v) { U8(v); U8(v >> 8); }
    public void I32(int v) { U16(v); U16(v >> 16); }
    public void I64(long v) { I32((int)v); I32((int)(v >> 32)); }
    public void Bytes(byte[] v) => ms.Write(v, 0, v.Length);
    public void BVarChar(string s) { U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    /// <summary>Sends what was written as one message (packet type 4) and starts a new one.</summary>
    public void Send(Stream s, int packetSize)
    {
        byte[] all = ms.ToArray();
        int chunk = packetSize - 8, off = 0, id = 1;
        do
        {
            int n = Math.Min(chunk, all.Length - off);
            bool last = off + n >= all.Length;
            byte[] p = new byte[8 + n];
            p[0] = 4; p[1] = (byte)(last ? 1 : 0); p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[6] = (byte)id++;
            Array.Copy(all, off, p, 8, n);
            s.Write(p, 0, p.Length);
            off += n;
        } while (off < all.Length);
        s.Flush();
        ms.SetLength(0);
    }

    /// <summary>
    /// Because ENCRYPTION is answered with 2, a client that requires encryption stops at prelogin,
    /// whereas SQL Server itself can encrypt the connection with TLS.
    /// </summary>
    public void PreLoginResponse()
    {
        // options VERSION, ENCRYPTION (2 = not supported), INSTOPT, THREADID, MARS; then their data
        byte[][] data = { new byte[] { 11, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
        int off = data.Length * 5 + 1;
        for (int i = 0; i < data.Length; i++) { U8(i); U8(off >> 8); U8(off); U8(data[i].Length >> 8); U8(data[i].Length); off += data[i].Length; }
        U8(0xFF);
        foreach (byte[] d in data) Bytes(d);
    }

    public void EnvChange(int type, string newValue, string oldValue)
    {
        U8(0xE3); U16(3 + 2 * (newValue.Length + oldValue.Length)); U8(type); BVarChar(newValue); BVarChar(oldValue);
    }

    public void EnvChangeCollation() { U8(0xE3); U16(8); U8(7); U8(5); Bytes(Collation); U8(0); }
    public void EnvChangeResetAck() { U8(0xE3); U16(3); U8(18); U8(0); U8(0); }

    public void LoginAck(string progName)
    {
        U8(0xAD); U16(10 + 2 * progName.Length); U8(1);
        Bytes(new byte[] { 0x74, 0, 0, 4 });    // TDS 7.4, high byte first
        BVarChar(progName);
        Bytes(new byte[] { 11, 0, 0, 0 });
    }

    public void DoneToken(byte token, int status, long count, int curCmd = 0) { U8(token); U16(status); U16(curCmd); I64(count); }
    public void ReturnStatus(int v) { U8(0x79); I32(v); }

    public void ErrorToken(int number, string message, string proc)
    {
        const string server = "SqlServer";
        // State is always 1, class always 16, the server name fixed and the line number 0,
        // whatever the error; SQL Server sends the error's own class and state, its instance name
        // and the line in the batch.
        U8(0xAA); U16(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * server.Length + 1 + 2 * proc.Length + 4);
        I32(number); U8(1); U8(16); UsVarChar(message); BVarChar(server); BVarChar(proc); I32(0);
    }

    void TypeInfo(Col c)
    {
        U8(c.Type);
        // Decimal columns always claim precision 38, where SQL Server gives the column's declared
        // precision and a size that follows from it.
        if (c.Type == Col.DecimalN) { U8(17); U8(38); U8(c.Scale); }
        else if (c.Type == Col.NVarChar) { U16(c.Len); Bytes(Collation); }
        else if (c.Type == Col.VarBinary) U16(c.Len);
        else U8(c.Len);
    }

    public void ColMetadata(Col[] cols)
    {
        U8(0x81); U16(cols.Length);
        // Every column is flagged nullable with user type 0, where SQL Server clears the nullable
        // flag for NOT NULL columns.
        foreach (Col c in cols) { I32(0); U16(0x0001); TypeInfo(c); BVarChar(c.Name); }   // user type, flags: nullable
    }

    public void Row(Col[] cols, object[] values)
    {
        U8(0xD1);
        for (int i = 0; i < cols.Length; i++) Value(cols[i], values[i]);
    }

    public void ReturnValue(int ordinal, string name, Col c, object value)
    {
        U8(0xAC); U16(ordinal); BVarChar(name); U8(1); I32(0); U16(0x0001); TypeInfo(c); Value(c, value);
    }

    void Value(Col c, object v)
    {
        bool isNull = v == null || v is DBNull;
        if (c.Type == Col.NVarChar || c.Type == Col.VarBinary)
        {
            byte[] data = isNull ? null : c.Type == Col.VarBinary ? (byte[])v
                : Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
            if (c.Len != 0xFFFF) { U16(data == null ? 0xFFFF : data.Length); if (data != null) Bytes(data); }
            else if (data == null) I64(-1);
            else { I64(data.Length); if (data.Length > 0) { I32(data.Length); Bytes(data); } I32(0); }   // PLP
            return;
        }
        if (isNull) { U8(0); return; }
        U8(c.Len);
        switch (c.Type)
        {
            case Col.BitN: U8(Convert.ToBoolean(v) ? 1 : 0); break;
            case Col.FltN: if (c.Len == 4) Bytes(BitConverter.GetBytes(Convert.ToSingle(v))); else Bytes(BitConverter.GetBytes(Convert.ToDouble(v))); break;
            case Col.Guid: Bytes((v is Guid g ? g : System.Guid.Parse(Convert.ToString(v))).ToByteArray()); break;
            case Col.DateTimeN:
            {
                DateTime d = Convert.ToDateTime(v);
                int days = (d.Date - new DateTime(1900, 1, 1)).Days;
                long time = (long)Math.Round(d.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                if (time >= 300L * 86400) { days++; time = 0; }
                I32(days); I32((int)time);
                break;
            }
            case Col.DecimalN:
            {
                decimal d = Math.Round(Convert.ToDecimal(v), Math.Min((int)c.Scale, 28));
                string digits = Math.Abs(d).ToString("F" + c.Scale, CultureInfo.InvariantCulture).Replace(".", "");
                byte[] mag = BigInteger.Parse(digits).ToByteArray();
                U8(d < 0 ? 0 : 1);
                for (int i = 0; i < 16; i++) U8(i < mag.Length ? mag[i] : 0);
                break;
            }
            default:    // IntN
                long n = Convert.ToInt64(v);
                if (c.Len == 1) U8((int)n); else if (c.Len == 2) U16((int)n); else if (c.Len == 4) I32((int)n); else I64(n);
                break;
        }
    }
}
