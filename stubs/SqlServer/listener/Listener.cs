// Stand-in for the ERP's SQL Server: a small TDS 7.4 server (no TLS) for System.Data.SqlClient that
// runs every statement on PostgreSQL. Like SQL Server, it keeps idle connections cheap (the project
// leaves many open): each request takes a PostgreSQL session from Npgsql's pool, which resets it
// when it goes back, and @@IDENTITY is the last identity generated on the TDS connection.
// Usage: dotnet Listener.dll [--listen 127.0.0.1:1433] [--postgres 127.0.0.1:5432]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Npgsql;
using Npgsql.Schema;
using NpgsqlTypes;

namespace Listener;

static class Program
{
    static async Task<int> Main(string[] args)
    {
        string listen = "127.0.0.1:1433", postgres = "127.0.0.1:5432";
        for (int i = 0; i < args.Length; i += 2)
        {
            if (i + 1 < args.Length && args[i] == "--listen") listen = args[i + 1];
            else if (i + 1 < args.Length && args[i] == "--postgres") postgres = args[i + 1];
            else
            {
                Console.Error.WriteLine("usage: Listener [--listen 127.0.0.1:1433] [--postgres 127.0.0.1:5432]");
                return 2;
            }
        }
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        int colon = postgres.LastIndexOf(':');
        string pgHost = postgres.Substring(0, colon);
        int pgPort = int.Parse(postgres.Substring(colon + 1), CultureInfo.InvariantCulture);

        var server = new TcpListener(IPEndPoint.Parse(listen));
        server.Start(512);
        while (true)
        {
            var client = await server.AcceptTcpClientAsync();
            _ = Task.Run(() => new Session(client, pgHost, pgPort).RunAsync());
        }
    }
}

sealed class Session
{
    const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    internal const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
    static int connections;

    readonly TcpClient client;
    readonly NetworkStream net;
    readonly string pgHost;
    readonly int pgPort;
    readonly int spid = 50 + Interlocked.Increment(ref connections) % 30000;
    int packetSize = 4096;
    string pgConnection;
    long? identity;

    public Session(TcpClient client, string pgHost, int pgPort)
    {
        this.client = client;
        net = client.GetStream();
        this.pgHost = pgHost;
        this.pgPort = pgPort;
    }

    public async Task RunAsync()
    {
        var peer = client.Client.RemoteEndPoint;
        try
        {
            while (true)
            {
                var (type, data) = await ReadMessageAsync();
                if (data == null) break;
                if (type == 0x12) await SendAsync(Prelogin());
                else if (type == 0x10) { if (!await LoginAsync(data)) break; }
                else if (pgConnection == null) throw new InvalidDataException($"message type 0x{type:X2} before login");
                else if (type == 0x01) await SendAsync(await ExecuteAsync(SqlBatchText(data), null, false));
                else if (type == 0x03) await SendAsync(await RpcAsync(data));
                else if (type == 0x06) { var w = new Tokens(); w.Done(Done, DoneAttn, 0, 0); await SendAsync(w); }
                else throw new InvalidDataException($"unsupported TDS message type 0x{type:X2}");
            }
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"listener: connection from {peer}: {e.GetType().Name}: {e.Message}");
        }
        finally
        {
            client.Dispose();
        }
    }

    // ---- packets ----

    async Task<(byte, byte[])> ReadMessageAsync()
    {
        var header = new byte[8];
        var body = new MemoryStream();
        byte type = 0;
        while (true)
        {
            int got = await net.ReadAtLeastAsync(header, 8, throwOnEndOfStream: false);
            if (got == 0 && body.Length == 0) return (0, null);
            if (got < 8) throw new EndOfStreamException("connection closed inside a packet");
            if (body.Length == 0) type = header[0];
            if ((header[1] & 0x18) != 0) identity = null; // RESETCONNECTION: a pooled connection's new user
            var data = new byte[(header[2] << 8 | header[3]) - 8];
            await net.ReadExactlyAsync(data);
            body.Write(data);
            if ((header[1] & 0x01) != 0) return (type, body.ToArray()); // EOM
        }
    }

    async Task SendAsync(Tokens tokens)
    {
        var payload = tokens.ToArray();
        var output = new MemoryStream();
        int offset = 0, id = 1;
        do
        {
            int n = Math.Min(packetSize - 8, payload.Length - offset);
            bool last = offset + n == payload.Length;
            output.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), (byte)(spid >> 8), (byte)spid, (byte)id++, 0 });
            output.Write(payload, offset, n);
            offset += n;
        } while (offset < payload.Length);
        await net.WriteAsync(output.GetBuffer().AsMemory(0, (int)output.Length));
    }

    // ---- login ----

    Tokens Prelogin()
    {
        // The prelogin reply offers no encryption and turns MARS off, whereas SQL Server supports
        // both; a client that requires encryption cannot connect.
        var w = new Tokens();
        // options: token, offset, length (big-endian); data follows the terminator at offset 26
        (byte token, byte[] data)[] options =
        {
            (0, new byte[] { 16, 0, 0x0F, 0xA0, 0, 0 }), // VERSION
            (1, new byte[] { 0x02 }),                   // ENCRYPTION: ENCRYPT_NOT_SUP
            (2, new byte[] { 0 }),                      // INSTOPT
            (3, BitConverter.GetBytes(spid)),           // THREADID
            (4, new byte[] { 0 }),                      // MARS off
        };
        int offset = options.Length * 5 + 1;
        foreach (var (token, data) in options)
        {
            w.Byte(token); w.Byte((byte)(offset >> 8)); w.Byte((byte)offset); w.Byte(0); w.Byte((byte)data.Length);
            offset += data.Length;
        }
        w.Byte(0xFF);
        foreach (var (_, data) in options) w.Bytes(data);
        return w;
    }

    async Task<bool> LoginAsync(byte[] d)
    {
        int U16(int at) => d[at] | d[at + 1] << 8;
        string Text(int at) => Encoding.Unicode.GetString(d, U16(at), U16(at + 2) * 2);
        var password = new byte[U16(46) * 2];
        for (int i = 0; i < password.Length; i++)
        {
            int b = d[U16(44) + i] ^ 0xA5;
            password[i] = (byte)(b << 4 | b >> 4);
        }
        string user = Text(40), database = Text(68);
        int requestedSize = BitConverter.ToInt32(d, 8);
        bool featureExt = (d[27] & 0x10) != 0;

        var cs = new NpgsqlConnectionStringBuilder
        {
            Host = pgHost, Port = pgPort, Username = user, Password = Encoding.Unicode.GetString(password),
            Pooling = true,
        };
        if (database.Length > 0) cs.Database = database;
        var w = new Tokens();
        try
        {
            await using var pg = new NpgsqlConnection(cs.ConnectionString);
            await pg.OpenAsync();
            database = pg.Database;
        }
        catch (Exception e)
        {
            w.Error(18456, 14, Message(e));
            w.Done(Done, DoneError, 0, 0);
            await SendAsync(w);
            Console.Error.WriteLine($"listener: login failed for user '{user}': {Message(e)}");
            return false;
        }

        int size = requestedSize >= 512 && requestedSize <= 32767 ? requestedSize : 4096;
        w.EnvChange(1, Tokens.BVarChar(database), Tokens.BVarChar("master"));
        w.EnvChange(4, Tokens.BVarChar(size.ToString(CultureInfo.InvariantCulture)), Tokens.BVarChar("4096"));
        w.EnvChange(7, new byte[] { 5 }.Concat(Collation).ToArray(), new byte[] { 0 });
        var ack = new Tokens();
        ack.Byte(1); ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        ack.Bytes(Tokens.BVarChar("Microsoft SQL Server")); ack.Bytes(new byte[] { 16, 0, 0x0F, 0xA0 });
        w.Byte(0xAD); w.U16((ushort)ack.Length); w.Bytes(ack.ToArray());
        if (featureExt) { w.Byte(0xAE); w.Byte(0xFF); }
        w.Done(Done, 0, 0, 0);
        await SendAsync(w);
        packetSize = size;
        pgConnection = cs.ConnectionString;
        return true;
    }

    // ---- requests ----

    static string SqlBatchText(byte[] d)
    {
        int start = (int)BitConverter.ToUInt32(d, 0); // ALL_HEADERS total length
        return Encoding.Unicode.GetString(d, start, d.Length - start);
    }

    async Task<Tokens> RpcAsync(byte[] d)
    {
        var r = new Cursor(d, (int)BitConverter.ToUInt32(d, 0));
        int nameLength = r.U16();
        string procedure = nameLength == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.Text(nameLength);
        r.U16(); // option flags
        var values = new List<(string, object)>();
        try
        {
            while (r.Pos < d.Length)
            {
                string name = r.Text(r.Byte());
                r.Byte(); // status flags
                values.Add((name.TrimStart('@'), r.Value()));
            }
            // Only sp_executesql with a text statement runs; any other RPC gets error 50000, where
            // SQL Server would run the named procedure.
            if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || values.Count == 0 || values[0].Item2 is not string)
                throw new NotSupportedException($"the stand-in runs only sp_executesql, not RPC '{procedure}'");
        }
        catch (NotSupportedException e)
        {
            var w = new Tokens();
            w.Error(50000, 16, e.Message);
            w.Done(DoneProc, DoneError, 0, 0);
            return w;
        }
        var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        // The statement and its parameter-declaration list are the first two values; the
        // declarations are skipped, and no OUTPUT parameter value is ever sent back, unlike SQL
        // Server.
        foreach (var (name, value) in values.Skip(2)) parameters[name] = value;
        return await ExecuteAsync((string)values[0].Item2, parameters, true);
    }

    async Task<Tokens> ExecuteAsync(string text, Dictionary<string, object> parameters, bool rpc)
    {
        var w = new Tokens();
        byte done = rpc ? DoneInProc : Done;
        try
        {
            // Each batch or RPC takes its own pooled PostgreSQL session, so a temporary table or
            // SET option does not outlive the request, while SQL Server keeps them for the life of
            // the connection.
            await using var pg = new NpgsqlConnection(pgConnection);
            await pg.OpenAsync();
            foreach (var (sql, args) in Tsql.Translate(text, parameters))
            {
                await using var cmd = new NpgsqlCommand(sql, pg);
                foreach (var arg in args)
                    cmd.Parameters.Add(arg == Tsql.Identity
                        ? new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Bigint, Value = (object)identity ?? DBNull.Value }
                        : arg is byte[]
                        ? new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Bytea, Value = arg }
                        : new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Unknown, Value = arg ?? DBNull.Value });
                await using var reader = await cmd.ExecuteReaderAsync();
                if (reader.FieldCount == 0)
                {
                    await reader.CloseAsync();
                    int affected = reader.RecordsAffected;
                    w.Done(done, (ushort)(DoneMore | (affected >= 0 ? DoneCount : 0)), 0, Math.Max(affected, 0));
                }
                else
                {
                    var schema = reader.GetColumnSchema();
                    var rows = new List<object[]>();
                    while (await reader.ReadAsync())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                    await reader.CloseAsync();
                    await WriteResultAsync(w, pg, schema, rows);
                    w.Done(done, DoneMore | DoneCount, 0xC1, rows.Count);
                }
                // @@IDENTITY comes from lastval(), which also reports values drawn from a plain
                // sequence, not only from identity columns, so it can differ from what SQL Server
                // would give.
                identity = await LastIdentityAsync(pg) ?? identity;
            }
        }
        catch (Exception e)
        {
            // Every failure becomes error 50000, severity 16, with PostgreSQL's message, instead
            // of SQL Server's specific number such as 2627 for a duplicate key; here the rest of
            // the batch is not run, though SQL Server goes on after many statement-level errors
            // such as that one.
            w.Error(50000, 16, Message(e));
            w.Done(rpc ? DoneProc : Done, DoneError, 0, 0);
            return w;
        }
        if (rpc)
        {
            w.Byte(0x79); w.U32(0); // RETURNSTATUS 0
            w.Done(DoneProc, 0, 0, 0);
        }
        else if (!w.EndLastDone())
            w.Done(Done, 0, 0, 0);
        return w;
    }

    // The identity the session generated last, if it generated one (a pooled session comes back
    // reset, so what lastval() sees was generated by this request).
    static async Task<long?> LastIdentityAsync(NpgsqlConnection pg)
    {
        try
        {
            await using var cmd = new NpgsqlCommand("SELECT lastval()", pg);
            return (long)await cmd.ExecuteScalarAsync();
        }
        catch (PostgresException e) when (e.SqlState == "55000")
        {
            return null;
        }
    }

    static string Message(Exception e) => e is PostgresException p ? p.MessageText : e.Message;

    // ---- results ----

    enum Kind { Int4, Int8, Bit, Decimal, Real, Float, DateTime, NVarChar, VarBinary }

    static async Task WriteResultAsync(Tokens w, NpgsqlConnection pg, IList<NpgsqlDbColumn> schema, List<object[]> rows)
    {
        // nullability and identity from pg_attribute, on this same session
        var flags = new Dictionary<(long, int), (bool, bool)>();
        var where = string.Join(" OR ", schema.Where(c => c.TableOID != 0)
            .Select(c => $"(attrelid = {c.TableOID} AND attnum = {c.ColumnAttributeNumber})"));
        if (where.Length > 0)
        {
            await using var cmd = new NpgsqlCommand(
                $"SELECT attrelid::int8, attnum::int4, attnotnull, attidentity <> '' FROM pg_attribute WHERE {where}", pg);
            await using var reader = await cmd.ExecuteReaderAsync();
            while (await reader.ReadAsync())
                flags[(reader.GetInt64(0), reader.GetInt32(1))] = (reader.GetBoolean(2), reader.GetBoolean(3));
        }

        int count = schema.Count;
        var kinds = new Kind[count];
        var nullable = new bool[count];
        var sizes = new int[count];
        var precisions = new byte[count];
        var scales = new byte[count];
        w.Byte(0x81); w.U16((ushort)count); // COLMETADATA
        for (int i = 0; i < count; i++)
        {
            var c = schema[i];
            var t = c.DataType;
            // Each column's TDS type is chosen from the .NET type Npgsql returns, not from a
            // declared SQL Server type: smallint and boolean go as bit, date and timestamp as
            // datetime, numeric as decimal, bytea as varbinary(max), and everything else as
            // nvarchar.
            kinds[i] = t == typeof(int) ? Kind.Int4 : t == typeof(long) ? Kind.Int8
                : t == typeof(short) || t == typeof(bool) ? Kind.Bit : t == typeof(decimal) ? Kind.Decimal
                : t == typeof(float) ? Kind.Real : t == typeof(double) ? Kind.Float
                : t == typeof(DateTime) || t == typeof(DateOnly) ? Kind.DateTime
                : t == typeof(byte[]) ? Kind.VarBinary : Kind.NVarChar;
            flags.TryGetValue((c.TableOID, c.ColumnAttributeNumber ?? 0), out var f);
            // NOT NULL only if the buffered rows agree (an outer join can still give NULL)
            nullable[i] = !f.Item1 || rows.Any(r => r[i] is DBNull);
            w.U32(0); w.U16((ushort)(0x0008 | (nullable[i] ? 0x0001 : 0) | (f.Item2 ? 0x0010 : 0)));
            if (Fixed.TryGetValue(kinds[i], out var fixedType))
            {
                // SqlClient reads a NOT NULL column as the fixed-length type, without a length byte
                sizes[i] = fixedType.Size;
                if (nullable[i]) { w.Byte(fixedType.Nullable); w.Byte((byte)fixedType.Size); }
                else w.Byte(fixedType.NotNull);
            }
            else if (kinds[i] == Kind.VarBinary)
            {
                w.Byte(0xA5); w.U16(0xFFFF);
            }
            else if (kinds[i] == Kind.Decimal)
            {
                if (c.NumericPrecision is int p && p > 0 && p <= 38)
                {
                    precisions[i] = (byte)p;
                    scales[i] = (byte)(c.NumericScale ?? 0);
                }
                else
                {
                    // A numeric with no declared precision goes as decimal(38, s), with s the
                    // largest scale among the buffered rows, or 0 when there are no rows.
                    precisions[i] = 38;
                    scales[i] = (byte)rows.Select(r => r[i] is decimal m ? (decimal.GetBits(m)[3] >> 16) & 0xFF : 0).DefaultIfEmpty(0).Max();
                }
                sizes[i] = DecimalLength(precisions[i]);
                w.Byte(0x6A); w.Byte((byte)sizes[i]); w.Byte(precisions[i]); w.Byte(scales[i]);
            }
            else
            {
                sizes[i] = c.ColumnSize is int n && n > 0 && n <= 4000 ? 2 * n : 0xFFFF;
                w.Byte(0xE7); w.U16((ushort)sizes[i]); w.Bytes(Collation);
            }
            // Names go upper-cased, whatever case the query used; SQL Server returns them as
            // written.
            w.Bytes(Tokens.BVarChar(c.ColumnName.ToUpperInvariant()));
        }

        foreach (var row in rows)
        {
            w.Byte(0xD1); // ROW
            for (int i = 0; i < count; i++)
            {
                object v = row[i] is DBNull ? null : row[i];
                if (kinds[i] == Kind.VarBinary)
                {
                    w.Plp((byte[])v);
                    continue;
                }
                if (kinds[i] == Kind.NVarChar)
                {
                    var s = v == null ? null : Encoding.Unicode.GetBytes(v as string ?? Convert.ToString(v, CultureInfo.InvariantCulture));
                    if (sizes[i] == 0xFFFF) w.Plp(s);
                    else if (s == null) w.U16(0xFFFF);
                    else { w.U16((ushort)s.Length); w.Bytes(s); }
                    continue;
                }
                if (v == null) { w.Byte(0); continue; }
                if (nullable[i] || kinds[i] == Kind.Decimal) w.Byte((byte)sizes[i]);
                switch (kinds[i])
                {
                    case Kind.Int4: w.U32((uint)(int)v); break;
                    case Kind.Int8: w.U64((ulong)(long)v); break;
                    case Kind.Bit: w.Byte((byte)(v is bool b ? (b ? 1 : 0) : (short)v != 0 ? 1 : 0)); break;
                    case Kind.Real: w.Bytes(BitConverter.GetBytes((float)v)); break;
                    case Kind.Float: w.Bytes(BitConverter.GetBytes((double)v)); break;
                    case Kind.DateTime:
                        var dt = v is DateOnly day ? day.ToDateTime(TimeOnly.MinValue) : (DateTime)v;
                        int days = (dt.Date - new DateTime(1900, 1, 1)).Days;
                        long ticks = (long)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                        if (ticks >= 300L * 86400) { days++; ticks = 0; }
                        w.U32((uint)days); w.U32((uint)ticks);
                        break;
                    case Kind.Decimal:
                        var m = (decimal)v;
                        var bits = decimal.GetBits(m);
                        var mantissa = (new BigInteger((uint)bits[2]) << 64) | (new BigInteger((uint)bits[1]) << 32) | (uint)bits[0];
                        int scale = (bits[3] >> 16) & 0xFF;
                        mantissa = scale <= scales[i] ? mantissa * BigInteger.Pow(10, scales[i] - scale) : mantissa / BigInteger.Pow(10, scale - scales[i]);
                        var digits = new byte[sizes[i] - 1];
                        var raw = mantissa.ToByteArray(isUnsigned: true);
                        Array.Copy(raw, digits, Math.Min(raw.Length, digits.Length));
                        w.Byte((byte)(m < 0 ? 0 : 1)); w.Bytes(digits);
                        break;
                }
            }
        }
    }

    // nullable TYPE_INFO, value size, and the fixed-length type SqlClient expects for NOT NULL columns
    static readonly Dictionary<Kind, (byte Nullable, int Size, byte NotNull)> Fixed = new()
    {
        [Kind.Int4] = (0x26, 4, 0x38), [Kind.Int8] = (0x26, 8, 0x7F), [Kind.Bit] = (0x68, 1, 0x32),
        [Kind.Real] = (0x6D, 4, 0x3B), [Kind.Float] = (0x6D, 8, 0x3E), [Kind.DateTime] = (0x6F, 8, 0x3D),
    };

    static int DecimalLength(int precision) => precision <= 9 ? 5 : precision <= 19 ? 9 : precision <= 28 ? 13 : 17;
}

// Reads RPC parameters: TYPE_INFO and value, returned as text (string), binary (byte[]) or NULL (null).
sealed class Cursor
{
    readonly byte[] d;
    public int Pos;
    public Cursor(byte[] data, int pos) { d = data; Pos = pos; }

    public byte Byte() => d[Pos++];
    public int U16() { Pos += 2; return d[Pos - 2] | d[Pos - 1] << 8; }
    public uint U32() { Pos += 4; return BitConverter.ToUInt32(d, Pos - 4); }
    public ulong U64() { Pos += 8; return BitConverter.ToUInt64(d, Pos - 8); }
    public byte[] Bytes(int n) { Pos += n; return d.AsSpan(Pos - n, n).ToArray(); }
    public string Text(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
    ulong Unsigned(int n) { ulong v = 0; for (int i = n - 1; i >= 0; i--) v = v << 8 | d[Pos + i]; Pos += n; return v; }

    public object Value()
    {
        byte type = Byte();
        int length;
        switch (type)
        {
            case 0x26: // INTN
                Byte(); length = Byte();
                return length switch
                {
                    0 => null,
                    1 => Byte().ToString(CultureInfo.InvariantCulture),
                    2 => ((short)U16()).ToString(CultureInfo.InvariantCulture),
                    4 => ((int)U32()).ToString(CultureInfo.InvariantCulture),
                    _ => ((long)U64()).ToString(CultureInfo.InvariantCulture),
                };
            case 0x68: // BITN
                Byte();
                return Byte() == 0 ? null : Byte() != 0 ? "1" : "0";
            case 0x6A: case 0x6C: // DECIMALN, NUMERICN
            {
                Byte(); Byte(); int scale = Byte();
                length = Byte();
                if (length == 0) return null;
                bool positive = Byte() == 1;
                var digits = new BigInteger(Bytes(length - 1), isUnsigned: true).ToString(CultureInfo.InvariantCulture).PadLeft(scale + 1, '0');
                if (scale > 0) digits = digits.Insert(digits.Length - scale, ".");
                return positive ? digits : "-" + digits;
            }
            case 0x6D: // FLTN
                Byte(); length = Byte();
                if (length == 0) return null;
                return length == 4 ? BitConverter.ToSingle(Bytes(4)).ToString("R", CultureInfo.InvariantCulture)
                                   : BitConverter.ToDouble(Bytes(8)).ToString("R", CultureInfo.InvariantCulture);
            case 0x6F: // DATETIMN
            {
                Byte(); length = Byte();
                if (length == 0) return null;
                var day = new DateTime(1900, 1, 1);
                var dt = length == 4
                    ? day.AddDays(U16()).AddMinutes(U16())
                    : day.AddDays((int)U32()).AddTicks((long)Math.Round(U32() / 0.3) * TimeSpan.TicksPerMillisecond); // 1/300 s, to the ms
                return dt.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            }
            case 0x28: // DATEN
                length = Byte();
                return length == 0 ? null : DateTime.MinValue.AddDays(Unsigned(3)).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            case 0x2A: // DATETIME2N
            {
                int scale = Byte();
                length = Byte();
                if (length == 0) return null;
                long time = (long)Unsigned(length - 3);
                for (int i = scale; i < 7; i++) time *= 10;
                return DateTime.MinValue.AddDays(Unsigned(3)).AddTicks(time).ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
            }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: // NVARCHAR, NCHAR, BIGVARCHAR, BIGCHAR
            {
                int max = U16();
                Bytes(5); // collation
                var bytes = VarBytes(max);
                if (bytes == null) return null;
                // Non-Unicode text is read as Windows-1252 whatever collation the client sent,
                // where SQL Server would use that collation's code page.
                return type >= 0xE7 ? Encoding.Unicode.GetString(bytes) : Encoding.GetEncoding(1252).GetString(bytes);
            }
            case 0xA5: case 0xAD: // BIGVARBINARY, BIGBINARY
                return VarBytes(U16());
            case 0x63: case 0x23: // NTEXT, TEXT (SqlClient sends long statements as NTEXT)
            {
                U32(); Bytes(5);
                int n = (int)U32();
                if (n == -1) return null;
                var bytes = Bytes(n);
                return type == 0x63 ? Encoding.Unicode.GetString(bytes) : Encoding.GetEncoding(1252).GetString(bytes);
            }
            default:
                // Other parameter types, such as uniqueidentifier, money or time, end the RPC with
                // error 50000; SQL Server accepts them.
                throw new NotSupportedException($"parameter type 0x{type:X2} not supported by the stand-in");
        }
    }

    byte[] VarBytes(int max)
    {
        if (max != 0xFFFF)
        {
            int n = U16();
            return n == 0xFFFF ? null : Bytes(n);
        }
        if (U64() == ulong.MaxValue) return null; // PLP NULL
        var all = new MemoryStream();
        for (int chunk; (chunk = (int)U32()) != 0;) all.Write(Bytes(chunk));
        return all.ToArray();
    }
}

// Builds a token stream (little-endian).
sealed class Tokens
{
    readonly MemoryStream m = new();
    int lastDone = -1;

    public int Length => (int)m.Length;
    public byte[] ToArray() => m.ToArray();
    public void Byte(byte b) => m.WriteByte(b);
    public void Bytes(byte[] b) => m.Write(b);
    public void U16(ushort v) => m.Write(BitConverter.GetBytes(v));
    public void U32(uint v) => m.Write(BitConverter.GetBytes(v));
    public void U64(ulong v) => m.Write(BitConverter.GetBytes(v));
    public static byte[] BVarChar(string s) => new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();

    public void Done(byte token, ushort status, ushort command, long count)
    {
        Byte(token);
        lastDone = Length;
        U16(status); U16(command); U64((ulong)count);
    }

    // Clears DONE_MORE on the last DONE written; false if there is none.
    public bool EndLastDone()
    {
        if (lastDone < 0) return false;
        m.GetBuffer()[lastDone] &= unchecked((byte)~Session.DoneMore);
        return true;
    }

    public void Error(int number, byte severity, string message)
    {
        var body = new Tokens();
        body.U32((uint)number); body.Byte(1); body.Byte(severity);
        body.U16((ushort)message.Length); body.Bytes(Encoding.Unicode.GetBytes(message));
        body.Bytes(BVarChar("")); body.Bytes(BVarChar("")); body.U32(1);
        Byte(0xAA); U16((ushort)body.Length); Bytes(body.ToArray());
    }

    public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
    {
        Byte(0xE3); U16((ushort)(1 + newValue.Length + oldValue.Length));
        Byte(type); Bytes(newValue); Bytes(oldValue);
    }

    public void Plp(byte[] data)
    {
        if (data == null) { U64(ulong.MaxValue); return; }
        U64((ulong)data.Length);
        if (data.Length > 0) { U32((uint)data.Length); Bytes(data); }
        U32(0);
    }
}
