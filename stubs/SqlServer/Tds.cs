// Stand-in for Microsoft SQL Server for this project (not SQL Server code): written from the public TDS
// (MS-TDS) description and from what Mono 6.8's managed SqlClient was seen to need (shared/TDS-NOTES.md).
// This file: one TDS connection -- packets, PRELOGIN (no encryption), LOGIN7, SQL batches, RPC sp_executesql
// with typed parameters (PLP for long values), transaction manager requests, attention, connection reset,
// and the answers: COLMETADATA/ROW/DONE/DONEINPROC/DONEPROC, ERROR, ENVCHANGE, LOGINACK.
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStub;

public sealed class TdsConnection
{
    const byte PT_SQLBATCH = 1, PT_RPC = 3, PT_REPLY = 4, PT_ATTENTION = 6, PT_TRANSACTION = 14, PT_LOGIN7 = 16, PT_PRELOGIN = 18;
    static int spidCounter = 50;

    readonly Socket sock; readonly NetworkStream net; readonly Func<string, Database> openDb;
    readonly int spid = Interlocked.Increment(ref spidCounter);
    int packetSize = 4096;
    Session session;

    public TdsConnection(Socket s, Func<string, Database> open) { sock = s; net = new NetworkStream(s, true); openDb = open; }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, status, msg) = ReadMessage();
                if (msg == null) break;
                if ((status & 0x08) != 0 && session != null) { if (Session.Log) Program.Log($"[{spid}] reset connection"); session.Reset(); }
                switch (type)
                {
                    case PT_PRELOGIN: Prelogin(); break;
                    case PT_LOGIN7: Login(msg); break;
                    case PT_SQLBATCH: Batch(msg); break;
                    case PT_RPC: Rpc(msg); break;
                    case PT_TRANSACTION: Transaction(msg); break;
                    case PT_ATTENTION: { var w = new TokenWriter(); w.Done(0xFD, 0x20, 0, 0); Send(w); break; }
                    default: throw new InvalidDataException("unexpected TDS packet type " + type);
                }
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException or EndOfStreamException) { }
        catch (Exception e) { Program.Log($"[{spid}] connection error: {e}"); }
        finally { session?.Dispose(); try { sock.Close(); } catch { } }
    }

    // ================================================================ packets

    (byte type, byte status, byte[] msg) ReadMessage()
    {
        var body = new MemoryStream(); var hdr = new byte[8]; byte type = 0, status = 0;
        while (true)
        {
            if (!ReadFull(hdr, 8)) return (0, 0, null);
            type = hdr[0]; byte st = hdr[1];
            status |= (byte)(st & 0x08 | st & 0x10);
            int len = BinaryPrimitives.ReadUInt16BigEndian(hdr.AsSpan(2));
            var data = new byte[len - 8];
            if (!ReadFull(data, data.Length)) return (0, 0, null);
            body.Write(data);
            if ((st & 0x01) != 0) break;
        }
        return (type, status, body.ToArray());
    }

    bool ReadFull(byte[] buf, int n)
    {
        int got = 0;
        while (got < n) { int r = net.Read(buf, got, n - got); if (r <= 0) return false; got += r; }
        return true;
    }

    void Send(TokenWriter w, byte type = PT_REPLY)
    {
        var data = w.ToArray(); int max = packetSize - 8, off = 0; byte id = 1;
        var outBuf = new MemoryStream();
        do
        {
            int n = Math.Min(max, data.Length - off);
            var hdr = new byte[8];
            hdr[0] = type; hdr[1] = (byte)(off + n >= data.Length ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(hdr.AsSpan(2), (ushort)(n + 8));
            BinaryPrimitives.WriteUInt16BigEndian(hdr.AsSpan(4), (ushort)spid);
            hdr[6] = id++;
            outBuf.Write(hdr); outBuf.Write(data, off, n);
            off += n;
        } while (off < data.Length);
        net.Write(outBuf.GetBuffer(), 0, (int)outBuf.Length);
        net.Flush();
    }

    // ================================================================ login

    void Prelogin()
    {
        // options: VERSION, ENCRYPTION = 2 (not supported), INSTOPT, THREADID (empty), MARS = 0
        var opts = new List<(byte id, byte[] data)>
        {
            (0, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, Array.Empty<byte>()), (4, new byte[] { 0 })
        };
        var w = new TokenWriter(); int off = opts.Count * 5 + 1;
        foreach (var (id, data) in opts) { w.Byte(id); w.UInt16BE((ushort)off); w.UInt16BE((ushort)data.Length); off += data.Length; }
        w.Byte(0xFF);
        foreach (var (_, data) in opts) w.Bytes(data);
        Send(w);
    }

    void Login(byte[] m)
    {
        int requested = BitConverter.ToInt32(m, 8);
        string Str(int at) { int o = BitConverter.ToUInt16(m, at), n = BitConverter.ToUInt16(m, at + 2); return Encoding.Unicode.GetString(m, o, n * 2); }
        // Only the database name, plus the user name for the log, is read from LOGIN7. The
        // password is never checked, so any login succeeds, whereas SQL Server refuses bad
        // credentials with error 18456.
        string database = Str(68);
        if (string.IsNullOrEmpty(database)) database = "master";
        var w = new TokenWriter();
        try
        {
            session = new Session(openDb(database));
        }
        catch (Exception e)
        {
            w.Error(4060, 11, $"Cannot open database \"{database}\" requested by the login. ({e.Message})");
            w.Done(0xFD, 0x02, 0, 0); Send(w); return;
        }
        if (Session.Log) Program.Log($"[{spid}] login: database {database}, user {Str(40)}, packet size {requested}");
        // The old value of the database change is always "master". The collation sent next is the
        // same for every database, whatever collation SQL Server would report for it.
        w.EnvChange(1, database, "master");
        w.EnvChangeBytes(7, TokenWriter.Collation, Array.Empty<byte>());
        // LOGINACK: interface 1, TDS 7.4, program name, version
        var ack = new TokenWriter();
        ack.Byte(1); ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); ack.BVarChar("Microsoft SQL Server"); ack.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
        w.Byte(0xAD); w.UInt16((ushort)ack.Length); w.Bytes(ack.ToArray());
        if (requested >= 512 && requested <= 32767) { w.EnvChange(4, requested.ToString(), packetSize.ToString()); }
        w.Done(0xFD, 0, 0, 0);
        Send(w);
        if (requested >= 512 && requested <= 32767) packetSize = requested;
    }

    // ================================================================ requests

    static int SkipAllHeaders(byte[] m) => m.Length >= 4 ? BitConverter.ToInt32(m, 0) : 0;

    void Batch(byte[] m)
    {
        int off = SkipAllHeaders(m);
        string sql = Encoding.Unicode.GetString(m, off, m.Length - off);
        if (Session.Log) Program.Log($"[{spid}] batch: {sql}");
        var sink = new Sink(this, false);
        try { session.ExecuteBatch(sql, null, sink); sink.Finish(null); }
        catch (Exception e) { sink.Finish(e); }
    }

    void Rpc(byte[] m)
    {
        var r = new Reader(m, SkipAllHeaders(m));
        var sink = new Sink(this, true);
        try
        {
            while (r.Pos < m.Length)
            {
                string proc; int nameLen = r.UInt16();
                // Of the well-known procedure ids, only 10 (sp_executesql) is handled. Others,
                // such as sp_prepare and sp_execute, end in error 2812 here, whereas SQL Server
                // runs them.
                if (nameLen == 0xFFFF) { int id = r.UInt16(); proc = id == 10 ? "sp_executesql" : "#" + id; }
                else proc = r.Unicode(nameLen);
                r.UInt16();   // option flags
                var ps = new List<(string name, SqlType type, object value)>();
                while (r.Pos < m.Length && m[r.Pos] != 0x80 && m[r.Pos] != 0xFF && m[r.Pos] != 0xFE)
                {
                    string name = r.Unicode(r.Byte());
                    r.Byte();  // status flags (output parameters are not sent back)
                    ps.Add(ReadParam(r, name));
                }
                if (r.Pos < m.Length) r.Byte();   // batch separator
                if (Session.Log) Program.Log($"[{spid}] rpc {proc}: " + string.Join(" | ", ps.Select(p => $"{p.name}={(p.value is string s && s.Length > 2000 ? s.Substring(0, 2000) + "..." : p.value is byte[] b ? $"<{b.Length} bytes>" : p.value)}")));
                if (proc == "sp_executesql")
                {
                    if (ps.Count == 0 || ps[0].value is not string sql) throw new SqlError(214, "Procedure expects parameter '@statement' of type 'ntext/nchar/nvarchar'.");
                    var vars = new Dictionary<string, (SqlType, object)>(StringComparer.OrdinalIgnoreCase);
                    // The first two parameters are the statement and its parameter declaration.
                    // The declaration is skipped, so each value keeps the type it was sent with
                    // rather than being converted to the declared type as SQL Server does.
                    foreach (var p in ps.Skip(2)) vars[p.name.StartsWith("@") ? p.name : "@" + p.name] = (p.type, p.type.Coerce(p.value));
                    session.ExecuteBatch(sql, vars, sink);
                }
                else if (proc.StartsWith("#")) throw new SqlError(2812, $"Could not find stored procedure '{proc}'.");
                else
                {
                    var args = new Dictionary<string, (SqlType, object)>(StringComparer.OrdinalIgnoreCase);
                    foreach (var p in ps) args[p.name.StartsWith("@") ? p.name : "@" + p.name] = (p.type, p.type.Coerce(p.value));
                    session.ExecuteProcedure(proc, args, sink);
                }
                sink.EndRpc();
            }
            sink.Finish(null);
        }
        catch (Exception e) { sink.Finish(e); }
    }

    void Transaction(byte[] m)
    {
        var r = new Reader(m, SkipAllHeaders(m));
        int req = r.UInt16();
        var sink = new Sink(this, false);
        try
        {
            if (Session.Log) Program.Log($"[{spid}] transaction request {req}");
            switch (req)
            {
                case 5: session.BeginTransaction(sink); break;
                case 7: session.EndTransaction(true, sink); break;
                // The name in a rollback request is not read, so a rollback to a savepoint ends
                // the whole transaction, unlike SQL Server. The isolation level in a begin request
                // is not read either.
                case 8: session.EndTransaction(false, sink); break;
                case 9: break;   // save point: nothing to do
                default: throw new SqlError(50000, "Transaction request " + req + " is not supported by this stand-in.");
            }
            sink.Finish(null);
        }
        catch (Exception e) { sink.Finish(e); }
    }

    // ---------------------------------------------------------------- RPC parameter values

    static (string, SqlType, object) ReadParam(Reader r, string name)
    {
        byte t = r.Byte();
        switch (t)
        {
            case 0x26: { r.Byte(); int n = r.Byte(); return (name, n == 8 ? SqlType.BigInt : SqlType.Int, n switch { 0 => null, 1 => (long)r.Byte(), 2 => (long)r.Int16(), 4 => (long)r.Int32(), _ => r.Int64() }); }
            case 0x30: return (name, new SqlType(SK.TinyInt), (long)r.Byte());
            case 0x34: return (name, new SqlType(SK.SmallInt), (long)r.Int16());
            case 0x38: return (name, SqlType.Int, (long)r.Int32());
            case 0x7F: return (name, SqlType.BigInt, r.Int64());
            case 0x32: return (name, SqlType.Bit, (long)r.Byte());
            case 0x68: { r.Byte(); int n = r.Byte(); return (name, SqlType.Bit, n == 0 ? null : (object)(long)(r.Byte() != 0 ? 1 : 0)); }
            case 0x6D: { r.Byte(); int n = r.Byte(); return (name, SqlType.Float, n switch { 0 => null, 4 => (double)r.Single(), _ => r.Double() }); }
            case 0x3B: return (name, SqlType.Float, (double)r.Single());
            case 0x3E: return (name, SqlType.Float, r.Double());
            case 0x6F: { r.Byte(); int n = r.Byte(); return (name, SqlType.DateTime, n == 0 ? null : n == 4 ? SmallDate(r) : Date8(r)); }
            case 0x3D: return (name, SqlType.DateTime, Date8(r));
            case 0x3A: return (name, SqlType.DateTime, SmallDate(r));
            case 0x6A: case 0x6C:
                {
                    r.Byte(); byte prec = r.Byte(), scale = r.Byte(); int n = r.Byte();
                    var ty = new SqlType(SK.Decimal) { Precision = prec, Scale = scale };
                    if (n == 0) return (name, ty, null);
                    bool pos = r.Byte() == 1; var mag = r.Bytes(n - 1);
                    var v = (decimal)new System.Numerics.BigInteger(mag, true, false);
                    v /= (decimal)Math.Pow(10, scale);
                    // Decimal and numeric values are kept as double, so digits beyond double
                    // precision are lost, while SQL Server keeps up to 38 exact digits.
                    return (name, ty, (double)(pos ? v : -v));
                }
            case 0x6E: { r.Byte(); int n = r.Byte(); var ty = new SqlType(SK.Decimal) { Precision = 19, Scale = 4 }; if (n == 0) return (name, ty, null); long raw = n == 4 ? r.Int32() : ((long)r.Int32() << 32) | (uint)r.Int32(); return (name, ty, raw / 10000.0); }
            case 0x24: { r.Byte(); int n = r.Byte(); return (name, SqlType.Guid, n == 0 ? null : new Guid(r.Bytes(16)).ToString().ToUpperInvariant()); }
            case 0x28: { int n = r.Byte(); return (name, SqlType.DateTime, n == 0 ? null : SqlType.FormatDate(new DateTime(1, 1, 1).AddDays(r.UInt24()))); }
            case 0x2A: case 0x2B: case 0x29:
                {
                    byte scale = r.Byte(); int n = r.Byte();
                    if (n == 0) return (name, SqlType.DateTime, null);
                    int tl = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                    var tb = r.Bytes(tl); long ticks = 0; for (int k = tl - 1; k >= 0; k--) ticks = ticks * 256 + tb[k];
                    ticks *= (long)Math.Pow(10, 7 - scale);
                    DateTime d = t == 0x29 ? new DateTime(1900, 1, 1) : new DateTime(1, 1, 1).AddDays(r.UInt24());
                    // For datetimeoffset the two-byte offset is read and dropped, so the value
                    // keeps no time zone, unlike SQL Server.
                    if (t == 0x2B) r.Int16();
                    return (name, SqlType.DateTime, SqlType.FormatDate(d.AddTicks(ticks)));
                }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                {
                    int max = r.UInt16(); bool text = t != 0xA5 && t != 0xAD; bool unicode = t == 0xE7 || t == 0xEF;
                    if (text) r.Bytes(5);
                    var ty = text ? new SqlType(SK.NVarChar) { Length = max == 0xFFFF ? -1 : unicode ? max / 2 : max } : new SqlType(SK.Binary) { Length = max == 0xFFFF ? -1 : max };
                    byte[] data;
                    if (max == 0xFFFF) data = r.Plp();
                    else { int n = r.UInt16(); data = n == 0xFFFF ? null : r.Bytes(n); }
                    if (data == null) return (name, ty, null);
                    // Non-Unicode text is always decoded with code page 1252. The five collation
                    // bytes skipped above are not used, whereas SQL Server uses the code page of
                    // the collation.
                    object v = !text ? data : unicode ? Encoding.Unicode.GetString(data) : Encoding.GetEncoding(1252).GetString(data);
                    return (name, ty, v);
                }
            case 0x63: case 0x23: case 0x22:
                {
                    r.Int32(); bool text = t != 0x22; if (text) r.Bytes(5);
                    var ty = text ? new SqlType(SK.NVarChar) { Length = -1 } : SqlType.Binary;
                    int n = r.Int32();
                    if (n == -1) return (name, ty, null);
                    var data = r.Bytes(n);
                    return (name, ty, !text ? data : t == 0x63 ? Encoding.Unicode.GetString(data) : Encoding.GetEncoding(1252).GetString(data));
                }
            case 0xF1:
                {
                    if (r.Byte() != 0) throw new SqlError(50000, "XML schema collections are not supported.");
                    var data = r.Plp();
                    return (name, new SqlType(SK.NVarChar) { Length = -1 }, data == null ? null : Encoding.Unicode.GetString(data));
                }
        }
        throw new SqlError(50000, $"Parameter {name}: TDS type 0x{t:X2} is not supported by this stand-in.");
    }

    static string Date8(Reader r) { int days = r.Int32(); uint ticks = (uint)r.Int32(); return SqlType.FormatDate(new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(ticks * 10 / 3.0))); }
    static string SmallDate(Reader r) { int days = r.UInt16(); int mins = r.UInt16(); return SqlType.FormatDate(new DateTime(1900, 1, 1).AddDays(days).AddMinutes(mins)); }

    // ================================================================ answers

    /// <summary>Collects one request's answer; DONE tokens get their MORE bit once it is known that more follows.</summary>
    sealed class Sink : IResultSink
    {
        readonly TdsConnection c; readonly bool rpc; readonly TokenWriter w = new();
        (ushort status, ushort cmd, long count)? pending;
        public Sink(TdsConnection conn, bool isRpc) { c = conn; rpc = isRpc; }

        void FlushPending(bool more)
        {
            if (pending is not { } p) return;
            w.Done(rpc ? (byte)0xFF : (byte)0xFD, (ushort)(p.status | (more ? 1 : 0)), p.cmd, p.count);
            pending = null;
        }

        public void Result(List<Column> cols, List<object[]> rows)
        {
            FlushPending(true);
            w.ColMetadata(cols);
            foreach (var r in rows) w.Row(cols, r);
        }

        public void Done(long count, ushort curCmd, bool hasCount)
        {
            FlushPending(true);
            pending = ((ushort)(hasCount ? 0x10 : 0), curCmd, hasCount ? count : 0);
        }

        public void TranBegin(long id) { FlushPending(true); w.EnvChangeBytes(8, BitConverter.GetBytes(id), Array.Empty<byte>()); }
        public void TranEnd(long id, bool commit) { FlushPending(true); w.EnvChangeBytes(commit ? (byte)9 : (byte)10, Array.Empty<byte>(), BitConverter.GetBytes(id)); }

        public void EndRpc()
        {
            FlushPending(true);
            w.Byte(0x79); w.Int32(0);     // RETURNSTATUS
            w.Done(0xFE, 0x01, 0xE0, 0);
        }

        public void Finish(Exception e)
        {
            if (e != null)
            {
                var err = e as SqlError ?? new SqlError(50000, e.Message);
                if (e is not SqlError) Program.Log("internal error: " + e);
                else if (Session.Log) Program.Log($"  error {err.Number}: {err.Message}");
                FlushPending(true);
                w.Error(err.Number, err.Class, err.Message);
                w.Done(rpc ? (byte)0xFE : (byte)0xFD, 0x02, 0, 0);
            }
            else if (rpc) { FlushPending(true); w.PatchLastDoneFinal(); }
            else if (pending != null) FlushPending(false);
            else w.Done(0xFD, 0, 0, 0);
            c.Send(w);
        }
    }
}

/// <summary>Builds the bytes of TDS tokens.</summary>
public sealed class TokenWriter
{
    readonly MemoryStream ms = new();
    int lastDone = -1;
    public int Length => (int)ms.Length;
    public byte[] ToArray() => ms.ToArray();
    public void Byte(byte b) => ms.WriteByte(b);
    public void Bytes(byte[] b) => ms.Write(b);
    public void UInt16(ushort v) { Span<byte> s = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(s, v); ms.Write(s); }
    public void UInt16BE(ushort v) { Span<byte> s = stackalloc byte[2]; BinaryPrimitives.WriteUInt16BigEndian(s, v); ms.Write(s); }
    public void Int32(int v) { Span<byte> s = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(s, v); ms.Write(s); }
    public void Int64(long v) { Span<byte> s = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(s, v); ms.Write(s); }
    public void BVarChar(string s) { Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { UInt16((ushort)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    public void Done(byte token, ushort status, ushort cmd, long count)
    {
        lastDone = (int)ms.Length;
        Byte(token); UInt16(status); UInt16(cmd); Int64(count);
    }

    /// <summary>The last DONEPROC of an RPC answer ends the answer: clear its MORE bit.</summary>
    public void PatchLastDoneFinal()
    {
        if (lastDone < 0) { Done(0xFD, 0, 0, 0); return; }
        var buf = ms.GetBuffer(); buf[lastDone + 1] &= 0xFE;
    }

    public void EnvChange(byte type, string nv, string ov)
    {
        var b = new TokenWriter(); b.Byte(type); b.BVarChar(nv); b.BVarChar(ov);
        Byte(0xE3); UInt16((ushort)b.Length); Bytes(b.ToArray());
    }

    public void EnvChangeBytes(byte type, byte[] nv, byte[] ov)
    {
        var b = new TokenWriter(); b.Byte(type); b.Byte((byte)nv.Length); b.Bytes(nv); b.Byte((byte)ov.Length); b.Bytes(ov);
        Byte(0xE3); UInt16((ushort)b.Length); Bytes(b.ToArray());
    }

    public void Error(int number, byte cls, string message)
    {
        if (message.Length > 4000) message = message.Substring(0, 4000);
        var b = new TokenWriter();
        b.Int32(number); b.Byte(1); b.Byte(cls); b.UsVarChar(message); b.BVarChar("sqlstub"); b.BVarChar(""); b.Int32(1);
        Byte(0xAA); UInt16((ushort)b.Length); Bytes(b.ToArray());
    }

    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // Latin1_General, case-insensitive (LCID 1033, sort 52)

    static bool IsMax(SqlType t) => t.Kind switch { SK.NVarChar => t.Length < 0 || t.Length > 4000, SK.Binary => true, _ => false };

    public void ColMetadata(List<Column> cols)
    {
        Byte(0x81); UInt16((ushort)cols.Count);
        foreach (var c in cols)
        {
            // Every column is described as nullable with user type 0, whether or not it allows
            // NULL, and identity or other column flags are never set, unlike SQL Server.
            Int32(0);             // user type
            UInt16(0x0001);       // flags: nullable
            var t = c.Type;
            switch (t.Kind)
            {
                case SK.Int: Byte(0x26); Byte(4); break;
                case SK.BigInt: Byte(0x26); Byte(8); break;
                case SK.SmallInt: Byte(0x26); Byte(2); break;
                case SK.TinyInt: Byte(0x26); Byte(1); break;
                case SK.Bit: Byte(0x68); Byte(1); break;
                case SK.Float: Byte(0x6D); Byte(8); break;
                // All date and time kinds go out as 8-byte datetime, so date, time and datetime2
                // columns reach the client as datetime with its 1/300-second precision.
                case SK.DateTime: Byte(0x6F); Byte(8); break;
                case SK.Decimal: Byte(0x6A); Byte(17); Byte(t.Precision); Byte(t.Scale); break;
                case SK.Guid: Byte(0x24); Byte(16); break;
                // Non-max text is always declared as nvarchar of 8000 bytes, and binary always as
                // varbinary(max), whatever length the column was declared with, unlike SQL Server.
                case SK.NVarChar: Byte(0xE7); UInt16(IsMax(t) ? (ushort)0xFFFF : (ushort)8000); Bytes(Collation); break;
                case SK.Binary: Byte(0xA5); UInt16(0xFFFF); break;
            }
            BVarChar(c.Name.Length > 128 ? c.Name.Substring(0, 128) : c.Name);
        }
    }

    public void Row(List<Column> cols, object[] row)
    {
        Byte(0xD1);
        for (int i = 0; i < cols.Count; i++) Value(cols[i].Type, row[i]);
    }

    void Value(SqlType t, object v)
    {
        object s;
        try { s = t.Coerce(v, false); }
        catch (SqlError) { s = null; Program.Log($"value '{v}' does not convert to {t.Decl()}; sent as NULL"); }
        switch (t.Kind)
        {
            case SK.Int: if (s == null) Byte(0); else { Byte(4); Int32(unchecked((int)(long)s)); } break;
            case SK.BigInt: if (s == null) Byte(0); else { Byte(8); Int64((long)s); } break;
            case SK.SmallInt: if (s == null) Byte(0); else { Byte(2); UInt16(unchecked((ushort)(short)(long)s)); } break;
            case SK.TinyInt: if (s == null) Byte(0); else { Byte(1); Byte(unchecked((byte)(long)s)); } break;
            case SK.Bit: if (s == null) Byte(0); else { Byte(1); Byte((long)s != 0 ? (byte)1 : (byte)0); } break;
            case SK.Float: if (s == null) Byte(0); else { Byte(8); Int64(BitConverter.DoubleToInt64Bits(Convert.ToDouble(s))); } break;
            case SK.DateTime:
                {
                    var d = s == null ? null : SqlType.ParseDate(s);
                    if (d == null) { Byte(0); break; }
                    var dt = d.Value; var baseDate = new DateTime(1900, 1, 1);
                    int days = (int)(dt.Date - baseDate).TotalDays;
                    uint ticks = (uint)Math.Round((dt - dt.Date).TotalMilliseconds * 0.3);
                    if (ticks >= 25920000) { days++; ticks = 0; }
                    Byte(8); Int32(days); Int32(unchecked((int)ticks));
                    break;
                }
            case SK.Decimal:
                {
                    if (s == null) { Byte(0); break; }
                    decimal m;
                    try { m = s is long l ? l : (decimal)Convert.ToDouble(s); } catch (OverflowException) { Byte(0); break; }
                    m = Math.Round(m, Math.Min((int)t.Scale, 28));
                    var scaled = new System.Numerics.BigInteger(Math.Abs(m) * (decimal)Math.Pow(10, Math.Min((int)t.Scale, 28)));
                    var mag = new byte[16]; scaled.TryWriteBytes(mag, out _, true, false);
                    Byte(17); Byte(m >= 0 ? (byte)1 : (byte)0); Bytes(mag);
                    break;
                }
            case SK.Guid:
                if (s is string g && System.Guid.TryParse(g, out var guid)) { Byte(16); Bytes(guid.ToByteArray()); } else Byte(0);
                break;
            case SK.NVarChar:
                {
                    if (s == null) { if (IsMax(t)) Int64(-1); else UInt16(0xFFFF); break; }
                    var b = Encoding.Unicode.GetBytes((string)s);
                    if (IsMax(t)) Plp(b); else { UInt16((ushort)b.Length); Bytes(b); }
                    break;
                }
            case SK.Binary:
                if (s == null) Int64(-1); else Plp((byte[])s);
                break;
        }
    }

    void Plp(byte[] b)
    {
        Int64(b.Length);
        if (b.Length > 0) { Int32(b.Length); Bytes(b); }
        Int32(0);
    }
}

/// <summary>Reads little-endian TDS request data.</summary>
public sealed class Reader
{
    readonly byte[] m; public int Pos;
    public Reader(byte[] data, int pos) { m = data; Pos = pos; }
    void Need(int n) { if (Pos + n > m.Length) throw new SqlError(50000, "Malformed TDS request."); }
    public byte Byte() { Need(1); return m[Pos++]; }
    public byte[] Bytes(int n) { Need(n); var b = m.AsSpan(Pos, n).ToArray(); Pos += n; return b; }
    public int UInt16() { Need(2); int v = BinaryPrimitives.ReadUInt16LittleEndian(m.AsSpan(Pos)); Pos += 2; return v; }
    public short Int16() { Need(2); var v = BinaryPrimitives.ReadInt16LittleEndian(m.AsSpan(Pos)); Pos += 2; return v; }
    public int UInt24() { Need(3); int v = m[Pos] | m[Pos + 1] << 8 | m[Pos + 2] << 16; Pos += 3; return v; }
    public int Int32() { Need(4); var v = BinaryPrimitives.ReadInt32LittleEndian(m.AsSpan(Pos)); Pos += 4; return v; }
    public long Int64() { Need(8); var v = BinaryPrimitives.ReadInt64LittleEndian(m.AsSpan(Pos)); Pos += 8; return v; }
    public float Single() { Need(4); var v = BinaryPrimitives.ReadSingleLittleEndian(m.AsSpan(Pos)); Pos += 4; return v; }
    public double Double() { Need(8); var v = BinaryPrimitives.ReadDoubleLittleEndian(m.AsSpan(Pos)); Pos += 8; return v; }
    public string Unicode(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
    public byte[] Plp()
    {
        long total = Int64();
        if (total == -1) return null;
        var ms = new MemoryStream();
        while (true) { int n = Int32(); if (n == 0) break; ms.Write(Bytes(n)); }
        return ms.ToArray();
    }
}
