// Stand-in for Microsoft SQL Server for this project (not SQL Server code): written from the public TDS
// description and from the project's own callers. This file: translation of one T-SQL statement into SQLite
// SQL -- [bracketed] names, schema prefixes, #temp tables and table variables, TOP -> LIMIT, table hints,
// ISNULL/GETDATE/LEN/YEAR/CONVERT/CAST/DATEADD/..., string '+' (decided per value at run time), CTEs, and
// CREATE TABLE with IDENTITY/PRIMARY KEY/REFERENCES/DEFAULT (text columns COLLATE NOCASE).
using System.Text;

namespace SqlServerStub;

public interface ITranslationContext
{
    string TableVariable(string name);            // @t -> SQLite temp table name, or null
    SqlType VariableType(string name);            // declared type of @v, or null
    SqlType ColumnType(string column);            // declared type of a column name in the database (if unambiguous)
    bool IsSchema(string name);
}

public sealed class Translator
{
    static readonly HashSet<string> Keywords = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT","FROM","WHERE","AND","OR","NOT","ON","AS","JOIN","INNER","LEFT","RIGHT","OUTER","FULL","CROSS","IS","IN","LIKE",
        "BETWEEN","EXISTS","THEN","WHEN","ELSE","END","CASE","ORDER","GROUP","BY","HAVING","ASC","DESC","UNION","ALL","DISTINCT",
        "TOP","SET","VALUES","INTO","INSERT","UPDATE","DELETE","LIMIT","OFFSET","ESCAPE","OVER","PARTITION","WITH","RECURSIVE",
        "EXCEPT","INTERSECT","COLLATE","DEFAULT","PRIMARY","KEY","REFERENCES","FOREIGN","CONSTRAINT","UNIQUE","CHECK","NULL",
        "CREATE","TABLE","DROP","INDEX","IF","ANY","SOME","ROWS","RANGE","PRECEDING","FOLLOWING","UNBOUNDED","CURRENT","ROW","APPLY"
    };
    static readonly HashSet<string> HintWords = new(StringComparer.OrdinalIgnoreCase)
    { "NOLOCK","READUNCOMMITTED","READCOMMITTED","ROWLOCK","UPDLOCK","HOLDLOCK","TABLOCK","TABLOCKX","PAGLOCK","NOWAIT","READPAST","XLOCK","SERIALIZABLE","REPEATABLEREAD","INDEX","FORCESEEK" };
    public const string NowExpr = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";

    readonly ITranslationContext ctx;
    public Dictionary<string, SqlType> Hints = new(StringComparer.OrdinalIgnoreCase);
    int noname;

    public Translator(ITranslationContext c) { ctx = c; }

    // ================================================================ statements

    /// <summary>SELECT (or WITH ... SELECT): names and type hints of the result columns are recorded.</summary>
    public string Select(List<Token> toks, bool annotate = true)
    {
        var t = Normalize(toks);
        if (annotate) AnnotateSelectList(t);
        return Cte(t) + Range(t, CteSkip(t), t.Count);
    }

    public string Dml(List<Token> toks)
    {
        var t = Normalize(toks);
        int k = CteSkip(t);
        if (k < t.Count && t[k].Is("INSERT") && k + 1 < t.Count && !t[k + 1].Is("INTO")) t.Insert(k + 1, new Token(TK.Ident, "INTO", 0, 0));
        if (k < t.Count && t[k].Is("DELETE") && k + 1 < t.Count && !t[k + 1].Is("FROM")) t.Insert(k + 1, new Token(TK.Ident, "FROM", 0, 0));
        if (k < t.Count && t[k].Is("INSERT"))
            for (int i = k; i < t.Count; i++)
                if (t[i].Is("EXEC") || t[i].Is("EXECUTE")) throw new SqlError(50000, "INSERT ... EXEC is not supported by this stand-in.");
        return Cte(t) + Range(t, k, t.Count);
    }


    // WITH x AS (...) -> WITH RECURSIVE x AS (...): SQL Server finds recursive CTEs by itself
    string Cte(List<Token> t) => t.Count > 0 && t[0].Is("WITH") ? "WITH RECURSIVE " + Range(t, 1, CteSkip(t)) + " " : "";
    static int CteSkip(List<Token> t)
    {
        if (t.Count == 0 || !t[0].Is("WITH")) return 0;
        int d = 0;
        for (int i = 1; i < t.Count; i++)
        {
            if (t[i].K == TK.LP) d++; else if (t[i].K == TK.RP) d--;
            else if (d == 0 && (t[i].Is("SELECT") || t[i].Is("INSERT") || t[i].Is("UPDATE") || t[i].Is("DELETE"))) return i;
        }
        return t.Count;
    }

    // ================================================================ token level rewrites

    public List<Token> Normalize(List<Token> src)
    {
        var t = new List<Token>(src.Count);
        for (int i = 0; i < src.Count; i++)
        {
            var x = src[i];
            // catalog views: sys.X and INFORMATION_SCHEMA.X are TEMP views named "sys.X" (see Session.CatalogViews)
            if (x.IsName && i + 2 < src.Count && src[i + 1].K == TK.Dot && src[i + 2].IsName && (x.Is("sys") || x.Is("INFORMATION_SCHEMA")) && (i == 0 || src[i - 1].K != TK.Dot))
            { t.Add(new Token(TK.QIdent, x.T.ToLowerInvariant() + "." + src[i + 2].T.ToLowerInvariant(), x.Pos, src[i + 2].End)); i += 2; continue; }
            // schema prefixes: [partners].X, dbo.X, db.dbo.X, db..X
            if (x.IsName && i + 2 < src.Count && src[i + 1].K == TK.Dot)
            {
                // The database name is dropped, so db.dbo.X and db..X name the same table as X,
                // where SQL Server would reach the other database.
                if (src[i + 2].K == TK.Dot && i + 3 < src.Count && src[i + 3].IsName) { i += 2; continue; }
                // Schema prefixes are dropped, so all schemas share one set of names: dbo.X and
                // partners.X are the same table here, unlike SQL Server.
                if (src[i + 2].IsName && ctx.IsSchema(x.T) && (i == 0 || src[i - 1].K != TK.Dot)) { i++; continue; }
                if (src[i + 2].IsName && i + 4 < src.Count && src[i + 3].K == TK.Dot && src[i + 4].IsName && ctx.IsSchema(src[i + 2].T)) { i += 3; continue; }
            }
            // table hints: WITH (NOLOCK), (NOLOCK)
            if ((x.Is("WITH") && i + 1 < src.Count && src[i + 1].K == TK.LP && IsHintList(src, i + 1)) || (x.K == TK.LP && i > 0 && src[i - 1].IsName && IsHintList(src, i)))
            {
                int k = x.K == TK.LP ? i : i + 1;
                while (src[k].K != TK.RP) k++;
                // Locking hints are removed and have no effect.
                i = k; continue;
            }
            // OPTION (MAXRECURSION n) and the like
            if (x.Is("OPTION") && i + 1 < src.Count && src[i + 1].K == TK.LP) { int k = Match(src, i + 1); i = k; continue; }
            t.Add(x);
        }
        // TOP n / TOP (expr) -> LIMIT at the end of that SELECT
        for (int i = 0; i < t.Count; i++)
        {
            if (!t[i].Is("TOP") || i == 0) continue;
            int s = i - 1;
            if (t[s].Is("DISTINCT") || t[s].Is("ALL")) s--;
            if (s < 0 || !t[s].Is("SELECT")) continue;
            List<Token> expr; int after;
            if (i + 1 < t.Count && t[i + 1].K == TK.LP) { int m = Match(t, i + 1); expr = t.GetRange(i + 1, m - i); after = m + 1; }
            else if (i + 1 < t.Count) { expr = new List<Token> { t[i + 1] }; after = i + 2; }
            else throw new SqlError(102, "Incorrect syntax near 'TOP'.");
            if (after < t.Count && t[after].Is("PERCENT")) throw new SqlError(50000, "TOP ... PERCENT is not supported by this stand-in.");
            // WITH TIES is dropped, so exactly n rows come back, where SQL Server would also
            // return rows tied with the last one.
            if (after + 1 < t.Count && t[after].Is("WITH") && t[after + 1].Is("TIES")) after += 2;
            int end = after, d = 0;
            for (; end < t.Count; end++)
            {
                if (t[end].K == TK.LP) d++;
                else if (t[end].K == TK.RP) { if (d == 0) break; d--; }
                else if (d == 0 && (t[end].Is("UNION") || t[end].Is("EXCEPT") || t[end].Is("INTERSECT") || t[end].K == TK.Semi)) break;
            }
            var limit = new List<Token> { new(TK.Ident, "LIMIT", 0, 0) };
            limit.AddRange(expr);
            t.InsertRange(end, limit);
            t.RemoveRange(i, after - i);
        }
        return t;
    }

    static bool IsHintList(List<Token> t, int lp)
    {
        int k = lp + 1; bool any = false;
        while (k < t.Count && t[k].K != TK.RP)
        {
            if (t[k].K == TK.Ident && HintWords.Contains(t[k].T)) any = true;
            else if (t[k].K != TK.Comma) return false;
            k++;
        }
        return any && k < t.Count;
    }

    public static int Match(List<Token> t, int lp)
    {
        int d = 0;
        for (int i = lp; i < t.Count; i++)
        {
            if (t[i].K == TK.LP) d++;
            else if (t[i].K == TK.RP && --d == 0) return i;
        }
        throw new SqlError(102, "Incorrect syntax: missing ')'.");
    }

    static int CaseEnd(List<Token> t, int c, int b)
    {
        int d = 0, pd = 0;
        for (int i = c; i < b; i++)
        {
            if (t[i].K == TK.LP) pd++;
            else if (t[i].K == TK.RP) pd--;
            else if (pd == 0 && t[i].Is("CASE")) d++;
            else if (pd == 0 && t[i].Is("END") && --d == 0) return i;
        }
        throw new SqlError(102, "Incorrect syntax: CASE without END.");
    }

    // ================================================================ select list: names and hints

    void AnnotateSelectList(List<Token> t)
    {
        // nested SELECTs first (hints only: an outer SELECT * gets the types of their expressions), then the main one
        int d = 0, main = -1;
        var nested = new List<int>();
        for (int i = 0; i < t.Count; i++)
        {
            if (t[i].K == TK.LP) d++; else if (t[i].K == TK.RP) d--;
            else if (t[i].Is("SELECT")) { if (d == 0 && main < 0) main = i; else if (d > 0) nested.Add(i); }
        }
        for (int k = nested.Count - 1; k >= 0; k--) AnnotateSelectItems(t, nested[k], false);
        d = 0; main = -1;
        for (int i = 0; i < t.Count && main < 0; i++)
        {
            if (t[i].K == TK.LP) d++; else if (t[i].K == TK.RP) d--;
            else if (d == 0 && t[i].Is("SELECT")) main = i;
        }
        if (main >= 0) AnnotateSelectItems(t, main, true);
    }

    void AnnotateSelectItems(List<Token> t, int s, bool rename)
    {
        int d;
        int a = s + 1;
        if (a < t.Count && (t[a].Is("DISTINCT") || t[a].Is("ALL"))) a++;
        // items up to FROM/INTO/WHERE/... at depth 0
        var items = new List<(int a, int b)>();
        int start = a, cd = 0; d = 0; int end = t.Count;
        for (int i = a; i < t.Count; i++)
        {
            var x = t[i];
            if (x.K == TK.LP) d++; else if (x.K == TK.RP) { if (d == 0) { end = i; break; } d--; }
            else if (d == 0 && x.Is("CASE")) cd++;
            else if (d == 0 && x.Is("END") && cd > 0) cd--;
            else if (d == 0 && cd == 0 && (x.Is("FROM") || x.Is("INTO") || x.Is("WHERE") || x.Is("GROUP") || x.Is("ORDER") || x.Is("UNION") || x.Is("EXCEPT") || x.Is("INTERSECT") || x.Is("LIMIT") || x.Is("HAVING")))
            { end = i; break; }
            else if (d == 0 && cd == 0 && x.K == TK.Comma) { items.Add((start, i)); start = i + 1; }
        }
        items.Add((start, end));
        for (int k = items.Count - 1; k >= 0; k--)
        {
            var (ia, ib) = items[k];
            if (ib <= ia) continue;
            int len = ib - ia;
            // alias = expr  (T-SQL form)
            if (len >= 3 && t[ia].IsName && t[ia + 1].IsOp("="))
            {
                var alias = t[ia];
                var expr = t.GetRange(ia + 2, len - 2);
                Hint(alias.T, expr);
                t.RemoveRange(ia, len);
                var repl = new List<Token>(expr) { new(TK.Ident, "AS", 0, 0), new(TK.QIdent, alias.T, 0, 0) };
                t.InsertRange(ia, repl);
                continue;
            }
            // expr AS alias / expr alias
            var last = t[ib - 1];
            if (len >= 2 && (last.K == TK.QIdent || (last.K == TK.Ident && !last.Temp && (!Keywords.Contains(last.T) || t[ib - 2].Is("AS"))) || (last.K == TK.Str && t[ib - 2].Is("AS"))))
            {
                var prev = t[ib - 2];
                if (!rename) { if (prev.Is("AS") || prev.K is TK.RP or TK.Str or TK.Num || prev.Is("END")) Hint(last.T, t.GetRange(ia, ib - ia - (prev.Is("AS") ? 2 : 1)), false); continue; }
                bool aliased = prev.Is("AS") || prev.K is TK.RP or TK.Str or TK.Num or TK.Var || prev.Is("END")
                               || (prev.IsName && !(prev.K == TK.Ident && Keywords.Contains(prev.T)));
                if (aliased)
                {
                    int eb = prev.Is("AS") ? ib - 2 : ib - 1;
                    if (last.K != TK.QIdent) t[ib - 1] = new Token(TK.QIdent, last.T, 0, 0);
                    Hint(last.T, t.GetRange(ia, eb - ia));
                    continue;
                }
            }
            // * , x.* , plain column references keep their names
            if (t[ib - 1].IsOp("*")) continue;
            if (IsColumnRef(t, ia, ib) || !rename) continue;
            // an expression without a name: SQL Server sends an empty column name
            string name = "__noname" + (noname++);
            Hint(name, t.GetRange(ia, len));
            t.InsertRange(ib, new[] { new Token(TK.Ident, "AS", 0, 0), new Token(TK.QIdent, name, 0, 0) });
        }
    }

    static bool IsColumnRef(List<Token> t, int a, int b)
    {
        for (int i = a; i < b; i++)
        {
            bool nameSlot = (i - a) % 2 == 0;
            if (nameSlot ? !(t[i].IsName && !t[i].Temp) : t[i].K != TK.Dot) return false;
        }
        return (b - a) % 2 == 1;
    }

    void Hint(string name, List<Token> expr, bool overwrite = true)
    {
        if (!overwrite && Hints.ContainsKey(name)) return;
        var h = InferHint(expr, 0, expr.Count);
        if (h != null) Hints[name] = h;
    }

    /// <summary>The SQL type SQL Server would give an expression, where this can be told from its shape.</summary>
    public SqlType InferHint(List<Token> t, int a, int b)
    {
        if (b <= a) return null;
        // binary + / - at depth 0: text if any side is text
        int d = 0; var terms = new List<(int, int)>(); int s = a;
        for (int i = a; i < b; i++)
        {
            if (t[i].K == TK.LP) d++; else if (t[i].K == TK.RP) d--;
            else if (d == 0 && t[i].Is("CASE")) { i = CaseEnd(t, i, b); }
            else if (d == 0 && (t[i].IsOp("+") || t[i].IsOp("-")) && i > s) { terms.Add((s, i)); s = i + 1; }
        }
        if (terms.Count > 0)
        {
            terms.Add((s, b));
            SqlType first = null;
            foreach (var (x, y) in terms)
            {
                var h = InferHint(t, x, y);
                if (h != null && h.IsText) return h;
                if (h != null && h.Kind == SK.DateTime) return h;
                first ??= h;
            }
            return first;
        }
        var f = t[a];
        if (b - a == 1)
        {
            switch (f.K)
            {
                case TK.Str: return SqlType.Text;
                case TK.Var:
                    if (f.T.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase)) return SqlType.Identity;
                    if (f.T.StartsWith("@@")) return SqlType.Int;
                    return ctx.VariableType(f.T);
                case TK.Ident: case TK.QIdent:
                    if (f.Is("NULL")) return null;
                    if (f.Is("CURRENT_TIMESTAMP")) return SqlType.DateTime;
                    return ctx.ColumnType(f.T);
            }
            return null;
        }
        if (f.K == TK.LP && Match(t, a) == b - 1) return InferHint(t, a + 1, b - 1);
        if (f.Is("CASE"))
        {
            for (int i = a + 1; i < b; i++) if (t[i].Is("THEN")) { int j = i + 1, dd = 0; for (; j < b; j++) { if (t[j].K == TK.LP) dd++; else if (t[j].K == TK.RP) dd--; else if (dd == 0 && (t[j].Is("WHEN") || t[j].Is("ELSE") || t[j].Is("END") || t[j].Is("CASE"))) break; } return InferHint(t, i + 1, j); }
            return null;
        }
        if (IsColumnRef(t, a, b)) return ctx.ColumnType(t[b - 1].T);
        if (f.IsName && a + 1 < b && t[a + 1].K == TK.LP)
        {
            int m = Match(t, a + 1);
            var args = SplitArgs(t, a + 2, m);
            SqlType Arg(int n) => n < args.Count ? InferHint(t, args[n].Item1, args[n].Item2) : null;
            switch (f.U)
            {
                case "COUNT": return SqlType.Int;
                case "COUNT_BIG": case "ROW_NUMBER": case "RANK": case "DENSE_RANK": return SqlType.BigInt;
                case "SUM": case "MIN": case "MAX": case "AVG": case "ABS": case "ROUND": case "FLOOR": case "CEILING": return Arg(0);
                case "ISNULL": case "COALESCE": case "NULLIF":
                    foreach (var x in args) { var h = InferHint(t, x.Item1, x.Item2); if (h != null) return h; }
                    return null;
                case "CAST":
                    {
                        int asAt = -1; int dd = 0;
                        for (int i = a + 2; i < m; i++) { if (t[i].K == TK.LP) dd++; else if (t[i].K == TK.RP) dd--; else if (dd == 0 && t[i].Is("AS")) asAt = i; }
                        return asAt < 0 ? null : ParseTypeTokens(t, asAt + 1, m);
                    }
                case "CONVERT": return args.Count > 0 ? ParseTypeTokens(t, args[0].Item1, args[0].Item2) : null;
                case "LEN": case "DATALENGTH": case "CHARINDEX": case "DATEDIFF": case "YEAR": case "MONTH": case "DAY": case "DATEPART": return SqlType.Int;
                case "GETDATE": case "GETUTCDATE": case "SYSDATETIME": case "DATEADD": return SqlType.DateTime;
                case "SCOPE_IDENTITY": case "IDENT_CURRENT": return SqlType.Identity;
                case "UPPER": case "LOWER": case "LTRIM": case "RTRIM": case "SUBSTRING": case "REPLACE": case "LEFT": case "RIGHT": case "CONCAT": case "DATENAME": case "STR":
                    return SqlType.Text;
                case "NEWID": return SqlType.Guid;
            }
        }
        return null;
    }

    public static SqlType ParseTypeTokens(List<Token> t, int a, int b)
    {
        if (b <= a || !t[a].IsName) return null;
        string a1 = null, a2 = null;
        if (a + 1 < b && t[a + 1].K == TK.LP)
        {
            var args = SplitArgs(t, a + 2, Match(t, a + 1));
            if (args.Count > 0) a1 = string.Concat(t.GetRange(args[0].Item1, args[0].Item2 - args[0].Item1).Select(x => x.T));
            if (args.Count > 1) a2 = string.Concat(t.GetRange(args[1].Item1, args[1].Item2 - args[1].Item1).Select(x => x.T));
        }
        return SqlType.Parse(t[a].T, a1, a2);
    }

    static List<(int, int)> SplitArgs(List<Token> t, int a, int b)
    {
        var r = new List<(int, int)>(); int d = 0, s = a;
        for (int i = a; i < b; i++)
        {
            if (t[i].K == TK.LP) d++; else if (t[i].K == TK.RP) d--;
            else if (d == 0 && t[i].K == TK.Comma) { r.Add((s, i)); s = i + 1; }
        }
        if (b > a) r.Add((s, b));
        return r;
    }

    // ================================================================ expressions

    bool IsBoundary(List<Token> t, int i)
    {
        var x = t[i];
        switch (x.K)
        {
            case TK.Comma: case TK.Semi: return true;
            case TK.Op: return x.T is "=" or "<>" or "!=" or "<" or ">" or "<=" or ">=" or "!<" or "!>";
            case TK.Ident:
                if (x.Is("NULL") || x.Is("CASE")) return false;
                if ((x.Is("LEFT") || x.Is("RIGHT")) && i + 1 < t.Count && t[i + 1].K == TK.LP) return false;
                return Keywords.Contains(x.T);
        }
        return false;
    }

    /// <summary>Translates tokens [a,b) at one nesting level.</summary>
    public string Range(List<Token> t, int a, int b)
    {
        var sb = new StringBuilder();
        int i = a;
        while (i < b)
        {
            if (IsBoundary(t, i)) { Append(sb, Tok(t, i)); i++; continue; }
            var units = new List<(int, int)>();
            int j = i;
            while (j < b && !IsBoundary(t, j)) { int e = UnitEnd(t, j, b); units.Add((j, e)); j = e; }
            Append(sb, Segment(t, units));
            i = j;
        }
        return sb.ToString();
    }

    static void Append(StringBuilder sb, string s)
    {
        if (s.Length == 0) return;
        if (sb.Length > 0 && sb[^1] != '(' && sb[^1] != '.' && s[0] != ')' && s[0] != ',' && s[0] != '.') sb.Append(' ');
        sb.Append(s);
    }

    int UnitEnd(List<Token> t, int j, int b)
    {
        var x = t[j];
        if (x.K == TK.LP) return Match(t, j) + 1;
        if (x.Is("CASE")) return CaseEnd(t, j, b) + 1;
        if ((x.K == TK.Ident || x.K == TK.QIdent) && !x.Temp && j + 1 < b && t[j + 1].K == TK.LP && (!Keywords.Contains(x.T) || x.Is("LEFT") || x.Is("RIGHT")))
            return Match(t, j + 1) + 1;
        return j + 1;
    }

    static bool IsOperatorUnit(List<Token> t, (int a, int b) u) => u.b - u.a == 1 && t[u.a].K == TK.Op;

    string Segment(List<Token> t, List<(int a, int b)> units)
    {
        // split at binary + and -
        var terms = new List<List<(int, int)>>(); var ops = new List<string>(); var cur = new List<(int, int)>();
        for (int k = 0; k < units.Count; k++)
        {
            var u = units[k];
            bool binary = IsOperatorUnit(t, u) && (t[u.a].T == "+" || t[u.a].T == "-") && cur.Count > 0 && !IsOperatorUnit(t, cur[^1]);
            if (binary) { terms.Add(cur); ops.Add(t[u.a].T); cur = new List<(int, int)>(); }
            else cur.Add(u);
        }
        terms.Add(cur);
        if (ops.Count == 0 || terms.All(x => x.All(u => t[u.Item1].K == TK.Num || IsOperatorUnit(t, u))))
            return Term(t, units);
        string acc = Term(t, terms[0]);
        for (int k = 0; k < ops.Count; k++)
            acc = (ops[k] == "+" ? "tsql_add(" : "tsql_sub(") + acc + ", " + Term(t, terms[k + 1]) + ")";
        return acc;
    }

    string Term(List<Token> t, List<(int, int)> units)
    {
        var sb = new StringBuilder();
        foreach (var u in units) Append(sb, Unit(t, u));
        return sb.ToString();
    }

    string Unit(List<Token> t, (int a, int b) u)
    {
        var x = t[u.a];
        if (u.b - u.a == 1) return Tok(t, u.a);
        if (x.K == TK.LP) return "(" + Range(t, u.a + 1, u.b - 1) + ")";
        if (x.Is("CASE")) return "CASE " + Range(t, u.a + 1, u.b - 1) + " END";
        return Function(t, u.a, u.a + 2, u.b - 1);
    }

    string Function(List<Token> t, int nameAt, int a, int b)
    {
        var name = t[nameAt];
        var args = SplitArgs(t, a, b);
        string Arg(int n) => n < args.Count ? Range(t, args[n].Item1, args[n].Item2) : "NULL";
        string Part(int n) => n < args.Count ? string.Concat(t.GetRange(args[n].Item1, args[n].Item2 - args[n].Item1).Select(x => x.T)).ToLowerInvariant() : "";
        switch (name.K == TK.Ident ? name.U : "")
        {
            case "ISNULL": return $"IFNULL({Arg(0)}, {Arg(1)})";
            // SYSDATETIME gives only millisecond precision here, unlike SQL Server's
            // 100-nanosecond datetime2.
            case "GETDATE": case "SYSDATETIME": case "CURRENT_TIMESTAMP": return NowExpr;
            case "GETUTCDATE": case "SYSUTCDATETIME": return "strftime('%Y-%m-%d %H:%M:%f','now')";
            case "LEN": return $"length(rtrim({Arg(0)}))";
            case "DATALENGTH": return $"length(CAST({Arg(0)} AS BLOB))";
            case "YEAR": return $"CAST(strftime('%Y', {Arg(0)}) AS INTEGER)";
            case "MONTH": return $"CAST(strftime('%m', {Arg(0)}) AS INTEGER)";
            case "DAY": return $"CAST(strftime('%d', {Arg(0)}) AS INTEGER)";
            case "DATEPART": return $"tsql_datepart('{Part(0)}', {Arg(1)})";
            case "DATENAME": return $"CAST(tsql_datepart('{Part(0)}', {Arg(1)}) AS TEXT)";
            case "DATEADD": return $"tsql_dateadd('{Part(0)}', {Arg(1)}, {Arg(2)})";
            case "DATEDIFF": return $"tsql_datediff('{Part(0)}', {Arg(1)}, {Arg(2)})";
            case "CONVERT":
                {
                    var ty = args.Count > 0 ? ParseTypeTokens(t, args[0].Item1, args[0].Item2) : null;
                    if (ty == null) throw new SqlError(243, "Type " + Part(0) + " is not a defined system type.");
                    return $"tsql_convert('{ty.Decl()}', {Arg(1)}, {(args.Count > 2 ? Arg(2) : "NULL")})";
                }
            case "CAST":
                {
                    int asAt = -1, dd = 0;
                    for (int i = a; i < b; i++) { if (t[i].K == TK.LP) dd++; else if (t[i].K == TK.RP) dd--; else if (dd == 0 && t[i].Is("AS")) asAt = i; }
                    if (asAt < 0) throw new SqlError(102, "Incorrect syntax near 'CAST'.");
                    var ty = ParseTypeTokens(t, asAt + 1, b) ?? throw new SqlError(243, "Type " + t[asAt + 1].T + " is not a defined system type.");
                    return $"tsql_convert('{ty.Decl()}', {Range(t, a, asAt)}, NULL)";
                }
            // The table argument of IDENT_CURRENT is dropped, so it gives the same value as
            // SCOPE_IDENTITY, whereas SQL Server returns the last identity of that table from any
            // session.
            case "SCOPE_IDENTITY": case "IDENT_CURRENT": return "tsql_scope_identity()";
            case "NEWID": return "upper(hex(randomblob(4))||'-'||hex(randomblob(2))||'-4'||substr(hex(randomblob(2)),2)||'-'||hex(randomblob(2))||'-'||hex(randomblob(6)))";
            // The optional object type argument of OBJECT_ID is dropped.
            case "OBJECT_ID": return $"tsql_object_id({Arg(0)})";
            case "CHARINDEX": return $"tsql_charindex({Arg(0)}, {Arg(1)}, {(args.Count > 2 ? Arg(2) : "1")})";
            case "SUBSTRING": return $"substr({Arg(0)}, {Arg(1)}, {Arg(2)})";
            case "LEFT": return $"substr({Arg(0)}, 1, {Arg(1)})";
            case "RIGHT": return $"tsql_right({Arg(0)}, {Arg(1)})";
            case "COUNT_BIG": return $"count({Range(t, a, b)})";
            case "ISNUMERIC": return $"tsql_isnumeric({Arg(0)})";
            // At most 200 spaces come back, while SQL Server's SPACE can give up to 8000.
            case "SPACE": return $"substr('{new string(' ', 200)}', 1, {Arg(0)})";
            // STR becomes a plain text cast, without SQL Server's default right-justified width of
            // 10 and rounding to whole numbers.
            case "STR": return $"CAST({Arg(0)} AS TEXT)";
        }
        return Tok(t, nameAt) + "(" + Range(t, a, b) + ")";
    }

    string Tok(List<Token> t, int i)
    {
        var x = t[i];
        switch (x.K)
        {
            case TK.Ident:
                if (x.Temp) return Quote(x.T);
                if (x.Is("CURRENT_TIMESTAMP")) return NowExpr;
                return x.T;
            case TK.QIdent: return Quote(x.T);
            case TK.Str: return "'" + x.T.Replace("'", "''") + "'";
            case TK.Num: return x.T;
            case TK.Blob: return "X'" + (x.T.Length % 2 == 1 ? "0" : "") + x.T + "'";
            case TK.Var:
                switch (x.U)
                {
                    case "@@IDENTITY": return "tsql_scope_identity()";
                    case "@@ROWCOUNT": return "tsql_rowcount()";
                    case "@@TRANCOUNT": return "tsql_trancount()";
                    // @@ERROR is always 0 and @@SPID always 1, while SQL Server gives the last
                    // error number and the session's own id.
                    case "@@ERROR": return "0";
                    case "@@VERSION": return "'Microsoft SQL Server (stand-in on SQLite)'";
                    case "@@SPID": return "1";
                }
                var tv = ctx.TableVariable(x.T);
                if (tv != null) return Quote(tv);
                return x.T;
            case TK.Op:
                return x.T switch { "!<" => ">=", "!>" => "<=", _ => x.T };
            default: return x.T;
        }
    }

    public static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

    // ================================================================ DDL

    /// <summary>CREATE TABLE name (...) or DECLARE @t TABLE (...): returns the SQLite statement(s).</summary>
    public List<string> CreateTable(string sqliteName, bool temp, List<Token> t, int lp, List<(string col, SqlType type)> columns)
    {
        int rp = Match(t, lp);
        var defs = SplitArgs(t, lp + 1, rp);
        var colSql = new List<string>(); var cons = new List<string>();
        string identityCol = null; long seed = 1;
        var pkCols = new List<string>();
        foreach (var (a, b) in defs)
        {
            int i = a;
            if (i >= b) continue;
            string consName = null;
            if (t[i].Is("CONSTRAINT")) { consName = t[i + 1].T; i += 2; }
            if (t[i].Is("PRIMARY") || t[i].Is("UNIQUE") || t[i].Is("FOREIGN") || t[i].Is("CHECK") || t[i].Is("INDEX"))
            {
                bool pk = t[i].Is("PRIMARY");
                // CHECK constraints and table-level indexes are dropped, so SQL Server's check
                // rules are not enforced here. A column-level CHECK is skipped the same way below.
                if (t[i].Is("CHECK") || t[i].Is("INDEX")) continue;
                int plp = i; while (plp < b && t[plp].K != TK.LP) plp++;
                if (plp >= b) continue;
                int prp = Match(t, plp);
                var cols = SplitArgs(t, plp + 1, prp).Select(c => Quote(t[c.Item1].T)).ToList();
                if (pk) { pkCols = SplitArgs(t, plp + 1, prp).Select(c => t[c.Item1].T).ToList(); cons.Add("PRIMARY KEY (" + string.Join(", ", cols) + ")"); continue; }
                if (t[i].Is("UNIQUE")) { cons.Add("UNIQUE (" + string.Join(", ", cols) + ")"); continue; }
                // FOREIGN KEY (cols) REFERENCES t (cols) [ON DELETE ...]
                int r = prp + 1;
                if (r < b && t[r].Is("REFERENCES")) cons.Add("FOREIGN KEY (" + string.Join(", ", cols) + ") " + References(t, r, b));
                continue;
            }
            // column: name type [(args)] options
            string name = t[i].T; i++;
            SqlType type = null; int tb = i;
            if (i < b && t[i].IsName && !Keywords.Contains(t[i].T) && !t[i].Is("IDENTITY"))
            {
                tb = i + 1;
                if (tb < b && t[tb].K == TK.LP) tb = Match(t, tb) + 1;
                type = ParseTypeTokens(t, i, tb) ?? throw new SqlError(2715, $"Column, parameter, or variable #{colSql.Count + 1}: Cannot find data type {t[i].T}.");
                i = tb;
            }
            else if (i < b && t[i].Is("AS")) { throw new SqlError(50000, "Computed columns are not supported by this stand-in."); }
            // A column with no data type becomes int here, where SQL Server rejects the
            // definition.
            type ??= SqlType.Int;
            columns?.Add((name, type));
            var sb = new StringBuilder(Quote(name));
            bool identity = false, notNull = false, pkHere = false; string def = null, refs = null; bool unique = false;
            while (i < b)
            {
                var x = t[i];
                if (x.Is("IDENTITY"))
                {
                    identity = true; i++;
                    // Only the seed of IDENTITY(seed, increment) is read. The increment is
                    // ignored, and the column becomes SQLite's integer rowid whatever type was
                    // declared.
                    if (i < b && t[i].K == TK.LP) { var ar = SplitArgs(t, i + 1, Match(t, i)); if (ar.Count > 0) long.TryParse(t[ar[0].Item1].T, out seed); i = Match(t, i) + 1; }
                }
                else if (x.Is("NOT") && i + 1 < b && t[i + 1].Is("NULL")) { notNull = true; i += 2; }
                else if (x.Is("NULL")) i++;
                else if (x.Is("PRIMARY")) { pkHere = true; i += 2; }
                else if (x.Is("UNIQUE")) { unique = true; i++; }
                else if (x.Is("CLUSTERED") || x.Is("NONCLUSTERED") || x.Is("ROWGUIDCOL") || x.Is("SPARSE") || x.Is("ASC") || x.Is("DESC")) i++;
                else if (x.Is("CONSTRAINT")) i += 2;
                else if (x.Is("COLLATE")) i += 2;
                else if (x.Is("DEFAULT"))
                {
                    int e = i + 1;
                    if (e < b && t[e].K == TK.LP) e = Match(t, e) + 1;
                    else { if (e < b && (t[e].IsOp("-") || t[e].IsOp("+"))) e++; e = UnitEnd(t, e, b); }
                    def = Range(t, i + 1, e); i = e;
                }
                else if (x.Is("REFERENCES") || x.Is("FOREIGN"))
                {
                    if (x.Is("FOREIGN")) i += 2;
                    int e = i + 1;
                    while (e < b && !t[e].Is("CONSTRAINT") && !t[e].Is("DEFAULT") && !(t[e].Is("NOT") && !(e + 1 < b && t[e + 1].Is("FOR"))) && !(t[e].Is("NULL") && !t[e - 1].Is("SET"))) e++;
                    refs = References(t, i, e); i = e;
                }
                else if (x.Is("CHECK")) { i = Match(t, i + 1) + 1; }
                else throw new SqlError(102, "Incorrect syntax near '" + x.T + "'.");
            }
            if (identity)
            {
                identityCol = name;
                sb.Append(" INTEGER PRIMARY KEY AUTOINCREMENT");
            }
            else
            {
                sb.Append(' ').Append(type.Decl());
                if (type.IsText) sb.Append(" COLLATE NOCASE");
                if (pkHere) { sb.Append(" PRIMARY KEY"); pkCols = new List<string> { name }; }
                if (notNull) sb.Append(" NOT NULL");
                if (unique) sb.Append(" UNIQUE");
            }
            if (def != null) sb.Append(" DEFAULT (").Append(def).Append(')');
            if (refs != null) sb.Append(' ').Append(refs);
            colSql.Add(sb.ToString());
        }
        if (identityCol != null)
        {
            // the IDENTITY column is SQLite's rowid; a PRIMARY KEY on it alone is already there, any other becomes UNIQUE
            for (int k = 0; k < cons.Count; k++)
                if (cons[k].StartsWith("PRIMARY KEY"))
                {
                    if (pkCols.Count == 1 && pkCols[0].Equals(identityCol, StringComparison.OrdinalIgnoreCase)) cons.RemoveAt(k--);
                    else cons[k] = "UNIQUE" + cons[k].Substring("PRIMARY KEY".Length);
                }
        }
        var list = new List<string> { $"CREATE {(temp ? "TEMP " : "")}TABLE {Quote(sqliteName)} ({string.Join(", ", colSql.Concat(cons))})" };
        if (identityCol != null && seed != 1)
            list.Add($"INSERT INTO {(temp ? "temp." : "")}sqlite_sequence (name, seq) VALUES ('{sqliteName.Replace("'", "''")}', {seed - 1})");
        return list;
    }

    public string References(List<Token> t, int i, int b)
    {
        // REFERENCES table [(cols)] [ON DELETE|UPDATE CASCADE|SET NULL|NO ACTION]
        int k = i + 1;
        var sb = new StringBuilder("REFERENCES ");
        var n = Normalize(t.GetRange(k, b - k));
        int j = 0;
        sb.Append(Quote(n[j].T)); j++;
        if (j < n.Count && n[j].K == TK.LP) { int m = Match(n, j); sb.Append(" (" + string.Join(", ", SplitArgs(n, j + 1, m).Select(c => Quote(n[c.Item1].T))) + ")"); j = m + 1; }
        for (; j < n.Count; j++)
        {
            if (n[j].Is("NOT") && j + 2 < n.Count && n[j + 1].Is("FOR")) { j += 2; continue; }
            sb.Append(' ').Append(n[j].T.ToUpperInvariant());
        }
        return sb.ToString();
    }
}
