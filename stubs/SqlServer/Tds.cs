// SQL Server stand-in, part 2 of 2: the TDS 7.4 server that Mono's SqlClient talks to:
// prelogin, login, SQL batches, sp_executesql, bulk load; errors go back as ERROR tokens (SqlException).
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Stubs.SqlServer;

/// <summary>
/// Listens only on the loopback address and gives each connection its own background thread. There,
/// a Session answers prelogin, login, batch, RPC and bulk-load packets through an Engine, and
/// leaves much of TDS out, as the notes below say.
/// </summary>
public static class TdsServer
{
    public static void Serve(int port, string dataDir)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + port + ", data in " + dataDir);
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new Session(client, dataDir).Run()) { IsBackground = true }.Start();
        }
    }
}

sealed class TypeInfo
{
    public byte Type;
    public int MaxLen;
}

sealed class Session(TcpClient client, string dataDir)
{
    static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    readonly NetworkStream stream = client.GetStream();
    Engine engine;
    int packetSize = 4096;

    public void Run()
    {
        try
        {
            using (client)
                while (Read() is var (type, data) && data != null)
                {
                    var w = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                    switch (type)
                    {
                        case 0x12:
                            w.Write(new byte[] { 0, 0, 0x15, 0, 6, 1, 0, 0x1B, 0, 1, 2, 0, 0x1C, 0, 1, 4, 0, 0x1D, 0, 1, 0xFF, 0x0F, 0, 0x07, 0xD0, 0, 0, 2, 0, 0 });
                            break;
                        case 0x10: Login(data, w); break;
                        case 0x01: Batch(data, w); break;
                        case 0x03: Rpc(data, w); break;
                        case 0x07: BulkLoad(data, w); break;
                        case 0x06: Done(w, 0xFD, 0x20, 0, 0); break;
                        default: Done(w, 0xFD, 0, 0, 0); break;
                    }
                    Send(((MemoryStream)w.BaseStream).ToArray());
                    // After login, replies go out in 8000-byte packets whatever size the client's
                    // login asked for; SQL Server uses the requested size and reports it in its
                    // packet-size ENVCHANGE.
                    if (type == 0x10) packetSize = 8000;
                }
        }
        catch (IOException) { }
        finally { engine?.Dispose(); }
    }

    (byte, byte[]) Read()
    {
        var msg = new MemoryStream();
        byte type = 0;
        var head = new byte[8];
        while (true)
        {
            if (!Fill(head)) return (0, null);
            type = head[0];
            var body = new byte[(head[2] << 8 | head[3]) - 8];
            if (!Fill(body)) return (0, null);
            msg.Write(body);
            if ((head[1] & 1) != 0) return (type, msg.ToArray());
        }
    }

    bool Fill(byte[] b)
    {
        for (int n = 0, r; n < b.Length; n += r)
            if ((r = stream.Read(b, n, b.Length - n)) == 0) return false;
        return true;
    }

    void Send(byte[] data)
    {
        int max = packetSize - 8;
        byte id = 1;
        for (int off = 0; off < data.Length || off == 0; off += max)
        {
            int n = Math.Min(max, data.Length - off);
            bool last = off + n >= data.Length;
            stream.Write([4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0]);
            stream.Write(data, off, n);
            if (last) break;
        }
    }

    static void BVarchar(BinaryWriter w, string s) { w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

    static void EnvChange(BinaryWriter w, byte type, string now)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(3 + now.Length * 2));
        w.Write(type);
        BVarchar(w, now);
        w.Write((byte)0);
    }

    void Login(byte[] d, BinaryWriter w)
    {
        string Str(int at) => Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, at), BitConverter.ToUInt16(d, at + 2) * 2);
        // The user name and password in the login packet are never read, so any login succeeds;
        // SQL Server refuses bad credentials with error 18456.
        engine = new Engine(dataDir, Str(68));
        EnvChange(w, 1, engine.Database);
        w.Write(new byte[] { 0xE3, 0x08, 0x00, 0x07, 0x05 });
        w.Write(Collation);
        w.Write((byte)0);
        EnvChange(w, 2, "us_english");
        var prog = "SQL Server stand-in";
        w.Write((byte)0xAD);
        w.Write((ushort)(1 + 4 + 1 + prog.Length * 2 + 4));
        w.Write(new byte[] { 1, 0x74, 0, 0, 4 });
        BVarchar(w, prog);
        w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
        EnvChange(w, 4, "8000");
        Done(w, 0xFD, 0, 0, 0);
    }

    void Batch(byte[] d, BinaryWriter w)
    {
        int skip = BitConverter.ToInt32(d, 0);
        Reply(w, Encoding.Unicode.GetString(d, skip, d.Length - skip), null, false);
    }

    void Rpc(byte[] d, BinaryWriter w)
    {
        var r = new BinaryReader(new MemoryStream(d), Encoding.Unicode);
        r.BaseStream.Position = BitConverter.ToInt32(d, 0);
        int len = r.ReadUInt16();
        string proc = len == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "?") : Encoding.Unicode.GetString(r.ReadBytes(len * 2));
        r.ReadUInt16();
        var values = new List<(string, object)>();
        while (r.BaseStream.Position < d.Length)
        {
            string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
            r.ReadByte();
            values.Add((name, ReadValue(r, ReadType(r))));
        }
        // Only sp_executesql, given by name or as procedure id 10, is run; any other procedure
        // gets error 2812, the number SQL Server gives for a missing one, even where SQL Server
        // would run it.
        if (!proc.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase) || values.Count == 0)
        {
            Error(w, new SqlError("Could not find stored procedure '" + proc + "'.", 2812));
            Done(w, 0xFE, 2, 0, 0);
            return;
        }
        var pars = new Dictionary<string, object>();
        foreach (var (name, value) in values.Skip(2)) pars[name] = value;
        Reply(w, (string)values[0].Item2, pars, true);
    }

    void Reply(BinaryWriter w, string sql, Dictionary<string, object> pars, bool rpc)
    {
        byte done = rpc ? (byte)0xFF : (byte)0xFD;
        try
        {
            foreach (var o in engine.Run(sql, pars))
            {
                if (o.Columns != null)
                {
                    ColMetadata(w, o.Columns);
                    foreach (var row in o.Rows) Row(w, o.Columns, row);
                    Done(w, done, 0x11, 0xC1, o.Rows.Count);
                }
                else Done(w, done, 0x11, o.Cmd, o.Count);
            }
            // No output parameter values come back, only a return status of 0, whereas SQL Server
            // sends a RETURNVALUE token for each output parameter.
            if (rpc) { w.Write((byte)0x79); w.Write(0); Done(w, 0xFE, 0, 0, 0); }
            else Done(w, 0xFD, 0, 0, 0);
        }
        catch (Exception e)
        {
            Error(w, e);
            Done(w, rpc ? (byte)0xFE : (byte)0xFD, 2, 0, 0);
        }
    }

    void BulkLoad(byte[] d, BinaryWriter w)
    {
        var r = new BinaryReader(new MemoryStream(d), Encoding.Unicode);
        var names = new List<string>();
        var types = new List<TypeInfo>();
        var rows = new List<object[]>();
        try
        {
            while (r.BaseStream.Position < d.Length)
            {
                byte token = r.ReadByte();
                if (token == 0x81)
                {
                    int n = r.ReadUInt16();
                    for (int i = 0; i < n; i++)
                    {
                        r.ReadUInt32();
                        r.ReadUInt16();
                        types.Add(ReadType(r));
                        names.Add(Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2)));
                    }
                }
                else if (token == 0xD1) rows.Add(types.Select(t => ReadValue(r, t)).ToArray());
                else break;
            }
            Done(w, 0xFD, 0x10, 0xC3, engine.Bulk(names, rows));
        }
        catch (Exception e)
        {
            Error(w, e);
            Done(w, 0xFD, 2, 0, 0);
        }
    }

    static TypeInfo ReadType(BinaryReader r)
    {
        var t = new TypeInfo { Type = r.ReadByte() };
        switch (t.Type)
        {
            case 0x26: case 0x6D: case 0x6F: t.MaxLen = r.ReadByte(); break;
            case 0xE7: t.MaxLen = r.ReadUInt16(); r.ReadBytes(5); break;
            case 0x63: t.MaxLen = r.ReadInt32(); r.ReadBytes(5); break;
        }
        return t;
    }

    static byte[] Plp(BinaryReader r)
    {
        if (r.ReadUInt64() == ulong.MaxValue) return null;
        var m = new MemoryStream();
        for (uint n; (n = r.ReadUInt32()) != 0;) m.Write(r.ReadBytes((int)n));
        return m.ToArray();
    }

    static DateTime Days(int days, long ticks) => new DateTime(1900, 1, 1).AddDays(days).AddTicks(ticks);

    /// <summary>A value as sent in an RPC parameter or a bulk-load row: INTN, FLTN, DATETIMEN, NVARCHAR, NTEXT.</summary>
    static object ReadValue(BinaryReader r, TypeInfo t)
    {
        if (t.Type == 0xE7)
        {
            byte[] b;
            if (t.MaxLen == 0xFFFF) b = Plp(r);
            else { int n = r.ReadUInt16(); b = n == 0xFFFF ? null : r.ReadBytes(n); }
            return b == null ? null : Encoding.Unicode.GetString(b);
        }
        if (t.Type == 0x63)
        {
            int n = r.ReadInt32();
            return n == -1 ? null : Encoding.Unicode.GetString(r.ReadBytes(n));
        }
        int len = r.ReadByte();
        if (len == 0) return null;
        var v = r.ReadBytes(len);
        switch (t.Type)
        {
            case 0x26: return len switch { 1 => v[0], 2 => BitConverter.ToInt16(v), 4 => BitConverter.ToInt32(v), _ => BitConverter.ToInt64(v) };
            case 0x6D: return len == 4 ? BitConverter.ToSingle(v) : BitConverter.ToDouble(v);
            case 0x6F: return len == 4 ? Days(BitConverter.ToUInt16(v), BitConverter.ToUInt16(v, 2) * TimeSpan.TicksPerMinute) : Days(BitConverter.ToInt32(v), BitConverter.ToUInt32(v, 4) * 100000L / 3);
        }
        throw new SqlError("Unsupported parameter type 0x" + t.Type.ToString("X2"), 8016);
    }

    static void ColMetadata(BinaryWriter w, List<Column> cols)
    {
        w.Write((byte)0x81);
        w.Write((ushort)cols.Count);
        foreach (var c in cols)
        {
            w.Write(0u);
            w.Write((ushort)1);
            switch (c.Type)
            {
                case 'i': w.Write((byte)0x26); w.Write((byte)(c.Long ? 8 : 4)); break;
                case 'f': w.Write((byte)0x6D); w.Write((byte)8); break;
                case 'd': w.Write((byte)0x6F); w.Write((byte)8); break;
                default: w.Write((byte)0xE7); w.Write((ushort)(c.Size == 0 ? 0xFFFF : c.Size * 2)); w.Write(Collation); break;
            }
            BVarchar(w, c.Name.Length > 128 ? c.Name[..128] : c.Name);
        }
    }

    static void Row(BinaryWriter w, List<Column> cols, object[] row)
    {
        w.Write((byte)0xD1);
        for (int i = 0; i < cols.Count; i++)
        {
            var c = cols[i];
            var v = row[i];
            bool nul = v is DBNull or null;
            switch (c.Type)
            {
                case 'i':
                    if (nul) { w.Write((byte)0); break; }
                    if (c.Long) { w.Write((byte)8); w.Write((long)v); } else { w.Write((byte)4); w.Write((int)(long)v); }
                    break;
                case 'f':
                    if (nul) w.Write((byte)0); else { w.Write((byte)8); w.Write((double)v); }
                    break;
                case 'd':
                    if (nul) { w.Write((byte)0); break; }
                    var d = (DateTime)v;
                    w.Write((byte)8);
                    w.Write((int)(d.Date - new DateTime(1900, 1, 1)).TotalDays);
                    w.Write((uint)Math.Min(25919999, Math.Round(d.TimeOfDay.Ticks * 3 / 100000.0)));
                    break;
                default:
                    var b = nul ? null : Encoding.Unicode.GetBytes((string)v);
                    if (c.Size != 0) { w.Write(nul ? (ushort)0xFFFF : (ushort)b.Length); if (!nul) w.Write(b); }
                    else if (nul) w.Write(ulong.MaxValue);
                    else { w.Write((ulong)b.Length); if (b.Length > 0) { w.Write((uint)b.Length); w.Write(b); } w.Write(0u); }
                    break;
            }
        }
    }

    static void Done(BinaryWriter w, byte token, ushort status, ushort cmd, long count)
    {
        w.Write(token);
        w.Write(status);
        w.Write(cmd);
        w.Write(count);
    }

    static void Error(BinaryWriter w, Exception e)
    {
        string msg = e.Message, server = "127.0.0.1";
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + msg.Length * 2 + 1 + server.Length * 2 + 1 + 4));
        // Severity is always 16 and state and line are always 1, and exceptions other than
        // SqlError take number 50000, not the values SQL Server would report.
        w.Write(e is SqlError s ? s.Number : 50000);
        w.Write((byte)1);
        w.Write((byte)16);
        w.Write((ushort)msg.Length);
        w.Write(Encoding.Unicode.GetBytes(msg));
        BVarchar(w, server);
        w.Write((byte)0);
        w.Write(1);
    }
}
