// Stand-in for Microsoft SQL Server for this project (not SQL Server code): written from the public TDS
// description and from the project's own callers. This file: the DDL a schema script and the callers use --
// CREATE TABLE/INDEX/VIEW/SCHEMA/PROCEDURE, ALTER TABLE (ADD column or constraint), DROP -- on SQLite.

namespace SqlServerStub;

public sealed partial class Session
{
    // ---------------------------------------------------------------- DDL

    void Create(SimpleStmt st)
    {
        var tr = new Translator(this);
        var t = tr.Normalize(st.Toks);
        int i = 1;
        if (t[i].Is("OR") && t[i + 1].Is("ALTER")) i += 2;
        bool unique = false;
        while (t[i].Is("UNIQUE") || t[i].Is("CLUSTERED") || t[i].Is("NONCLUSTERED")) { if (t[i].Is("UNIQUE")) unique = true; i++; }
        string what = t[i].U; i++;
        switch (what)
        {
            case "TABLE":
                {
                    if (st.Kind == "ALTER") { AlterTable(t); return; }
                    var name = t[i];
                    if (i + 1 >= t.Count || t[i + 1].K != TK.LP) throw new SqlError(102, $"Incorrect syntax near '{name.T}'.");
                    bool temp = name.Temp;
                    if (!temp) EnsureWrite(null);
                    foreach (var sql in tr.CreateTable(name.T, temp, t, i + 1, null)) Exec(sql);
                    if (temp && Top.IsProc) Top.Temps.Add(name.T);
                    if (!temp) DateTriggers(name.T);
                    break;
                }
            case "INDEX":
                {
                    string name = t[i].T; i++;
                    if (!t[i].Is("ON")) throw new SqlError(102, "Incorrect syntax near 'INDEX'.");
                    string table = t[i + 1].T; int lp = i + 2;
                    var cols = new List<string>(); int rp = Translator.Match(t, lp);
                    for (int k = lp + 1; k < rp; k++) if (t[k].IsName && (t[k - 1].K == TK.LP || t[k - 1].K == TK.Comma)) cols.Add(Translator.Quote(t[k].T) + (t[k + 1].Is("DESC") ? " DESC" : ""));
                    EnsureWrite(t[i + 1].Temp ? "#" : null);
                    Exec($"CREATE {(unique ? "UNIQUE " : "")}INDEX {Translator.Quote(table + "_" + name)} ON {Translator.Quote(table)} ({string.Join(", ", cols)})");
                    break;
                }
            case "PROC":
            case "PROCEDURE":
                {
                    string name = t[i].T; i++;
                    int d = 0, asAt = -1;
                    for (int k = i; k < t.Count; k++) { if (t[k].K == TK.LP) d++; else if (t[k].K == TK.RP) d--; else if (d == 0 && t[k].Is("AS")) { asAt = k; break; } }
                    if (asAt < 0 || asAt + 1 >= t.Count) throw new SqlError(102, "Incorrect syntax: CREATE PROCEDURE without AS.");
                    int withAt = asAt;
                    for (int k = i; k < asAt; k++) if (t[k].Is("WITH")) { withAt = k; break; }
                    int baseOff = st.Toks[0].Pos;
                    string ps = i < withAt ? st.Source.Substring(t[i].Pos - baseOff, t[withAt - 1].End - t[i].Pos) : "";
                    string body = st.Source.Substring(t[asAt + 1].Pos - baseOff);
                    new Parser(body).ParseAll();   // syntax check now, as SQL Server does
                    ParseParams(ps);
                    if (st.Kind == "CREATE" && !st.Toks[1].Is("OR") && Query("SELECT 1 FROM __sqlstub_procs WHERE name = @n", ("@n", name)).Count > 0)
                        throw new SqlError(2714, $"There is already an object named '{name}' in the database.");
                    EnsureWrite(null);
                    Exec("INSERT OR REPLACE INTO __sqlstub_procs (name, params, body) VALUES (@n, @p, @b)", ("@n", name), ("@p", ps), ("@b", body));
                    break;
                }
            case "VIEW":
                {
                    string name = t[i].T;
                    int asAt = i + 1; while (asAt < t.Count && !t[asAt].Is("AS")) asAt++;
                    EnsureWrite(null);
                    if (st.Kind != "CREATE" || st.Toks[1].Is("OR")) Exec("DROP VIEW IF EXISTS " + Translator.Quote(name));
                    Exec($"CREATE VIEW {Translator.Quote(name)} AS {tr.Select(t.GetRange(asAt + 1, t.Count - asAt - 1), false)}");
                    break;
                }
            case "SCHEMA":
                Exec("INSERT OR IGNORE INTO __sqlstub_schemas (name) VALUES (@n)", ("@n", t[i].T));
                // An existing schema name is ignored here, whereas SQL Server rejects CREATE
                // SCHEMA for a name already in use with error 2714.
                lock (Db.Sync) Db.Schemas.Add(t[i].T);
                break;
            default:
                throw new SqlError(50000, $"CREATE {what} is not supported by this stand-in.");
        }
        lock (Db.Sync) Db.Version++;
    }

    void AlterTable(List<Token> t)
    {
        // ALTER TABLE t ADD col type ... | [WITH CHECK] ADD [CONSTRAINT n] FOREIGN KEY/UNIQUE/PRIMARY KEY/DEFAULT x FOR c | DROP COLUMN c
        string table = t[2].T; int i = 3;
        if (t[i].Is("WITH")) i += 2;
        EnsureWrite(null);
        if (t[i].Is("ADD"))
        {
            i++;
            if (t[i].Is("CONSTRAINT")) i += 2;
            // CHECK constraints also come here, but AddConstraint builds nothing for them and
            // returns, so they are neither kept nor enforced, unlike SQL Server, which rejects
            // rows that break them.
            if (t[i].Is("FOREIGN") || t[i].Is("PRIMARY") || t[i].Is("UNIQUE") || t[i].Is("CHECK") || t[i].Is("DEFAULT")) { AddConstraint(table, t, i); return; }
            var defs = new List<Token> { new(TK.LP, "(", 0, 0) }; defs.AddRange(t.GetRange(i, t.Count - i)); defs.Add(new Token(TK.RP, ")", 0, 0));
            var tr = new Translator(this);
            int k = 1; int d = 0; var start = 1;
            for (; k < defs.Count; k++)
            {
                if (defs[k].K == TK.LP) d++; else if (defs[k].K == TK.RP) { if (d == 0) break; d--; }
                if ((defs[k].K == TK.Comma && d == 0) || k == defs.Count - 1)
                {
                    var one = new List<Token> { new(TK.LP, "(", 0, 0) }; one.AddRange(defs.GetRange(start, k - start)); one.Add(new Token(TK.RP, ")", 0, 0));
                    string sql = tr.CreateTable("x", false, one, 0, null)[0];
                    Exec($"ALTER TABLE {Translator.Quote(table)} ADD COLUMN {sql.Substring(sql.IndexOf('(') + 1, sql.LastIndexOf(')') - sql.IndexOf('(') - 1)}");
                    start = k + 1;
                }
            }
            DateTriggers(table);
        }
        else if (t[i].Is("DROP") && t[i + 1].Is("COLUMN")) Exec($"ALTER TABLE {Translator.Quote(table)} DROP COLUMN {Translator.Quote(t[i + 2].T)}");
        else if (t[i].Is("DROP") && t[i + 1].Is("CONSTRAINT")) { }
        else if (t[i].Is("CHECK") || t[i].Is("NOCHECK")) { }
        else throw new SqlError(50000, "This ALTER TABLE form is not supported by this stand-in.");
        lock (Db.Sync) Db.Version++;
    }

    /// <summary>SQLite cannot add constraints to a table: the table is rebuilt with them (data, indexes and triggers kept).</summary>
    void AddConstraint(string table, List<Token> t, int i)
    {
        var r = Query("SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @n COLLATE NOCASE", ("@n", table));
        if (r.Count == 0) throw new SqlError(4902, $"Cannot find the object \"{table}\" because it does not exist or you do not have permissions.");
        string sql = (string)r[0][0];
        var ct = Lexer.Lex(sql);
        int open = ct.FindIndex(x => x.K == TK.LP), close = ct.Count - 1;
        var tr = new Translator(this);
        string Cols(int lp) => string.Join(", ", SplitNames(t, lp).Select(Translator.Quote));
        string add = null; int insertAt = ct[close].Pos;
        if (t[i].Is("FOREIGN"))
        {
            int lp = i + 2, rp = Translator.Match(t, lp);
            add = ", FOREIGN KEY (" + Cols(lp) + ") " + tr.References(t, rp + 1, t.Count);
        }
        else if (t[i].Is("UNIQUE") || t[i].Is("PRIMARY"))
        {
            int lp = i; while (t[lp].K != TK.LP) lp++;
            bool hasPk = sql.Contains("PRIMARY KEY", StringComparison.OrdinalIgnoreCase);
            // If the table already has a primary key, an added PRIMARY KEY becomes a UNIQUE
            // constraint, or is dropped when the key is AUTOINCREMENT, whereas SQL Server raises
            // an error because a table can have only one primary key.
            add = t[i].Is("PRIMARY") && !hasPk ? ", PRIMARY KEY (" + Cols(lp) + ")" : t[i].Is("PRIMARY") && sql.Contains("AUTOINCREMENT") ? null : ", UNIQUE (" + Cols(lp) + ")";
        }
        else if (t[i].Is("DEFAULT"))
        {
            int f = i + 1, d = 0;
            for (; f < t.Count; f++) { if (t[f].K == TK.LP) d++; else if (t[f].K == TK.RP) d--; else if (d == 0 && t[f].Is("FOR")) break; }
            if (f + 1 >= t.Count) throw new SqlError(102, "Incorrect syntax near 'DEFAULT'.");
            string col = t[f + 1].T, expr = tr.Range(t, i + 1, f);
            // find the column's definition and append the default at its end
            d = 0; int at = -1;
            for (int k = open + 1; k < close; k++)
            {
                if (ct[k].K == TK.LP) d++; else if (ct[k].K == TK.RP) d--;
                else if (d == 0 && ct[k].IsName && (ct[k - 1].K == TK.Comma || k == open + 1) && ct[k].T.Equals(col, StringComparison.OrdinalIgnoreCase)) at = k;
                else if (at >= 0 && d == 0 && ct[k].K == TK.Comma) { insertAt = ct[k].Pos; break; }
            }
            if (at < 0) throw new SqlError(1752, $"Column '{col}' in table '{table}' is invalid for creating a default constraint.");
            add = " DEFAULT (" + expr + ")";
        }
        if (add == null) return;
        string newSql = sql.Substring(0, insertAt) + add + sql.Substring(insertAt);
        string tmp = table + "__rebuild";
        newSql = "CREATE TABLE " + Translator.Quote(tmp) + " " + newSql.Substring(ct[open].Pos);
        var extras = Query("SELECT sql FROM sqlite_master WHERE tbl_name = @n COLLATE NOCASE AND type IN ('index','trigger') AND sql IS NOT NULL", ("@n", table)).Select(x => (string)x[0]).ToList();
        // The rows are copied with foreign key checks off, so existing rows are never tested
        // against an added foreign key; SQL Server's default WITH CHECK rejects the ALTER when a
        // row breaks it.
        Exec("PRAGMA foreign_keys=OFF");
        try
        {
            Exec(newSql);
            Exec($"INSERT INTO {Translator.Quote(tmp)} SELECT * FROM {Translator.Quote(table)}");
            Exec($"DROP TABLE {Translator.Quote(table)}");
            Exec($"ALTER TABLE {Translator.Quote(tmp)} RENAME TO {Translator.Quote(table)}");
            foreach (var x in extras) Exec(x);
        }
        finally { Exec("PRAGMA foreign_keys=ON"); }
        lock (Db.Sync) Db.Version++;
    }

    static List<string> SplitNames(List<Token> t, int lp)
    {
        var names = new List<string>(); int rp = Translator.Match(t, lp);
        for (int k = lp + 1; k < rp; k++) if (t[k].IsName && (t[k - 1].K == TK.LP || t[k - 1].K == TK.Comma)) names.Add(t[k].T);
        return names;
    }

    /// <summary>Datetimes are kept as text 'yyyy-MM-dd HH:mm:ss.fff' so that they sort and compare; values written
    /// in another form (e.g. '2020-07-01' in a script) are brought to it by a trigger.</summary>
    void DateTriggers(string table)
    {
        var cols = Query($"PRAGMA table_info({Translator.Quote(table)})").Where(c => SqlType.FromDecl(c[2] as string)?.Kind == SK.DateTime).Select(c => Translator.Quote((string)c[1])).ToList();
        string q = Translator.Quote(table);
        static string norm(string c) => $"COALESCE(strftime('%Y-%m-%d %H:%M:%f', NEW.{c}), NEW.{c})";
        foreach (var ev in new[] { "INSERT", "UPDATE" })
        {
            string name = Translator.Quote(table + "__dates_" + ev.ToLowerInvariant());
            Exec("DROP TRIGGER IF EXISTS " + name);
            if (cols.Count == 0) continue;
            string when = string.Join(" OR ", cols.Select(c => $"(typeof(NEW.{c}) = 'text' AND NEW.{c} <> {norm(c)})"));
            string set = string.Join(", ", cols.Select(c => $"{c} = CASE WHEN typeof(NEW.{c}) = 'text' THEN {norm(c)} ELSE NEW.{c} END"));
            Exec($"CREATE TRIGGER {name} AFTER {ev} ON {q} FOR EACH ROW WHEN {when} BEGIN UPDATE {q} SET {set} WHERE rowid = NEW.rowid; END");
        }
    }

    void Drop(List<Token> t0)
    {
        var t = new Translator(this).Normalize(t0);
        string what = t[1].U; int i = 2; bool ifExists = false;
        if (i + 1 < t.Count && t[i].Is("IF") && t[i + 1].Is("EXISTS")) { ifExists = true; i += 2; }
        for (; i < t.Count; i++)
        {
            if (t[i].K == TK.Comma) continue;
            var n = t[i];
            switch (what)
            {
                case "TABLE":
                    if (n.Temp)
                    {
                        if (!ifExists && Query("SELECT 1 FROM sqlite_temp_master WHERE name = @n COLLATE NOCASE", ("@n", n.T)).Count == 0)
                            throw new SqlError(3701, $"Cannot drop the table '{n.T}', because it does not exist or you do not have permission.");
                        Exec("DROP TABLE IF EXISTS temp." + Translator.Quote(n.T));
                    }
                    else { EnsureWrite(null); Exec($"DROP TABLE {(ifExists ? "IF EXISTS " : "")}{Translator.Quote(n.T)}"); }
                    break;
                case "VIEW": EnsureWrite(null); Exec($"DROP VIEW {(ifExists ? "IF EXISTS " : "")}{Translator.Quote(n.T)}"); break;
                // Dropping a procedure that does not exist does nothing here, even without IF
                // EXISTS; SQL Server raises error 3701 in that case.
                case "PROC": case "PROCEDURE": EnsureWrite(null); Exec("DELETE FROM __sqlstub_procs WHERE name = @n", ("@n", n.T)); break;
                case "INDEX":
                    {
                        // DROP INDEX ix ON t  |  DROP INDEX t.ix
                        string name = n.T, table = null;
                        if (i + 2 < t.Count && t[i + 1].K == TK.Dot) { table = n.T; name = t[i + 2].T; i += 2; }
                        else if (i + 2 < t.Count && t[i + 1].Is("ON")) { table = t[i + 2].T; i += 2; }
                        EnsureWrite(null);
                        // Always issued as IF EXISTS, so a missing index is not reported, whereas
                        // SQL Server raises error 3701 unless IF EXISTS is given.
                        Exec($"DROP INDEX IF EXISTS {Translator.Quote(table + "_" + name)}");
                        break;
                    }
                default: throw new SqlError(50000, $"DROP {what} is not supported by this stand-in.");
            }
        }
        lock (Db.Sync) Db.Version++;
    }
}
