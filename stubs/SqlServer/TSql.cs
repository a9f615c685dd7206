// SQL Server stand-in, part 1 of 2: runs the T-SQL batches the site sends on one SQLite file per database.
// Statements are split, control flow (if/else, begin/end, declare/set/select @var) is run
// here, and each statement is translated to SQLite; every result comes from the data.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Stubs.SqlServer;

public enum T { Word, Name, Str, Num, Var, Op }

public sealed class Tok
{
    public T Kind;
    public string Text;
    public string L => Text.ToLowerInvariant();
    public bool Is(string s) => (Kind == T.Word || Kind == T.Op) && string.Equals(Text, s, StringComparison.OrdinalIgnoreCase);
    public override string ToString() => Kind switch
    {
        T.Str => "'" + Engine.NormalizeDate(Text).Replace("'", "''") + "'",
        T.Name => "\"" + Text.Replace("\"", "\"\"") + "\"",
        T.Var => Text.ToLowerInvariant(),
        _ => Text,
    };
}

/// <summary>A column of a result: type i (int), f (float), d (datetime) or s (nvarchar); Size in chars, 0 = max.</summary>
public sealed class Column
{
    public string Name;
    public char Type;
    public int Size = 4000;
    public bool Long;
}

/// <summary>What one statement gave: a result set, or a row count for a command (Cmd C3 insert, C4 delete, C5 update).</summary>
public sealed class Outcome
{
    public List<Column> Columns;
    public List<object[]> Rows;
    public long Count = -1;
    public ushort Cmd = 0xC1;
}

public sealed class SqlError(string message, int number = 50000) : Exception(message)
{
    public int Number = number;
}

abstract class Node { }
sealed class Stmt : Node { public List<Tok> T; }
sealed class IfNode : Node { public List<Tok> Cond; public Node Then, Else; }
sealed class BlockNode : Node { public List<Node> Body; }

public sealed class Engine : IDisposable
{
    public readonly SqliteConnection Db;
    public readonly string Database;
    public string BulkTable;
    Dictionary<string, object> vars;
    List<Outcome> output;
    bool fmtOnly;

    public Engine(string dataDir, string database)
    {
        Database = string.IsNullOrEmpty(database) ? "master" : database;
        Directory.CreateDirectory(dataDir);
        Db = new SqliteConnection("Data Source=" + Path.Combine(dataDir, Database + ".db"));
        Db.Open();
        Exec("PRAGMA journal_mode=WAL; PRAGMA busy_timeout=20000;");
    }

    public void Dispose() => Db.Dispose();

    public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
    static readonly Regex DateLike = new(@"^(\d{4}[-/]\d{1,2}[-/]\d{1,2}|\d{1,2}/\d{1,2}/\d{4})([ T]\d{1,2}:\d{2}(:\d{2}(\.\d+)?)?( ?[AP]M)?)?$", RegexOptions.IgnoreCase);

    /// <summary>Date strings become the one sortable form datetime columns hold, as SQL Server converts them.</summary>
    public static string NormalizeDate(string s) =>
        DateLike.IsMatch(s) && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d.ToString(DateFormat) : s;

    public static object Value(object v) => v switch
    {
        null or DBNull => DBNull.Value,
        DateTime d => d.ToString(DateFormat),
        string s => NormalizeDate(s),
        float f => (double)f,
        int or short or byte => Convert.ToInt64(v),
        _ => v,
    };

    void Exec(string sql)
    {
        using var cmd = Db.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }

    /// <summary>Runs one batch with the given parameters (names with @); one outcome per statement.</summary>
    public List<Outcome> Run(string batch, Dictionary<string, object> parameters = null)
    {
        vars = new();
        foreach (var p in parameters ?? new()) vars[p.Key.ToLowerInvariant()] = Value(p.Value);
        output = new();
        var p2 = new Parser(Lex(batch));
        foreach (var n in p2.Block(false)) Run(n);
        return output;
    }

    void Run(Node n)
    {
        switch (n)
        {
            case BlockNode b: foreach (var x in b.Body) Run(x); break;
            case IfNode f:
                if (Convert.ToInt64(Scalar("CASE WHEN " + Translate(f.Cond) + " THEN 1 ELSE 0 END")) == 1) Run(f.Then);
                else if (f.Else != null) Run(f.Else);
                break;
            case Stmt s: Statement(s.T); break;
        }
    }

    object Scalar(string expr)
    {
        var o = Query("SELECT " + expr);
        return o.Rows.Count > 0 ? o.Rows[0][0] : DBNull.Value;
    }

    static int Split(List<Tok> t, int from, string sep)
    {
        int depth = 0;
        for (int i = from; i < t.Count; i++)
        {
            if (depth == 0 && t[i].Is(sep)) return i;
            if (t[i].Is("(")) depth++;
            else if (t[i].Is(")")) depth--;
        }
        return t.Count;
    }

    void Statement(List<Tok> t)
    {
        string first = t[0].L;
        switch (first)
        {
            case "declare":
                for (int i = 1; i < t.Count;)
                {
                    string name = t[i].L;
                    int end = Split(t, i, ","), eq = Split(t[..end], i, "=");
                    // The declared type is skipped: the variable holds whatever the initializer
                    // yields, or null, while SQL Server converts the value to the declared type.
                    vars[name] = eq < end ? Scalar(Translate(t[(eq + 1)..end])) : DBNull.Value;
                    i = end + 1;
                }
                return;
            case "set":
                // Only variable assignment and fmtonly are acted on; other options such as nocount
                // are ignored here, while SQL Server applies them.
                if (t.Count > 2 && t[1].Kind == T.Var && t[2].Is("=")) vars[t[1].L] = Scalar(Translate(t[3..]));
                else if (t.Count > 2 && t[1].Is("fmtonly")) fmtOnly = t[2].Is("on");
                return;
            // use does nothing here: the engine stays on the database it was opened for, while SQL
            // Server switches to the named database.
            case "use": return;
            case "backup":
                var disk = t.First(x => x.Kind == T.Str).Text;
                // Backup writes a SQLite copy of the database to the first quoted string through
                // VACUUM INTO, not a SQL Server backup file, and the statement's other options are
                // ignored.
                Exec("VACUUM INTO '" + disk.Replace("'", "''") + "'");
                return;
            case "truncate":
                string table = t[^1].Text;
                Query("DELETE FROM \"" + table + "\"");
                Query("DELETE FROM sqlite_sequence WHERE name='" + table.Replace("'", "''") + "' COLLATE NOCASE");
                output.Add(new Outcome { Count = 0, Cmd = 0xC4 });
                return;
            case "exec": case "execute":
                // Only sp_tablecollations_100 is answered; every other procedure fails with error
                // 2812, even procedures that SQL Server provides.
                if (t.Any(x => x.L.EndsWith("sp_tablecollations_100"))) { Collations(t[^1].Text); return; }
                throw new SqlError("Could not find stored procedure.", 2812);
            case "insert" when t.Count > 1 && t[1].Is("bulk"):
                // insert bulk only remembers the table and reports 0 rows; the rows come later
                // through Bulk, and any column list or options in the statement are ignored,
                // unlike SQL Server.
                BulkTable = t[2].Text;
                output.Add(new Outcome { Count = 0, Cmd = 0xC3 });
                return;
            case "select" when SelectAssigns(t, out var names, out var rest):
                var r = Query(Translate(rest));
                foreach (var row in r.Rows)
                    for (int i = 0; i < names.Count; i++) vars[names[i]] = row[i];
                return;
        }
        var o = Query(Translate(t));
        o.Cmd = first switch { "insert" => 0xC3, "update" => 0xC5, "delete" => 0xC4, "select" => 0xC1, _ => 0 };
        if (o.Columns != null || o.Cmd != 0) output.Add(o);
    }

    /// <summary>select @a=x, @b=y from ...: the select without the assignments, and the variables in order.</summary>
    static bool SelectAssigns(List<Tok> t, out List<string> names, out List<Tok> rest)
    {
        names = new();
        rest = new();
        int depth = 0;
        bool listStart = true, inList = true;
        for (int i = 0; i < t.Count; i++)
        {
            var k = t[i];
            if (k.Is("(")) depth++;
            if (k.Is(")")) depth--;
            if (depth == 0 && k.Is("from")) inList = false;
            if (inList && depth == 0 && listStart && i > 0 && k.Kind == T.Var && i + 1 < t.Count && t[i + 1].Is("="))
            {
                names.Add(k.L);
                i++;
                listStart = false;
                continue;
            }
            listStart = depth == 0 && (k.Is(",") || k.Is("select"));
            rest.Add(k);
        }
        return names.Count > 0;
    }

    void Collations(string target)
    {
        string table = Regex.Match(target, @"\[((?:[^\]]|\]\])*)\]$").Groups[1].Value.Replace("]]", "]");
        var o = new Outcome { Rows = new(), Columns = new() { new() { Name = "colid", Type = 'i' }, new() { Name = "name", Type = 's' }, new() { Name = "tds_collation_100", Type = 's' }, new() { Name = "collation_name", Type = 's' } } };
        int n = 0;
        // Text columns always get a fixed SQL_Latin1_General_CP1_CI_AS and tds_collation_100 is
        // always null, while SQL Server reports each column's own collation and its TDS form.
        foreach (var c in TableColumns(table))
            o.Rows.Add([(long)++n, c.Name, DBNull.Value, c.Type == 's' ? "SQL_Latin1_General_CP1_CI_AS" : DBNull.Value]);
        output.Add(o);
    }

    public List<Column> TableColumns(string table)
    {
        var cols = new List<Column>();
        using var cmd = Db.CreateCommand();
        cmd.CommandText = "SELECT name, type FROM pragma_table_info(@t)";
        cmd.Parameters.AddWithValue("@t", table);
        using var r = cmd.ExecuteReader();
        while (r.Read()) cols.Add(new Column { Name = r.GetString(0), Type = TypeOf(r.GetString(1)) });
        return cols;
    }

    static char TypeOf(string decl)
    {
        decl = (decl ?? "").ToLowerInvariant();
        if (decl.Contains("date") || decl.Contains("time")) return 'd';
        if (decl.Contains("int") || decl.Contains("bit")) return 'i';
        if (decl.Contains("real") || decl.Contains("floa") || decl.Contains("doub") || decl.Contains("dec") || decl.Contains("num") || decl.Contains("money")) return 'f';
        return 's';
    }

    /// <summary>Runs translated SQL; a result set when it has columns, else the rows changed.</summary>
    Outcome Query(string sql)
    {
        using var cmd = Db.CreateCommand();
        cmd.CommandText = sql;
        foreach (Match m in Regex.Matches(Regex.Replace(sql, "'(?:[^']|'')*'", ""), @"(?<![@\w])@[\w$#]+"))
        {
            if (cmd.Parameters.Contains(m.Value)) continue;
            if (!vars.TryGetValue(m.Value, out var v)) throw new SqlError("Must declare the scalar variable \"" + m.Value + "\".", 137);
            cmd.Parameters.AddWithValue(m.Value, v ?? DBNull.Value);
        }
        using var r = cmd.ExecuteReader();
        if (r.FieldCount == 0) return new Outcome { Count = r.RecordsAffected };
        var o = new Outcome { Columns = new(), Rows = new() };
        var decl = new string[r.FieldCount];
        for (int i = 0; i < r.FieldCount; i++)
        {
            o.Columns.Add(new Column { Name = r.GetName(i) });
            try { decl[i] = r.GetDataTypeName(i); } catch { decl[i] = ""; }
        }
        while (!fmtOnly && r.Read())
        {
            var row = new object[r.FieldCount];
            r.GetValues(row);
            o.Rows.Add(row);
        }
        for (int i = 0; i < o.Columns.Count; i++) Type(o, i, decl[i]);
        return o;
    }

    /// <summary>Settles a column's type from its declared type and its values, and converts the values to it.</summary>
    static void Type(Outcome o, int i, string decl)
    {
        var c = o.Columns[i];
        var values = o.Rows.Select(r => r[i]).Where(v => v is not DBNull).ToList();
        char t = TypeOf(decl);
        if (t == 'd' && !values.All(v => v is string s && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out _))) t = 's';
        if (t == 'i' && !values.All(v => v is long)) t = 's';
        if (t == 'f' && !values.All(v => v is long or double)) t = 's';
        if (t == 's' && decl is "" or "INTEGER" or "REAL" or "BLOB" && values.Count > 0)
            t = values.All(v => v is long) ? 'i' : values.All(v => v is long or double) ? 'f' : 's';
        c.Type = t;
        c.Long = t == 'i' && values.Any(v => (long)v > int.MaxValue || (long)v < int.MinValue);
        foreach (var row in o.Rows)
        {
            var v = row[i];
            if (v is DBNull) continue;
            row[i] = t switch
            {
                'd' => DateTime.Parse((string)v, CultureInfo.InvariantCulture),
                'f' => Convert.ToDouble(v),
                's' => v is byte[] b ? Encoding.UTF8.GetString(b) : Convert.ToString(v, CultureInfo.InvariantCulture),
                _ => v,
            };
            if (t == 's' && ((string)row[i]).Length > 4000) c.Size = 0;
        }
    }

    /// <summary>T-SQL tokens to SQLite text: top N → limit N, no nolock hints, N'' and [] quoting, '..' + x → ||, sysobjects,
    /// create table types (identity → autoincrement, text columns without case).</summary>
    static string Translate(List<Tok> src)
    {
        var t = new List<Tok>(src);
        for (int i = t.Count - 1; i >= 0; i--)
        {
            if (!t[i].Is("select")) continue;
            int j = i + 1;
            if (j < t.Count && (t[j].Is("distinct") || t[j].Is("all"))) j++;
            if (j >= t.Count || !t[j].Is("top")) continue;
            string n = t[j + 1].Text;
            t.RemoveRange(j, 2);
            int depth = 0, k = i + 1;
            for (; k < t.Count; k++)
            {
                if (t[k].Is("(")) depth++;
                else if (t[k].Is(")") && --depth < 0) break;
            }
            t.InsertRange(k, [new Tok { Kind = T.Word, Text = "LIMIT" }, new Tok { Kind = T.Num, Text = n }]);
        }
        bool create = t.Count > 1 && t[0].Is("create") && t[1].Is("table");
        var sb = new StringBuilder();
        for (int i = 0; i < t.Count; i++)
        {
            var k = t[i];
            if (k.Is("with") && i + 2 < t.Count && t[i + 1].Is("(") && t[i + 2].Is("nolock"))
            {
                while (!t[i].Is(")")) i++;
                continue;
            }
            string text = k.ToString();
            if (k.Kind == T.Word)
            {
                // sysobjects here has only name, type and xtype, with type 'U' for every SQLite
                // table; columns SQL Server has, such as id, are missing.
                if (k.L == "sysobjects") text = "(SELECT name, 'U' AS type, 'U' AS xtype FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite%')";
                else if (create && k.L is "int" or "bigint" && i + 1 < t.Count && t[i + 1].Is("identity")) text = "INTEGER";
                else if (create && k.L == "identity")
                {
                    text = "PRIMARY KEY AUTOINCREMENT";
                    if (i + 1 < t.Count && t[i + 1].Is("(")) i = Split(t, i + 2, ")");
                    while (i + 1 < t.Count && (t[i + 1].Is("primary") || t[i + 1].Is("key") || t[i + 1].Is("not") || t[i + 1].Is("null"))) i++;
                }
                else if (create && k.L is "nvarchar" or "varchar" or "nchar" or "char" or "ntext" or "text")
                {
                    if (i + 1 < t.Count && t[i + 1].Is("(")) { text += "(" + t[i + 2].Text + ")"; i += 3; }
                    text += " COLLATE NOCASE";
                }
            }
            else if (k.Is("+") && (t[i - 1].Kind == T.Str || t[i + 1].Kind == T.Str)) text = "||";
            else if (k.Kind == T.Var && k.L == "@@trancount") text = "0";
            sb.Append(text).Append(' ');
        }
        return sb.ToString();
    }

    /// <summary>Adds the rows of a bulk load to the table of the last insert bulk.</summary>
    public long Bulk(List<string> names, List<object[]> rows)
    {
        using var tx = Db.BeginTransaction();
        using var cmd = Db.CreateCommand();
        cmd.CommandText = "INSERT INTO \"" + BulkTable + "\" (" + string.Join(",", names.Select(n => "\"" + n + "\"")) + ") VALUES (" + string.Join(",", names.Select((_, i) => "@p" + i)) + ")";
        foreach (var row in rows)
        {
            cmd.Parameters.Clear();
            for (int i = 0; i < names.Count; i++) cmd.Parameters.AddWithValue("@p" + i, Value(row[i]));
            cmd.ExecuteNonQuery();
        }
        tx.Commit();
        return rows.Count;
    }

    public static List<Tok> Lex(string s)
    {
        var r = new List<Tok>();
        int i = 0;
        static bool IdStart(char c) => char.IsLetter(c) || c == '_' || c == '#' || c > 127;
        static bool IdPart(char c) => IdStart(c) || char.IsDigit(c) || c == '$';
        while (i < s.Length)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < s.Length && s[i + 1] == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < s.Length && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? s.Length : e + 2; continue; }
            int st = i;
            if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\''))
            {
                bool n = c != '\'';
                i += n ? 2 : 1;
                var sb = new StringBuilder();
                while (i < s.Length)
                {
                    if (s[i] == '\'') { if (i + 1 < s.Length && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                r.Add(new Tok { Kind = T.Str, Text = sb.ToString() });
            }
            else if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"';
                var sb = new StringBuilder();
                i++;
                while (i < s.Length)
                {
                    if (s[i] == close) { if (i + 1 < s.Length && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                r.Add(new Tok { Kind = T.Name, Text = sb.ToString() });
            }
            else if (c == '@')
            {
                i++;
                while (i < s.Length && (IdPart(s[i]) || s[i] == '@')) i++;
                r.Add(new Tok { Kind = T.Var, Text = s[st..i] });
            }
            else if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
            {
                while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < s.Length && (s[i] == 'e' || s[i] == 'E')) { i++; if (s[i] == '-' || s[i] == '+') i++; while (i < s.Length && char.IsDigit(s[i])) i++; }
                r.Add(new Tok { Kind = T.Num, Text = s[st..i] });
            }
            else if (IdStart(c))
            {
                while (i < s.Length && IdPart(s[i])) i++;
                r.Add(new Tok { Kind = T.Word, Text = s[st..i] });
            }
            else
            {
                string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
                int len = two is "<=" or ">=" or "<>" or "!=" or "!<" or "!>" or "||" ? 2 : 1;
                r.Add(new Tok { Kind = T.Op, Text = s.Substring(i, len) });
                i += len;
            }
        }
        return r;
    }
}

/// <summary>Splits a batch into statements and blocks: a statement ends at ';' or where the next one begins.</summary>
sealed class Parser(List<Tok> t)
{
    static readonly HashSet<string> Starters = ["select", "insert", "update", "delete", "truncate", "declare", "set", "if", "else", "begin", "end", "use", "backup", "create", "exec", "execute"];
    int i;

    bool At(string w) => i < t.Count && t[i].Kind == T.Word && t[i].Is(w);

    public List<Node> Block(bool inner)
    {
        var list = new List<Node>();
        while (i < t.Count)
        {
            if (t[i].Is(";")) { i++; continue; }
            if (At("end")) { if (inner) return list; throw new SqlError("Incorrect syntax near the keyword 'end'.", 156); }
            list.Add(One());
        }
        if (inner) throw new SqlError("Incorrect syntax: 'end' expected.", 102);
        return list;
    }

    Node One()
    {
        while (i < t.Count && t[i].Is(";")) i++;
        if (i >= t.Count) throw new SqlError("Incorrect syntax near the end of the batch.", 102);
        if (At("if"))
        {
            i++;
            var n = new IfNode { Cond = Until("if") };
            n.Then = One();
            if (At("else")) { i++; n.Else = One(); }
            return n;
        }
        if (At("begin"))
        {
            i++;
            var b = new BlockNode { Body = Block(true) };
            i++;
            return b;
        }
        if (At("else")) throw new SqlError("Incorrect syntax near the keyword 'else'.", 156);
        return new Stmt { T = Until(null) };
    }

    List<Tok> Until(string head)
    {
        var r = new List<Tok>();
        string first = head ?? t[i].L;
        if (head == null) r.Add(t[i++]);
        int depth = 0, cases = 0;
        bool values = false, set = false;
        for (; i < t.Count; i++)
        {
            var k = t[i];
            if (k.Is("(")) depth++;
            else if (k.Is(")")) depth--;
            else if (depth == 0 && k.Is(";")) break;
            else if (k.Kind == T.Word)
            {
                string w = k.L;
                if (w == "case") cases++;
                else if (w == "end" && cases > 0) cases--;
                else if (depth == 0 && cases == 0)
                {
                    if (w == "values") values = true;
                    if (Starters.Contains(w))
                    {
                        bool go = (w == "select" && first == "insert" && !values) || (w == "set" && first == "update" && !set);
                        if (w == "set") set = true;
                        if (!go) break;
                    }
                }
            }
            r.Add(k);
        }
        return r;
    }
}
