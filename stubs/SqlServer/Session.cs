// Stand-in for Microsoft SQL Server for this project (not SQL Server code): written from the public TDS
// description and from the project's own callers. This file: one session per TDS connection, with its own
// SQLite connection (so #temp tables and table variables, kept as SQLite TEMP tables, belong to it). It runs
// the statement tree: variables, DECLARE/SET/SELECT @v =, IF/WHILE, EXEC of stored procedures (kept in the
// database as T-SQL text), DDL, transactions, and queries whose result columns carry SQL Server types.
using System.Globalization;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStub;

public sealed class Column { public string Name; public SqlType Type; }

public interface IResultSink
{
    void Result(List<Column> columns, List<object[]> rows);
    void Done(long count, ushort curCmd, bool hasCount);
    void TranBegin(long id);
    void TranEnd(long id, bool commit);
}

/// <summary>What is shared by all sessions on one database file.</summary>
public sealed class Database
{
    public string Name, Path;
    public int Version;                                       // bumped by DDL, invalidates catalog caches
    public readonly object Sync = new();
    public Dictionary<string, SqlType> ColumnTypes; public int ColumnTypesVersion = -1;
    public HashSet<string> Schemas = new(StringComparer.OrdinalIgnoreCase) { "dbo", "partners", "priraria" };
}

public sealed partial class Session : ITranslationContext, IDisposable
{
    sealed class Var { public SqlType Type; public object Value; }
    sealed class Scope
    {
        public Dictionary<string, Var> Vars = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> TableVars = new(StringComparer.OrdinalIgnoreCase);
        public List<string> Temps = new();
        public bool IsProc;
    }
    sealed class ReturnSignal : Exception { public object Value; }
    sealed class LoopSignal : Exception { public bool Break; }

    static long tranCounter, tableVarCounter;
    public static bool Log;

    readonly SqliteConnection conn;
    readonly sqlite3 db;
    public readonly Database Db;
    readonly Stack<Scope> scopes = new();
    IResultSink sink;
    object scopeIdentity; long rowCount;
    bool tranPending, tranActive; long tranId;
    bool noCount;
    DateTime stmtStart;

    public Session(Database database)
    {
        Db = database;
        conn = new SqliteConnection($"Data Source={database.Path};Pooling=False");
        conn.Open();
        db = conn.Handle;
        raw.sqlite3_busy_timeout(db, 10000);
        Exec("PRAGMA journal_mode=WAL");
        Exec("PRAGMA foreign_keys=ON");
        Exec("CREATE TABLE IF NOT EXISTS __sqlstub_procs (name TEXT PRIMARY KEY COLLATE NOCASE, params TEXT, body TEXT)");
        Exec("CREATE TABLE IF NOT EXISTS __sqlstub_schemas (name TEXT PRIMARY KEY COLLATE NOCASE)");
        foreach (var r in Query("SELECT name FROM __sqlstub_schemas")) lock (Db.Sync) Db.Schemas.Add((string)r[0]);
        // stop statements that run away (e.g. a recursive CTE over cyclic data) instead of hanging the client
        raw.sqlite3_progress_handler(db, 20000, _ => (DateTime.UtcNow - stmtStart).TotalSeconds > 25 ? 1 : 0, null);
        Functions.Register(conn, this);
        // These views hold far less than SQL Server's own. Here sys.types and sys.assemblies are
        // always empty, where SQL Server's sys.types lists the system types. Here
        // information_schema.tables gives a NULL catalog and 'dbo' as the schema of every table.
        foreach (var v in CatalogViews) Exec(v);
    }

    /// <summary>The few catalog views callers read: SqlClient's GetSchema("DataTypes") (NHibernate reads it when
    /// building a session factory) and existence checks in scripts.</summary>
    static readonly string[] CatalogViews =
    {
        "CREATE TEMP VIEW \"sys.assemblies\" AS SELECT NULL AS name, NULL AS assembly_id WHERE 0",
        "CREATE TEMP VIEW \"sys.assembly_types\" AS SELECT NULL AS assembly_id, NULL AS assembly_class, NULL AS is_nullable, NULL AS is_fixed_length, NULL AS max_length WHERE 0",
        "CREATE TEMP VIEW \"sys.types\" AS SELECT NULL AS name, NULL AS is_nullable, NULL AS max_length, NULL AS is_table_type WHERE 0",
        "CREATE TEMP VIEW \"sys.objects\" AS SELECT name, rowid AS object_id, CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' ELSE 'X' END AS type FROM main.sqlite_master WHERE type IN ('table','view') AND name NOT LIKE 'sqlite_%' AND name NOT LIKE '__sqlstub_%' UNION ALL SELECT name, 1000000 + rowid, 'P' FROM main.__sqlstub_procs",
        "CREATE TEMP VIEW \"sys.tables\" AS SELECT name, object_id FROM \"sys.objects\" WHERE type = 'U'",
        "CREATE TEMP VIEW \"sys.procedures\" AS SELECT name, object_id FROM \"sys.objects\" WHERE type = 'P'",
        "CREATE TEMP VIEW \"information_schema.tables\" AS SELECT NULL AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, CASE type WHEN 'U' THEN 'BASE TABLE' ELSE 'VIEW' END AS TABLE_TYPE FROM \"sys.objects\" WHERE type IN ('U','V')",
    };

    public void Dispose() { try { if (tranActive) Exec("ROLLBACK"); } catch { } conn.Dispose(); }

    // ================================================================ entry points

    public void ExecuteBatch(string sql, Dictionary<string, (SqlType type, object value)> parameters, IResultSink resultSink)
    {
        sink = resultSink;
        var stmts = new Parser(sql).ParseAll();
        var scope = new Scope();
        if (parameters != null)
            foreach (var kv in parameters) scope.Vars[kv.Key] = new Var { Type = kv.Value.type, Value = kv.Value.value };
        scopes.Push(scope);
        try { RunList(stmts); }
        catch (ReturnSignal) { }
        finally { PopScope(); }
    }

    public void ExecuteProcedure(string name, Dictionary<string, (SqlType type, object value)> args, IResultSink resultSink)
    {
        sink = resultSink;
        scopes.Push(new Scope());
        try { CallProcedure(name, args.Select(a => (a.Key, a.Value.type, a.Value.value, (string)null)).ToList()); }
        finally { PopScope(); }
    }

    public void BeginTransaction(IResultSink s)
    {
        // A nested BEGIN TRANSACTION is ignored here, so @@TRANCOUNT never exceeds 1 and the first
        // COMMIT ends everything, whereas SQL Server counts the nesting and commits only when the
        // count falls to zero.
        if (tranPending) return;
        tranPending = true; tranActive = false; tranId = Interlocked.Increment(ref tranCounter);
        s.TranBegin(tranId);
    }

    public void EndTransaction(bool commit, IResultSink s)
    {
        // SQL Server reports an unmatched ROLLBACK as error 3903, but here both cases carry 3902.
        if (!tranPending) throw new SqlError(3902, commit ? "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION." : "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        long id = tranId;
        tranPending = false;
        if (tranActive)
        {
            tranActive = false;
            try { Exec(commit ? "COMMIT" : "ROLLBACK"); }
            catch { try { Exec("ROLLBACK"); } catch { } s.TranEnd(id, false); throw; }
        }
        s.TranEnd(id, commit);
    }

    /// <summary>sp_reset_connection: what a pooled connection gets before its next use.</summary>
    public void Reset()
    {
        if (tranActive) { try { Exec("ROLLBACK"); } catch { } }
        tranPending = tranActive = false;
        foreach (var r in Query("SELECT name FROM sqlite_temp_master WHERE type='table' AND name NOT LIKE 'sqlite_%'"))
            Exec("DROP TABLE IF EXISTS temp." + Translator.Quote((string)r[0]));
        scopes.Clear(); noCount = false; scopeIdentity = null; rowCount = 0;
    }

    // ================================================================ ITranslationContext

    Scope Top => scopes.Peek();
    public string TableVariable(string name) => Top.TableVars.TryGetValue(name, out var n) ? n : null;
    public SqlType VariableType(string name) => Top.Vars.TryGetValue(name, out var v) ? v.Type : null;
    public bool IsSchema(string name) { lock (Db.Sync) return Db.Schemas.Contains(name); }
    public SqlType ColumnType(string column)
    {
        lock (Db.Sync)
        {
            if (Db.ColumnTypesVersion != Db.Version || Db.ColumnTypes == null)
            {
                var map = new Dictionary<string, SqlType>(StringComparer.OrdinalIgnoreCase);
                var conflict = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var tr in Query("SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%' AND name NOT LIKE '__sqlstub_%'"))
                    foreach (var c in Query($"PRAGMA table_info({Translator.Quote((string)tr[0])})"))
                    {
                        var ty = SqlType.FromDecl(c[2] as string); string cn = (string)c[1];
                        if (ty == null) continue;
                        if (map.TryGetValue(cn, out var old) && old.Decl() != ty.Decl()) conflict.Add(cn); else map[cn] = ty;
                    }
                foreach (var c in conflict) map.Remove(c);
                Db.ColumnTypes = map; Db.ColumnTypesVersion = Db.Version;
            }
            return Db.ColumnTypes.TryGetValue(column, out var t) ? t : null;
        }
    }

    // values the runtime functions read
    public object ScopeIdentity => scopeIdentity;
    public long RowCount => rowCount;
    public int TranCount => tranPending ? 1 : 0;
    public bool ObjectExists(string name)
    {
        name = name.Trim().Trim('[', ']');
        if (name.Contains('.')) name = name.Substring(name.LastIndexOf('.') + 1).Trim('[', ']');
        return Query("SELECT 1 FROM sqlite_master WHERE name = @n COLLATE NOCASE UNION ALL SELECT 1 FROM sqlite_temp_master WHERE name = @n COLLATE NOCASE UNION ALL SELECT 1 FROM __sqlstub_procs WHERE name = @n", ("@n", name)).Count > 0;
    }

    // ================================================================ statements

    void RunList(List<Stmt> list) { foreach (var s in list) Run(s); }

    void Run(Stmt s)
    {
        switch (s)
        {
            case BlockStmt b: RunList(b.Body); break;
            case IfStmt i:
                if (Condition(i.Cond)) Run(i.Then); else if (i.Else != null) Run(i.Else);
                break;
            case WhileStmt w:
                for (int guard = 0; Condition(w.Cond); guard++)
                {
                    // SQL Server puts no cap on WHILE iterations, whereas this stub fails the loop
                    // with error 50000 after a million passes.
                    if (guard > 1_000_000) throw new SqlError(50000, "WHILE loop ran too long.");
                    try { Run(w.Body); } catch (LoopSignal l) { if (l.Break) break; }
                }
                break;
            case SimpleStmt st:
                if (Log) Program.Log("  stmt: " + (st.Source.Length > 300 ? st.Source.Substring(0, 300) + "..." : st.Source));
                RunSimple(st);
                break;
        }
    }

    void RunSimple(SimpleStmt st)
    {
        var t = st.Toks;
        switch (st.Kind)
        {
            case "SELECT":
                if (IsAssignment(t)) AssignSelect(t); else Select(t);
                break;
            case "WITH":
                {
                    string main = MainKeyword(t);
                    if (main == "SELECT") Select(t); else Dml(t, main);
                    break;
                }
            case "INSERT": case "UPDATE": case "DELETE": Dml(t, st.Kind); break;
            case "DECLARE": Declare(t); break;
            case "SET": Set(t); break;
            case "EXEC": case "EXECUTE": Exec(t); break;
            case "CREATE": case "ALTER": Create(st); break;
            case "DROP": Drop(t); break;
            case "TRUNCATE":
                {
                    var n = new Translator(this).Normalize(t);
                    string name = n[^1].T;
                    EnsureWrite(name);
                    Exec("DELETE FROM " + Translator.Quote(name));
                    if (Query("SELECT 1 FROM sqlite_master WHERE name='sqlite_sequence'").Count > 0) Exec("DELETE FROM sqlite_sequence WHERE name = @n", ("@n", name));
                    break;
                }
            case "BEGIN TRAN": BeginTransaction(sink); break;
            case "COMMIT": EndTransaction(true, sink); break;
            case "ROLLBACK": EndTransaction(false, sink); break;
            case "RETURN":
                throw new ReturnSignal { Value = t.Count > 1 ? Eval(t.GetRange(1, t.Count - 1)) : null };
            case "BREAK": throw new LoopSignal { Break = true };
            case "CONTINUE": throw new LoopSignal { Break = false };
            // Here PRINT sends nothing to the client, unlike SQL Server, which returns the text as
            // an informational message, and USE does not switch the database.
            case "PRINT": case "USE": break;
            case "RAISERROR":
            case "THROW":
                {
                    // RAISERROR (msg, severity, state)  |  THROW number, msg, state
                    var args = t.Count > 1 && t[1].K == TK.LP ? t.GetRange(2, Translator.Match(t, 1) - 2) : t.GetRange(1, t.Count - 1);
                    var parts = new List<List<Token>> { new() }; int d = 0;
                    foreach (var x in args) { if (x.K == TK.LP) d++; else if (x.K == TK.RP) d--; if (d == 0 && x.K == TK.Comma) parts.Add(new()); else parts[^1].Add(x); }
                    if (st.Kind == "THROW")
                        throw new SqlError(Convert.ToInt32(Eval(parts[0])), Convert.ToString(Eval(parts.ElementAtOrDefault(1) ?? new())), 16);
                    // A severity of 10 or less sends no message here, where SQL Server returns an
                    // informational one. A higher severity is reported with class at most 16 and
                    // number 50000, even when the first argument is a message number that SQL
                    // Server would look up in sys.messages.
                    int severity = parts.Count > 1 ? Convert.ToInt32(Eval(parts[1])) : 16;
                    if (severity > 10) throw new SqlError(50000, Convert.ToString(Eval(parts[0]), CultureInfo.InvariantCulture), (byte)Math.Min(severity, 16));
                    break;
                }
            default: throw new SqlError(156, $"Incorrect syntax near the keyword '{t[0].T}'.");
        }
    }

    static string MainKeyword(List<Token> t)
    {
        int d = 0;
        for (int i = 1; i < t.Count; i++)
        {
            if (t[i].K == TK.LP) d++; else if (t[i].K == TK.RP) d--;
            else if (d == 0 && (t[i].Is("SELECT") || t[i].Is("INSERT") || t[i].Is("UPDATE") || t[i].Is("DELETE"))) return t[i].U;
        }
        throw new SqlError(102, "Incorrect syntax near ')'.");
    }

    // ---------------------------------------------------------------- SELECT

    void Select(List<Token> t)
    {
        var tr = new Translator(this);
        string sql = tr.Select(t);
        var (cols, rows) = RunSql(sql, tr);
        sink.Result(cols, rows);
        rowCount = rows.Count;
        sink.Done(rows.Count, 0xC1, !noCount);
    }

    static bool IsAssignment(List<Token> t)
    {
        int i = 1;
        if (i < t.Count && (t[i].Is("DISTINCT") || t[i].Is("ALL"))) i++;
        if (i < t.Count && t[i].Is("TOP")) i += t[i + 1].K == TK.LP ? Translator.Match(t, i + 1) - i + 1 : 2;
        return i + 1 < t.Count && t[i].K == TK.Var && !t[i].T.StartsWith("@@") && t[i + 1].IsOp("=");
    }

    void AssignSelect(List<Token> t)
    {
        // SELECT @a = x, @b = y FROM ... -> SELECT x, y FROM ...; the last row is assigned (as SQL Server does)
        var q = new List<Token>(); var vars = new List<string>();
        int i = 0, d = 0, cd = 0;
        for (; i < t.Count; i++)
        {
            var x = t[i];
            if (x.K == TK.LP) d++; else if (x.K == TK.RP) d--;
            else if (d == 0 && x.Is("CASE")) cd++;
            else if (d == 0 && x.Is("END") && cd > 0) cd--;
            if (d == 0 && cd == 0 && (x.Is("FROM") || x.Is("WHERE") || x.Is("ORDER") || x.Is("GROUP") || x.Is("UNION"))) break;
            if (x.K == TK.Var && i + 1 < t.Count && t[i + 1].IsOp("=") && (q.Count == 0 || q[^1].K == TK.Comma || q[^1].Is("SELECT") || q[^1].Is("DISTINCT") || IsTopEnd(q)))
            { vars.Add(x.T); i++; continue; }
            q.Add(x);
        }
        q.AddRange(t.GetRange(i, t.Count - i));
        var tr = new Translator(this);
        var (_, rows) = RunSql(tr.Select(q, false), tr);
        if (rows.Count > 0)
            for (int k = 0; k < vars.Count; k++) Assign(vars[k], rows[^1][k]);
        rowCount = rows.Count;
    }

    static bool IsTopEnd(List<Token> q)
    {
        int n = q.Count;
        if (n >= 2 && q[n - 2].Is("TOP")) return true;
        if (n >= 1 && q[n - 1].K == TK.RP) { int d = 0; for (int k = n - 1; k >= 0; k--) { if (q[k].K == TK.RP) d++; else if (q[k].K == TK.LP && --d == 0) return k > 0 && q[k - 1].Is("TOP"); } }
        return false;
    }

    // ---------------------------------------------------------------- INSERT / UPDATE / DELETE

    void Dml(List<Token> t, string kind)
    {
        var tr = new Translator(this);
        var n = tr.Normalize(t);
        string target = DmlTarget(n, kind);
        EnsureWrite(target);
        string sql = tr.Dml(t);
        var (_, _, changes) = RunSqlCount(sql, tr);
        if (kind == "INSERT" && changes > 0 && HasIdentity(target)) scopeIdentity = raw.sqlite3_last_insert_rowid(db);
        rowCount = changes;
        sink.Done(changes, kind switch { "INSERT" => (ushort)0xC3, "DELETE" => (ushort)0xC4, _ => (ushort)0xC5 }, !noCount);
    }

    string DmlTarget(List<Token> n, string kind)
    {
        int d = 0;
        for (int i = 0; i < n.Count; i++)
        {
            if (n[i].K == TK.LP) d++; else if (n[i].K == TK.RP) d--;
            else if (d == 0 && n[i].Is(kind))
            {
                int k = i + 1;
                if (k < n.Count && (n[k].Is("INTO") || n[k].Is("FROM"))) k++;
                if (k < n.Count && n[k].Is("TOP")) k += n[k + 1].K == TK.LP ? Translator.Match(n, k + 1) - k + 1 : 2;
                if (k < n.Count) return n[k].K == TK.Var ? (TableVariable(n[k].T) ?? n[k].T) : n[k].T;
            }
        }
        return null;
    }

    readonly Dictionary<string, bool> identityCache = new(StringComparer.OrdinalIgnoreCase); int identityCacheVersion = -1;
    bool HasIdentity(string table)
    {
        if (table == null) return false;
        if (identityCacheVersion != Db.Version) { identityCache.Clear(); identityCacheVersion = Db.Version; }
        if (identityCache.TryGetValue(table, out var b)) return b;
        var r = Query("SELECT sql FROM sqlite_temp_master WHERE name = @n COLLATE NOCASE UNION ALL SELECT sql FROM sqlite_master WHERE name = @n COLLATE NOCASE", ("@n", table));
        b = r.Count > 0 && r[0][0] is string s && s.Contains("AUTOINCREMENT", StringComparison.OrdinalIgnoreCase);
        if (!table.StartsWith("#") && !table.StartsWith("@")) identityCache[table] = b;
        return b;
    }

    /// <summary>Writes inside a client transaction take SQLite's write lock at their first write (reads before it see committed data).</summary>
    void EnsureWrite(string target)
    {
        if (!tranPending || tranActive) return;
        if (target != null && (target.StartsWith("#") || target.StartsWith("@"))) return;
        Exec("BEGIN IMMEDIATE");
        tranActive = true;
    }

    // ---------------------------------------------------------------- variables

    void Declare(List<Token> t)
    {
        int i = 1;
        while (i < t.Count)
        {
            if (t[i].K != TK.Var) throw new SqlError(102, $"Incorrect syntax near '{t[i].T}'.");
            string name = t[i].T; i++;
            if (i < t.Count && t[i].Is("AS")) i++;
            if (i < t.Count && t[i].Is("TABLE"))
            {
                string tname = name + "#" + Interlocked.Increment(ref tableVarCounter);
                var tr = new Translator(this);
                foreach (var sql in tr.CreateTable(tname, true, t, i + 1, null)) Exec(sql);
                Top.TableVars[name] = tname; Top.Temps.Add(tname);
                i = Translator.Match(t, i + 1) + 1;
            }
            else
            {
                int e = i + 1;
                if (e < t.Count && t[e].K == TK.LP) e = Translator.Match(t, e) + 1;
                var type = Translator.ParseTypeTokens(t, i, e) ?? throw new SqlError(2715, $"Cannot find data type {t[i].T}.");
                i = e;
                object value = null;
                if (i < t.Count && t[i].IsOp("="))
                {
                    int a = ++i, d = 0;
                    for (; i < t.Count; i++) { if (t[i].K == TK.LP) d++; else if (t[i].K == TK.RP) d--; else if (d == 0 && t[i].K == TK.Comma) break; }
                    value = type.Coerce(Eval(t.GetRange(a, i - a)));
                }
                // Declaring the same name twice overwrites the variable here, whereas SQL Server
                // rejects the second declaration with error 134.
                Top.Vars[name] = new Var { Type = type, Value = value };
            }
            if (i < t.Count && t[i].K == TK.Comma) i++;
        }
    }

    void Set(List<Token> t)
    {
        if (t.Count >= 3 && t[1].K == TK.Var && t[2].K == TK.Op)
        {
            var expr = t.GetRange(3, t.Count - 3);
            // Only +=, -=, *= and /= are accepted here, so the other T-SQL compound operators (%=,
            // &=, |=, ^=) fail with error 102 instead of running.
            if (t[2].T is "+=" or "-=" or "*=" or "/=")
            {
                expr.Insert(0, new Token(TK.Op, t[2].T.Substring(0, 1), 0, 0));
                expr.Insert(0, t[1]);
            }
            else if (t[2].T != "=") throw new SqlError(102, $"Incorrect syntax near '{t[2].T}'.");
            Assign(t[1].T, Eval(expr));
            return;
        }
        if (t.Count >= 3 && t[1].Is("NOCOUNT")) { noCount = t[2].Is("ON"); return; }
        // SET IDENTITY_INSERT, ANSI_NULLS, QUOTED_IDENTIFIER, XACT_ABORT, TRANSACTION ISOLATION LEVEL, ...: nothing to do on SQLite
    }

    void Assign(string name, object value)
    {
        if (!Top.Vars.TryGetValue(name, out var v)) throw new SqlError(137, $"Must declare the scalar variable \"{name}\".");
        v.Value = v.Type.Coerce(value);
    }

    object Eval(List<Token> expr)
    {
        var q = new List<Token> { new(TK.Ident, "SELECT", 0, 0) };
        q.AddRange(expr);
        var tr = new Translator(this);
        var (_, rows) = RunSql(tr.Select(q, false), tr);
        return rows.Count > 0 ? rows[0][0] : null;
    }

    bool Condition(List<Token> cond)
    {
        var q = new List<Token> { new(TK.Ident, "CASE", 0, 0), new(TK.Ident, "WHEN", 0, 0) };
        q.AddRange(cond);
        q.AddRange(new[] { new Token(TK.Ident, "THEN", 0, 0), new Token(TK.Num, "1", 0, 0), new Token(TK.Ident, "ELSE", 0, 0), new Token(TK.Num, "0", 0, 0), new Token(TK.Ident, "END", 0, 0) });
        return Eval(q) is long l && l == 1;
    }

    // ---------------------------------------------------------------- EXEC and procedures

    void Exec(List<Token> t0)
    {
        var t = new Translator(this).Normalize(t0);
        int i = 1; string retVar = null;
        if (i + 1 < t.Count && t[i].K == TK.Var && t[i + 1].IsOp("=")) { retVar = t[i].T; i += 2; }
        if (i >= t.Count) throw new SqlError(102, "Incorrect syntax near 'EXEC'.");
        if (t[i].K == TK.LP) throw new SqlError(50000, "EXEC (dynamic SQL) is not supported by this stand-in.");
        string name = t[i].T; i++;
        var args = new List<(string name, SqlType type, object value, string outVar)>();
        while (i < t.Count)
        {
            int a = i, d = 0;
            for (; i < t.Count; i++) { if (t[i].K == TK.LP) d++; else if (t[i].K == TK.RP) d--; else if (d == 0 && t[i].K == TK.Comma) break; }
            var arg = t.GetRange(a, i - a);
            if (i < t.Count) i++;
            string pname = null, outVar = null;
            if (arg.Count >= 2 && arg[0].K == TK.Var && arg[1].IsOp("=")) { pname = arg[0].T; arg = arg.GetRange(2, arg.Count - 2); }
            if (arg.Count > 1 && (arg[^1].Is("OUTPUT") || arg[^1].Is("OUT"))) { arg.RemoveAt(arg.Count - 1); if (arg.Count == 1 && arg[0].K == TK.Var) outVar = arg[0].T; }
            SqlType type = arg.Count == 1 && arg[0].K == TK.Var ? VariableType(arg[0].T) : null;
            args.Add((pname, type, arg.Count == 0 ? null : Eval(arg), outVar));
        }
        if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)) { ExecuteSql(args); return; }
        var ret = CallProcedure(name, args);
        if (retVar != null) Assign(retVar, ret ?? 0L);
    }

    void ExecuteSql(List<(string name, SqlType type, object value, string outVar)> args)
    {
        if (args.Count == 0 || args[0].value is not string sql) throw new SqlError(214, "Procedure expects parameter '@statement' of type 'ntext/nchar/nvarchar'.");
        var decl = args.Count > 1 ? ParseParams(args[1].value as string ?? "") : new();
        var scope = new Scope();
        for (int k = 0; k < decl.Count; k++)
        {
            var p = decl[k];
            var a = args.Skip(2).FirstOrDefault(x => string.Equals(x.name, p.name, StringComparison.OrdinalIgnoreCase));
            if (a.name == null && k + 2 < args.Count && args[k + 2].name == null) a = args[k + 2];
            // A declared parameter with no matching argument gets null unless its declaration
            // gives a default, whereas SQL Server fails because the parameter was not supplied.
            // OUTPUT arguments to sp_executesql are never copied back to the caller here, unlike
            // SQL Server.
            scope.Vars[p.name] = new Var { Type = p.type, Value = p.type.Coerce(a.value ?? p.def) };
        }
        scopes.Push(scope);
        try { RunList(new Parser(sql).ParseAll()); } catch (ReturnSignal) { } finally { PopScope(); }
    }

    object CallProcedure(string name, List<(string name, SqlType type, object value, string outVar)> args)
    {
        var r = Query("SELECT params, body FROM __sqlstub_procs WHERE name = @n", ("@n", name));
        if (r.Count == 0) throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
        var decl = ParseParams((string)r[0][0]);
        var scope = new Scope { IsProc = true };
        var outs = new List<(string callerVar, string procVar)>();
        // Unlike SQL Server, which raises an error in each case, this stub silently accepts named
        // arguments that match no declared parameter, extra positional arguments, positional
        // arguments after named ones, and OUTPUT on a parameter not declared OUTPUT.
        for (int k = 0; k < decl.Count; k++)
        {
            var p = decl[k];
            var a = args.FirstOrDefault(x => string.Equals(x.name, p.name, StringComparison.OrdinalIgnoreCase));
            bool given = a.name != null;
            if (!given && k < args.Count && args[k].name == null) { a = args[k]; given = true; }
            if (!given && !p.hasDefault) throw new SqlError(201, $"Procedure or function '{name}' expects parameter '{p.name}', which was not supplied.");
            scope.Vars[p.name] = new Var { Type = p.type, Value = p.type.Coerce(given ? a.value : p.def) };
            if (given && a.outVar != null) outs.Add((a.outVar, p.name));
        }
        var saved = scopeIdentity; bool savedNoCount = noCount;
        scopes.Push(scope);
        object ret = 0L;
        try { RunList(new Parser((string)r[0][1]).ParseAll()); }
        catch (ReturnSignal rs) { ret = rs.Value ?? 0L; }
        finally
        {
            var values = outs.Select(o => (o.callerVar, scope.Vars[o.procVar].Value)).ToList();
            PopScope();
            scopeIdentity = saved; noCount = savedNoCount;
            foreach (var (v, val) in values) Assign(v, val);
        }
        return ret;
    }

    void PopScope()
    {
        var s = scopes.Pop();
        foreach (var tname in s.Temps)
            try { Exec("DROP TABLE IF EXISTS temp." + Translator.Quote(tname)); } catch { }
    }

    /// <summary>Parses "@a int, @b nvarchar(10) = N'x' OUTPUT".</summary>
    List<(string name, SqlType type, object def, bool hasDefault)> ParseParams(string text)
    {
        var t = Lexer.Lex(text);
        var list = new List<(string, SqlType, object, bool)>();
        int i = 0;
        if (i < t.Count && t[i].K == TK.LP && Translator.Match(t, i) == t.Count - 1) { t = t.GetRange(1, t.Count - 2); }
        while (i < t.Count)
        {
            if (t[i].K != TK.Var) throw new SqlError(102, $"Incorrect syntax near '{t[i].T}'.");
            string name = t[i].T; i++;
            if (i < t.Count && t[i].Is("AS")) i++;
            int e = i + 1;
            if (e < t.Count && t[e].K == TK.LP) e = Translator.Match(t, e) + 1;
            var type = Translator.ParseTypeTokens(t, i, e) ?? throw new SqlError(2715, $"Cannot find data type {t[i].T}.");
            i = e; object def = null; bool hasDef = false;
            while (i < t.Count && t[i].K != TK.Comma)
            {
                if (t[i].IsOp("="))
                {
                    int a = ++i; while (i < t.Count && t[i].K != TK.Comma && !t[i].Is("OUTPUT") && !t[i].Is("OUT") && !t[i].Is("READONLY")) i++;
                    def = type.Coerce(Eval(t.GetRange(a, i - a))); hasDef = true;
                }
                else i++;
            }
            list.Add((name, type, def, hasDef));
            if (i < t.Count) i++;
        }
        return list;
    }

    // ================================================================ SQLite access

    /// <summary>Runs one translated statement; returns typed columns and rows.</summary>
    (List<Column>, List<object[]>) RunSql(string sql, Translator tr)
    {
        var (cols, rows, _) = RunSqlCount(sql, tr);
        return (cols, rows);
    }

    (List<Column>, List<object[]>, int) RunSqlCount(string sql, Translator tr)
    {
        if (Log) Program.Log("    sqlite: " + sql);
        stmtStart = DateTime.UtcNow;
        int rc = raw.sqlite3_prepare_v2(db, sql, out sqlite3_stmt stmt, out string tail);
        if (rc != raw.SQLITE_OK) throw MapError(rc, sql);
        try
        {
            int np = raw.sqlite3_bind_parameter_count(stmt);
            for (int p = 1; p <= np; p++)
            {
                string pn = raw.sqlite3_bind_parameter_name(stmt, p).utf8_to_string();
                if (!Top.Vars.TryGetValue(pn, out var v)) throw new SqlError(137, $"Must declare the scalar variable \"{pn}\".");
                Bind(stmt, p, v.Value);
            }
            int nc = raw.sqlite3_column_count(stmt);
            var names = new string[nc]; var decls = new string[nc];
            for (int c = 0; c < nc; c++)
            {
                names[c] = raw.sqlite3_column_name(stmt, c).utf8_to_string();
                decls[c] = raw.sqlite3_column_decltype(stmt, c).utf8_to_string();
            }
            var rows = new List<object[]>();
            while (true)
            {
                rc = raw.sqlite3_step(stmt);
                if (rc == raw.SQLITE_DONE) break;
                if (rc != raw.SQLITE_ROW) throw MapError(rc, sql);
                var row = new object[nc];
                for (int c = 0; c < nc; c++)
                {
                    switch (raw.sqlite3_column_type(stmt, c))
                    {
                        case raw.SQLITE_INTEGER: row[c] = raw.sqlite3_column_int64(stmt, c); break;
                        case raw.SQLITE_FLOAT: row[c] = raw.sqlite3_column_double(stmt, c); break;
                        case raw.SQLITE_TEXT: row[c] = raw.sqlite3_column_text(stmt, c).utf8_to_string(); break;
                        case raw.SQLITE_BLOB: row[c] = raw.sqlite3_column_blob(stmt, c).ToArray(); break;
                        default: row[c] = null; break;
                    }
                }
                rows.Add(row);
            }
            int changes = raw.sqlite3_changes(db);
            var cols = new List<Column>(nc);
            for (int c = 0; c < nc; c++)
            {
                string name = names[c];
                SqlType type = SqlType.FromDecl(decls[c]);
                if (type == null && tr != null && tr.Hints.TryGetValue(name, out var h)) type = h;
                if (type == null && !name.StartsWith("__noname")) type = ColumnType(name);
                int cc = c;
                if (type == null) type = SqlType.FromValues(rows.Select(r => r[cc]));
                if (type.IsText && type.Length >= 0 && rows.Any(r => r[cc] is string s && s.Length > 4000)) type = new SqlType(SK.NVarChar) { Length = -1 };
                cols.Add(new Column { Name = name.StartsWith("__noname") ? "" : name, Type = type });
            }
            return (cols, rows, changes);
        }
        finally { raw.sqlite3_finalize(stmt); }
    }

    static void Bind(sqlite3_stmt stmt, int p, object v)
    {
        switch (v)
        {
            case null: raw.sqlite3_bind_null(stmt, p); break;
            case long l: raw.sqlite3_bind_int64(stmt, p, l); break;
            case double d: raw.sqlite3_bind_double(stmt, p, d); break;
            case string s: raw.sqlite3_bind_text(stmt, p, s); break;
            case byte[] b: raw.sqlite3_bind_blob(stmt, p, b); break;
            default: raw.sqlite3_bind_text(stmt, p, Convert.ToString(v, CultureInfo.InvariantCulture)); break;
        }
    }

    SqlError MapError(int rc, string sql)
    {
        string msg = raw.sqlite3_errmsg(db).utf8_to_string();
        if (Log) Program.Log($"    sqlite error {rc}: {msg}");
        // SQL Server does not stop a statement by elapsed time and by default waits on locks
        // without limit. Here a statement is interrupted after 25 seconds, and a lock wait fails
        // with error 1222 after the 10-second busy timeout.
        if (rc == raw.SQLITE_INTERRUPT) return new SqlError(50000, "The statement ran too long and was stopped (stand-in limit of 25 seconds).");
        if (rc == raw.SQLITE_BUSY || rc == raw.SQLITE_LOCKED) return new SqlError(1222, "Lock request time out period exceeded. (" + msg + ")");
        string after(string p) => msg.Substring(msg.IndexOf(p, StringComparison.Ordinal) + p.Length).Trim();
        if (msg.StartsWith("no such table:")) return new SqlError(208, $"Invalid object name '{after("no such table:").Replace("main.", "").Replace("temp.", "")}'.");
        if (msg.StartsWith("no such column:")) return new SqlError(207, $"Invalid column name '{after("no such column:")}'.");
        if (msg.StartsWith("UNIQUE constraint failed")) return new SqlError(2627, $"Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key ({after("failed:")}).", 14);
        if (msg.StartsWith("FOREIGN KEY constraint failed")) return new SqlError(547, "The statement conflicted with a FOREIGN KEY constraint.");
        if (msg.StartsWith("NOT NULL constraint failed"))
        {
            var tc = after("failed:").Split('.');
            return new SqlError(515, $"Cannot insert the value NULL into column '{tc[^1]}', table '{(tc.Length > 1 ? tc[0] : "")}'; column does not allow nulls. INSERT fails.");
        }
        if (msg.Contains("already exists")) return new SqlError(2714, $"There is already an object named '{msg.Split(' ').ElementAtOrDefault(1)}' in the database.");
        if (msg.Contains("syntax error")) return new SqlError(102, "Incorrect syntax (" + msg + ").", 15);
        return new SqlError(50000, msg);
    }

    // small helpers for the stand-in's own bookkeeping statements
    void Exec(string sql, params (string, object)[] ps) => QueryCore(sql, ps);
    List<object[]> Query(string sql, params (string, object)[] ps) => QueryCore(sql, ps);
    List<object[]> QueryCore(string sql, (string, object)[] ps)
    {
        stmtStart = DateTime.UtcNow;
        int rc = raw.sqlite3_prepare_v2(db, sql, out sqlite3_stmt stmt, out string _);
        if (rc != raw.SQLITE_OK) throw MapError(rc, sql);
        try
        {
            foreach (var (n, v) in ps) Bind(stmt, raw.sqlite3_bind_parameter_index(stmt, n), v);
            var rows = new List<object[]>();
            while ((rc = raw.sqlite3_step(stmt)) == raw.SQLITE_ROW)
            {
                int nc = raw.sqlite3_column_count(stmt); var row = new object[nc];
                for (int c = 0; c < nc; c++)
                    row[c] = raw.sqlite3_column_type(stmt, c) switch
                    {
                        raw.SQLITE_INTEGER => raw.sqlite3_column_int64(stmt, c),
                        raw.SQLITE_FLOAT => raw.sqlite3_column_double(stmt, c),
                        raw.SQLITE_TEXT => raw.sqlite3_column_text(stmt, c).utf8_to_string(),
                        raw.SQLITE_BLOB => raw.sqlite3_column_blob(stmt, c).ToArray(),
                        _ => null
                    };
                rows.Add(row);
            }
            if (rc != raw.SQLITE_DONE) throw MapError(rc, sql);
            return rows;
        }
        finally { raw.sqlite3_finalize(stmt); }
    }
}
