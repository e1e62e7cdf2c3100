// A stand-in for SQL Server: a TDS server (SQL Server's wire protocol, as System.Data.SqlClient speaks
// it) that hands each call on to MariaDB through MySqlConnector. Only what the data layer uses:
// PRELOGIN (no encryption), LOGIN7 (any user and password), RPC calls of stored procedures and of
// sp_executesql, SQL batches, result sets, OUTPUT values, errors, ATTENTION and the pool's reset flag.
//
// Usage: SqlServer <connectionStrings.config> <MariaDB unix socket path | host:port>
// It listens on 127.0.0.1 at the port that the site's connection string "SiteSqlServer" names.
// One MariaDB connection (user root) per TDS connection, a thread each.
//
// CONVENTION for every procedure of the schema (the parts' sql/ folders):
// - The MariaDB database is named `dbo`, so a call of `dbo.spb_X` runs CALL `dbo`.`spb_X`(...).
// - A procedure's parameters are named exactly like the SQL Server parameters the C# code sends,
//   '@' included, in backticks: CREATE PROCEDURE spb_X(IN `@UserID` INT, OUT `@TotalRecords` INT).
//   The body refers to them as `@UserID` (in backticks). MariaDB refuses SELECT ... INTO `@Out`
//   for such names: write SET `@Out` = (SELECT ...).
// - A call's parameters are matched to the procedure's by name, case-insensitively; a procedure
//   parameter the call does not send gets NULL; a sent parameter the procedure lacks is an error.
//   OUT and INOUT parameters come back as the call's OUTPUT values.
// - Every result set the procedure selects comes back, in order. SIGNAL SQLSTATE '45000' SET
//   MESSAGE_TEXT = '...' reaches the caller as a SqlException with number 50000 and that message.
// - Types: uniqueidentifier is CHAR(36) (read back as a Guid); bit is BOOLEAN; datetime is DATETIME(3);
//   tinyint is TINYINT UNSIGNED; ntext is TEXT (or LONGTEXT); money is DECIMAL(19,4).
// - scripts/db.sh runs MariaDB as SQL Server behaves: table names case-insensitive
//   (lower_case_table_names=1) and NO_BACKSLASH_ESCAPES (a backslash in a literal is a plain character).
// - T-SQL that MariaDB lacks is rewritten here, in batches and in the string values of parameters
//   whose name ends in "Clause" (@FromClause, @WhereClause, @OrderByClause): `select top n ...`
//   becomes `select ... limit n`, the table hint `with (nolock)` goes, and a Unicode literal N'..'
//   loses its N (MariaDB reads N'..' as utf8mb3; a plain literal is in the connection's utf8mb4).
//   Procedures that build SQL from such clauses get it already rewritten.
// - A LIKE pattern is SQL Server's (a one-character bracket class such as [%], [_] or [[] matches that
//   character; a backslash is a plain character): it becomes MariaDB's, in a string literal after LIKE
//   in such SQL and in the value of a procedure parameter that the procedure's body uses after LIKE.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using MySqlConnector;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: SqlServer <connectionStrings.config> <MariaDB unix socket path | host:port>");
            return 2;
        }
        string cs = XElement.Load(args[0]).DescendantsAndSelf("connectionStrings").Elements("add")
            .First(e => (string)e.Attribute("name") == "SiteSqlServer").Attribute("connectionString").Value;
        int port = int.Parse(Regex.Match(cs, @"Data Source\s*=\s*[^;,]*,\s*(\d+)", RegexOptions.IgnoreCase).Groups[1].Value);

        var mariaDb = new MySqlConnectionStringBuilder
        {
            UserID = "root", Pooling = false, AllowUserVariables = true, ConvertZeroDateTime = true,
            CharacterSet = "utf8mb4", DefaultCommandTimeout = 0, NoBackslashEscapes = true,   // as db.sh runs MariaDB, like T-SQL
        };
        if (args[1].Contains('/')) { mariaDb.Server = args[1]; mariaDb.ConnectionProtocol = MySqlConnectionProtocol.UnixSocket; }
        else { string[] hp = args[1].Split(':'); mariaDb.Server = hp[0]; mariaDb.Port = hp.Length > 1 ? uint.Parse(hp[1]) : 3306; }

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"listening on 127.0.0.1:{port}, handing on to MariaDB at {args[1]}");
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => new Session(client, mariaDb.ConnectionString).Run()) { IsBackground = true }.Start();
        }
    }
}

/// <summary>One client connection: reads its messages and answers each from MariaDB.</summary>
sealed class Session
{
    static readonly ConcurrentDictionary<string, List<(string Name, bool Out, bool Like)>> procParams =
        new ConcurrentDictionary<string, List<(string, bool, bool)>>(StringComparer.OrdinalIgnoreCase);
    readonly TcpClient client;
    readonly Stream net;
    readonly string mariaDbCs;
    readonly TdsWriter w = new TdsWriter();
    MySqlConnection db;
    int packetSize = 4096;

    public Session(TcpClient client, string mariaDbCs) { this.client = client; net = client.GetStream(); this.mariaDbCs = mariaDbCs; }

    public void Run()
    {
        try
        {
            while (true)
            {
                (byte type, bool reset, byte[] body) = ReadMessage();
                if (body == null) break;
                if (reset) w.EnvChangeResetAck();
                switch (type)
                {
                    case 0x12: w.PreLoginResponse(); break;
                    case 0x10: Login(new TdsReader(body)); break;
                    case 0x01: Batch(new TdsReader(body)); break;
                    case 0x03: Rpc(new TdsReader(body)); break;
                    case 0x06: w.DoneToken(TdsWriter.Done, TdsWriter.Attention, 0); break;  // cancel: we answer synchronously
                    default: w.DoneToken(TdsWriter.Done, 0, 0); break;                       // e.g. transaction manager requests
                }
                w.Send(net, packetSize);
            }
        }
        catch (Exception e) when (e is IOException || e is SocketException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally { db?.Dispose(); client.Dispose(); }
    }

    /// <summary>Reads packets up to the end of a message; body null when the client has gone.</summary>
    (byte, bool, byte[]) ReadMessage()
    {
        var body = new MemoryStream();
        byte[] h = new byte[8];
        byte type = 0;
        bool reset = false;
        while (true)
        {
            if (!ReadFully(h, 8)) return (0, false, null);
            type = h[0];
            reset |= (h[1] & 0x08) != 0;
            byte[] data = new byte[((h[2] << 8) | h[3]) - 8];
            if (!ReadFully(data, data.Length)) return (0, false, null);
            body.Write(data, 0, data.Length);
            if ((h[1] & 0x01) != 0) return (type, reset, body.ToArray());
        }
    }

    bool ReadFully(byte[] buf, int n)
    {
        for (int off = 0, got; off < n; off += got)
            if ((got = net.Read(buf, off, n - off)) == 0) return false;
        return true;
    }

    void Login(TdsReader r)
    {
        r.Pos = 8;
        int size = r.I32();
        r.Pos = 68;
        int dbOffset = r.U16(), dbLength = r.U16();
        r.Pos = dbOffset;
        string database = dbLength > 0 ? r.UStr(dbLength) : "dbo";
        try
        {
            db = new MySqlConnection(mariaDbCs + ";Database=" + database);
            db.Open();
        }
        catch (Exception e)
        {
            w.ErrorToken(18456, "Login failed: " + e.Message, "");
            w.DoneToken(TdsWriter.Done, TdsWriter.Error, 0);
            return;
        }
        w.EnvChange(1, database, "master");
        w.EnvChangeCollation();
        w.EnvChange(4, size.ToString(), packetSize.ToString());
        w.LoginAck("SqlServer stand-in on MariaDB");
        w.DoneToken(TdsWriter.Done, 0, 0);
        packetSize = size <= 0 ? 4096 : Math.Clamp(size, 512, 32767);
    }

    void Batch(TdsReader r)
    {
        r.SkipAllHeaders();
        string sql = r.UStr((r.Length - r.Pos) / 2);
        Answer(false, () =>
        {
            using var cmd = new MySqlCommand(TSql.Rewrite(sql), Db());
            long affected = SendResults(cmd, TdsWriter.Done);
            w.DoneToken(TdsWriter.Done, affected >= 0 ? TdsWriter.Count : 0, Math.Max(affected, 0));
        });
    }

    class Param { public string Name; public bool Output; public Type Clr; public object Value; }

    void Rpc(TdsReader r)
    {
        Answer(true, () =>
        {
            r.SkipAllHeaders();
            int nameLength = r.U16();
            string proc = nameLength == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.UStr(nameLength);
            r.U16();    // option flags
            var ps = new List<Param>();
            while (r.More && r.Peek != 0x80 && r.Peek != 0xFF)
            {
                var p = new Param { Name = r.UStr(r.U8()) };
                p.Output = (r.U8() & 0x01) != 0;
                p.Value = r.Value(out p.Clr);
                if (p.Value is string s && p.Name.EndsWith("Clause", StringComparison.OrdinalIgnoreCase)) p.Value = TSql.Rewrite(s);
                ps.Add(p);
            }
            var outValues = new Dictionary<Param, object>();
            long affected;
            using var cmd = new MySqlCommand("", Db());
            if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || proc.EndsWith(".sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                cmd.CommandText = TSql.Rewrite(Convert.ToString(ps[0].Value));
                foreach (Param p in ps.Skip(2)) cmd.Parameters.AddWithValue(p.Name, p.Value);
                affected = SendResults(cmd, TdsWriter.DoneInProc);
            }
            else
            {
                string[] parts = proc.Split('.');
                string schema = parts.Length > 1 ? parts[parts.Length - 2] : db.Database, name = parts[parts.Length - 1];
                List<(string Name, bool Out, bool Like)> defs = ProcParams(schema, name);
                foreach (Param p in ps)
                    if (!defs.Any(d => d.Name.Equals(p.Name, StringComparison.OrdinalIgnoreCase)))
                        throw new TdsException(8145, $"{p.Name} is not a parameter for procedure {name}.");
                var sql = new StringBuilder();
                var args = new List<string>();
                var outVars = new List<(Param, string)>();
                for (int i = 0; i < defs.Count; i++)
                {
                    Param p = ps.Find(x => x.Name.Equals(defs[i].Name, StringComparison.OrdinalIgnoreCase));
                    if (p != null) cmd.Parameters.AddWithValue("@p" + i, defs[i].Like && p.Value is string pattern ? TSql.Like(pattern) : p.Value);
                    if (!defs[i].Out) { args.Add(p == null ? "NULL" : "@p" + i); continue; }
                    sql.Append($"SET @spb_out{i} = {(p == null ? "NULL" : "@p" + i)}; ");    // OUT arguments must be variables
                    args.Add("@spb_out" + i);
                    if (p != null && p.Output) outVars.Add((p, "@spb_out" + i));
                }
                cmd.CommandText = sql + $"CALL `{schema}`.`{name}`({string.Join(", ", args)})";
                affected = SendResults(cmd, TdsWriter.DoneInProc);
                if (outVars.Count > 0)
                {
                    using var get = new MySqlCommand("SELECT " + string.Join(", ", outVars.Select(o => o.Item2)), db);
                    using var rd = get.ExecuteReader();
                    rd.Read();
                    for (int i = 0; i < outVars.Count; i++) outValues[outVars[i].Item1] = rd.GetValue(i);
                }
            }
            w.ReturnStatus(0);
            for (int i = 0; i < ps.Count; i++)
            {
                if (!ps[i].Output) continue;
                object v = outValues.TryGetValue(ps[i], out object got) ? got : ps[i].Value;
                v = TSql.ChangeType(v, ps[i].Clr);
                int scale = v is decimal d ? (decimal.GetBits(d)[3] >> 16) & 0xFF : 0;
                w.ReturnValue(i, ps[i].Name, Col.For(ps[i].Name, ps[i].Clr, 0, scale), v);
            }
            w.DoneToken(TdsWriter.DoneProc, affected >= 0 ? TdsWriter.Count : 0, Math.Max(affected, 0));
        });
    }

    /// <summary>Runs the request; an error drops what it wrote and sends an ERROR token instead.</summary>
    void Answer(bool rpc, Action run)
    {
        long mark = w.Position;
        try { run(); }
        catch (Exception e) when (!(e is IOException || e is SocketException))
        {
            if (!(e is MySqlException || e is TdsException)) Console.Error.WriteLine(e);
            w.Truncate(mark);
            int number = e is TdsException te ? te.Number : e is MySqlException me ? (me.SqlState == "45000" ? 50000 : me.Number) : 50000;
            w.ErrorToken(number, e.Message, "");
            w.DoneToken(rpc ? TdsWriter.DoneProc : TdsWriter.Done, TdsWriter.Error, 0);
        }
    }

    MySqlConnection Db()
    {
        if (db.State != System.Data.ConnectionState.Open) { db.Close(); db.Open(); }
        return db;
    }

    /// <summary>Sends every result set of the command (COLMETADATA, ROWs, DONE); returns the rows affected.</summary>
    long SendResults(MySqlCommand cmd, byte doneToken)
    {
        using MySqlDataReader r = cmd.ExecuteReader();
        do
        {
            if (r.FieldCount == 0) continue;
            Col[] cols = r.GetColumnSchema().Select(c => Col.For(c.ColumnName, c.DataType, c.ColumnSize ?? 0, c.NumericScale ?? 0)).ToArray();
            w.ColMetadata(cols);
            object[] values = new object[cols.Length];
            long rows = 0;
            for (; r.Read(); rows++)
            {
                r.GetValues(values);
                w.Row(cols, values);
            }
            w.DoneToken(doneToken, TdsWriter.More | TdsWriter.Count, rows, 0xC1);   // 0xC1: a SELECT's count, not rows affected
        } while (r.NextResult());
        return r.RecordsAffected;
    }

    /// <summary>The procedure's parameters in order, and whether its body uses each after LIKE, from
    /// information_schema (cached once found).</summary>
    List<(string Name, bool Out, bool Like)> ProcParams(string schema, string name)
    {
        string key = schema + "." + name;
        if (procParams.TryGetValue(key, out var cached)) return cached;
        var list = new List<(string, bool, bool)>();
        using (var cmd = new MySqlCommand("SELECT P.PARAMETER_NAME, P.PARAMETER_MODE, R.ROUTINE_DEFINITION FROM information_schema.PARAMETERS P " +
            "JOIN information_schema.ROUTINES R ON R.ROUTINE_SCHEMA = P.SPECIFIC_SCHEMA AND R.ROUTINE_NAME = P.SPECIFIC_NAME AND R.ROUTINE_TYPE = P.ROUTINE_TYPE " +
            "WHERE P.SPECIFIC_SCHEMA = @s AND P.SPECIFIC_NAME = @n AND P.ROUTINE_TYPE = 'PROCEDURE' ORDER BY P.ORDINAL_POSITION", db))
        {
            cmd.Parameters.AddWithValue("@s", schema);
            cmd.Parameters.AddWithValue("@n", name);
            using var r = cmd.ExecuteReader();
            while (r.Read()) list.Add((r.GetString(0), r.GetString(1) != "IN",
                Regex.IsMatch(r.GetString(2), @"\bLIKE\s+(CONCAT\s*\([^)]*)?`" + Regex.Escape(r.GetString(0)) + "`", RegexOptions.IgnoreCase)));
        }
        if (list.Count > 0) procParams[key] = list;
        return list;
    }
}

sealed class TdsException : Exception
{
    public readonly int Number;
    public TdsException(int number, string message) : base(message) { Number = number; }
}

/// <summary>Rewrites the T-SQL forms the code uses that MariaDB lacks, outside string literals.</summary>
static class TSql
{
    static readonly Regex Literal = new Regex(@"'(?:[^']|'')*'");
    static readonly Regex NoLock = new Regex(@"\bwith\s*\(\s*nolock\s*\)", RegexOptions.IgnoreCase);
    static readonly Regex Top = new Regex(@"\bselect\s+top\s+(\d+)", RegexOptions.IgnoreCase);
    static readonly Regex LikeLiteral = new Regex(@"\blike\s+\u0001(\d+)\u0002", RegexOptions.IgnoreCase);
    static readonly Regex Unicode = new Regex(@"\bN(?=\u0001)", RegexOptions.IgnoreCase);

    public static string Rewrite(string sql)
    {
        var literals = new List<string>();
        string s = Literal.Replace(sql, m => { literals.Add(m.Value); return "\u0001" + (literals.Count - 1) + "\u0002"; });
        s = NoLock.Replace(s, "");
        s = Unicode.Replace(s, "");
        s = LikeLiteral.Replace(s, m => { int i = int.Parse(m.Groups[1].Value); literals[i] = Like(literals[i]); return m.Value; });
        for (Match m; (m = Top.Match(s)).Success;)
        {
            // "select top n" → "select", and " limit n" at the end of the enclosing query
            int end = m.Index + m.Length, depth = 0;
            for (; end < s.Length; end++)
            {
                if (s[end] == '(') depth++;
                else if (s[end] == ')' && depth-- == 0) break;
                else if (s[end] == ';' && depth == 0) break;
            }
            while (end > m.Index + m.Length && char.IsWhiteSpace(s[end - 1])) end--;
            s = s.Substring(0, m.Index) + "select" + s.Substring(m.Index + m.Length, end - m.Index - m.Length)
                + " limit " + m.Groups[1].Value + s.Substring(end);
        }
        return Regex.Replace(s, "\u0001(\\d+)\u0002", m => literals[int.Parse(m.Groups[1].Value)]);
    }

    /// <summary>A T-SQL LIKE pattern as MariaDB's, whose LIKE escapes with a backslash: a backslash is
    /// escaped, and a one-character bracket class becomes its character, escaped if a wildcard.</summary>
    public static string Like(string pattern) => Regex.Replace(pattern, @"\[([^\]])\]|\\",
        m => m.Value == "\\" ? @"\\" : ("%_\\".Contains(m.Groups[1].Value) ? "\\" : "") + m.Groups[1].Value);

    /// <summary>A value read from MariaDB as the .NET type of the caller's parameter.</summary>
    public static object ChangeType(object v, Type t)
    {
        if (v == null || v is DBNull) return DBNull.Value;
        if (t == typeof(Guid)) return v is Guid ? v : Guid.Parse(Convert.ToString(v));
        if (t == typeof(string) && v is byte[] b) return Encoding.UTF8.GetString(b);
        if (t == typeof(byte[])) return v is byte[] ? v : Encoding.UTF8.GetBytes(Convert.ToString(v));
        return Convert.ChangeType(v is byte[] raw ? Encoding.UTF8.GetString(raw) : v, t, System.Globalization.CultureInfo.InvariantCulture);
    }
}
