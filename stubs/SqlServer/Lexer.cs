// Stand-in for Microsoft SQL Server for this project (not SQL Server code): written from the public TDS
// description and from the project's own callers. This file: the T-SQL tokenizer and the statement parser
// that splits a batch (statements written one after another, with or without semicolons) into a tree of
// statements (blocks, IF/ELSE, WHILE, simple statements).
using System.Text;

namespace SqlServerStub;

public enum TK { Ident, QIdent, Var, Str, Num, Blob, Op, LP, RP, Comma, Semi, Dot }

public sealed class Token
{
    public TK K; public string T; public int Pos, End;
    public bool Temp;      // #temp table name
    public Token(TK k, string t, int pos, int end) { K = k; T = t; Pos = pos; End = end; }
    public string U => T.ToUpperInvariant();
    public bool Is(string word) => K == TK.Ident && string.Equals(T, word, StringComparison.OrdinalIgnoreCase);
    public bool IsOp(string op) => K == TK.Op && T == op;
    public bool IsName => K == TK.Ident || K == TK.QIdent;
    public override string ToString() => T;
}

public sealed class SqlError : Exception
{
    public int Number; public byte Class;
    public SqlError(int number, string message, byte cls = 16) : base(message) { Number = number; Class = cls; }
}

public static class Lexer
{
    public static List<Token> Lex(string s)
    {
        var list = new List<Token>();
        int i = 0, n = s.Length;
        while (i < n)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
            // An unclosed block comment here silently runs to the end of the batch, unlike SQL
            // Server, which fails with a missing end comment mark error.
            if (c == '/' && i + 1 < n && s[i + 1] == '*')
            {
                int depth = 0;
                while (i < n)
                {
                    if (s[i] == '/' && i + 1 < n && s[i + 1] == '*') { depth++; i += 2; }
                    else if (s[i] == '*' && i + 1 < n && s[i + 1] == '/') { depth--; i += 2; if (depth == 0) break; }
                    else i++;
                }
                continue;
            }
            int start = i;
            if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
            if (c == '\'')
            {
                var sb = new StringBuilder(); i++;
                while (true)
                {
                    if (i >= n) throw new SqlError(105, "Unclosed quotation mark after the character string '" + sb + "'.");
                    if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                list.Add(new Token(TK.Str, sb.ToString(), start, i)); continue;
            }
            // A double quote always delimits an identifier in this stub, whereas SQL Server reads
            // it as a string literal when QUOTED_IDENTIFIER is OFF, a setting the session here
            // ignores.
            if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"'; var sb = new StringBuilder(); i++;
                while (true)
                {
                    if (i >= n) throw new SqlError(105, "Unclosed quotation mark after the identifier '" + sb + "'.");
                    if (s[i] == close) { if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                var t = new Token(TK.QIdent, sb.ToString(), start, i);
                if (t.T.StartsWith("#")) t.Temp = true;
                list.Add(t); continue;
            }
            if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
            {
                i += 2; while (i < n && Uri.IsHexDigit(s[i])) i++;
                list.Add(new Token(TK.Blob, s.Substring(start + 2, i - start - 2), start, i)); continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || ((s[i + 1] == '-' || s[i + 1] == '+') && i + 2 < n && char.IsDigit(s[i + 2]))))
                { i += 2; while (i < n && char.IsDigit(s[i])) i++; }
                list.Add(new Token(TK.Num, s.Substring(start, i - start), start, i)); continue;
            }
            if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
            {
                i++;
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                string w = s.Substring(start, i - start);
                var t = new Token(c == '@' ? TK.Var : TK.Ident, w, start, i);
                if (c == '#') t.Temp = true;
                list.Add(t); continue;
            }
            i++;
            switch (c)
            {
                case '(': list.Add(new Token(TK.LP, "(", start, i)); break;
                case ')': list.Add(new Token(TK.RP, ")", start, i)); break;
                case ',': list.Add(new Token(TK.Comma, ",", start, i)); break;
                case ';': list.Add(new Token(TK.Semi, ";", start, i)); break;
                case '.': list.Add(new Token(TK.Dot, ".", start, i)); break;
                default:
                    string op = c.ToString();
                    if (i < n)
                    {
                        string two = op + s[i];
                        if (two is "<>" or "!=" or "<=" or ">=" or "!<" or "!>" or "+=" or "-=" or "*=" or "/=" or "||") { op = two; i++; }
                    }
                    if (!"=<>!+-*/%&|^~:<>=".Contains(op[0])) throw new SqlError(102, "Incorrect syntax near '" + op + "'.");
                    list.Add(new Token(TK.Op, op, start, i)); break;
            }
        }
        return list;
    }

    /// <summary>Splits a script into batches at lines holding only GO.</summary>
    public static List<string> SplitGo(string script)
    {
        var batches = new List<string>(); var sb = new StringBuilder();
        foreach (var line in script.Replace("\r\n", "\n").Split('\n'))
        {
            // Only a bare GO splits, so a line such as "GO 5" stays in the batch text as a
            // statement, whereas sqlcmd and SSMS take the number as a repeat count.
            if (line.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase)) { batches.Add(sb.ToString()); sb.Clear(); }
            else sb.Append(line).Append('\n');
        }
        if (sb.ToString().Trim().Length > 0) batches.Add(sb.ToString());
        return batches.Where(b => b.Trim().Length > 0).ToList();
    }
}

// ---------------------------------------------------------------- statement tree

public abstract class Stmt { }
public sealed class BlockStmt : Stmt { public List<Stmt> Body = new(); }
public sealed class IfStmt : Stmt { public List<Token> Cond; public Stmt Then, Else; }
public sealed class WhileStmt : Stmt { public List<Token> Cond; public Stmt Body; }
public sealed class SimpleStmt : Stmt
{
    public string Kind;           // first keyword: SELECT, INSERT, ..., or WITH
    public List<Token> Toks;
    public string Source;         // original text (for CREATE PROCEDURE bodies and logs)
    public override string ToString() => Source;
}

public sealed class Parser
{
    /// <summary>
    /// A statement that starts with a word not in this set, such as MERGE, GOTO, WAITFOR, SAVE,
    /// OPEN or FETCH, fails with error 102 here, though SQL Server runs it.
    /// </summary>
    static readonly HashSet<string> Starts = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT","INSERT","UPDATE","DELETE","DECLARE","SET","EXEC","EXECUTE","CREATE","DROP","ALTER","TRUNCATE",
        "IF","ELSE","BEGIN","END","WHILE","RETURN","PRINT","WITH","COMMIT","ROLLBACK","USE","BREAK","CONTINUE","RAISERROR","THROW"
    };
    readonly List<Token> t; readonly string src; int p;
    public Parser(string source) { src = source; t = Lexer.Lex(source); }

    public List<Stmt> ParseAll()
    {
        var list = new List<Stmt>();
        while (true)
        {
            while (p < t.Count && t[p].K == TK.Semi) p++;
            if (p >= t.Count) break;
            list.Add(ParseStatement());
        }
        return list;
    }

    Token Peek(int k = 0) => p + k < t.Count ? t[p + k] : null;

    Stmt ParseStatement()
    {
        while (Peek() != null && Peek().K == TK.Semi) p++;
        var tok = Peek();
        if (tok == null) throw new SqlError(102, "Incorrect syntax near the end of the batch.");
        if (tok.K != TK.Ident) throw new SqlError(102, "Incorrect syntax near '" + tok.T + "'.");
        switch (tok.U)
        {
            case "BEGIN":
                {
                    var nx = Peek(1);
                    if (nx != null && (nx.Is("TRAN") || nx.Is("TRANSACTION"))) return Simple(p, SkipTranName(p + 2), "BEGIN TRAN");
                    if (nx != null && nx.Is("TRY")) throw new SqlError(102, "BEGIN TRY is not supported by this stand-in.");
                    p++;
                    var block = new BlockStmt();
                    while (true)
                    {
                        while (Peek() != null && Peek().K == TK.Semi) p++;
                        if (Peek() == null) throw new SqlError(102, "Incorrect syntax near the end of the batch: BEGIN without END.");
                        if (Peek().Is("END")) { p++; break; }
                        block.Body.Add(ParseStatement());
                    }
                    return block;
                }
            case "IF":
                {
                    p++; int a = p; int e = ScanCondition();
                    var st = new IfStmt { Cond = t.GetRange(a, e - a) };
                    p = e; st.Then = ParseStatement();
                    while (Peek() != null && Peek().K == TK.Semi) p++;
                    if (Peek() != null && Peek().Is("ELSE")) { p++; st.Else = ParseStatement(); }
                    return st;
                }
            case "WHILE":
                {
                    p++; int a = p; int e = ScanCondition();
                    var st = new WhileStmt { Cond = t.GetRange(a, e - a) };
                    p = e; st.Body = ParseStatement();
                    return st;
                }
            case "COMMIT":
            case "ROLLBACK":
                return Simple(p, SkipTranName(p + 1), tok.U);
            case "CREATE":
            case "ALTER":
                {
                    int k = p + 1;
                    if (Peek(1) != null && Peek(1).Is("OR") && Peek(2) != null && Peek(2).Is("ALTER")) k = p + 3;
                    if (k < t.Count && (t[k].Is("PROC") || t[k].Is("PROCEDURE") || t[k].Is("VIEW") || t[k].Is("FUNCTION") || t[k].Is("TRIGGER")))
                        return Simple(p, t.Count, tok.U);   // the rest of the batch belongs to it, as in SQL Server
                    break;
                }
        }
        if (!Starts.Contains(tok.T)) throw new SqlError(102, "Incorrect syntax near '" + tok.T + "'.");
        return Simple(p, ScanEnd(p), tok.U);
    }

    int SkipTranName(int k)
    {
        if (k < t.Count && (t[k].Is("TRAN") || t[k].Is("TRANSACTION") || t[k].Is("WORK"))) k++;
        if (k < t.Count && (t[k].K == TK.Var || (t[k].K == TK.Ident && !Starts.Contains(t[k].T)))) k++;
        return k;
    }

    SimpleStmt Simple(int a, int e, string kind)
    {
        p = e;
        var toks = t.GetRange(a, e - a);
        while (toks.Count > 0 && toks[^1].K == TK.Semi) toks.RemoveAt(toks.Count - 1);
        string source = toks.Count == 0 ? "" : src.Substring(toks[0].Pos, toks[^1].End - toks[0].Pos);
        return new SimpleStmt { Kind = kind, Toks = toks, Source = source };
    }

    /// <summary>End of an IF/WHILE condition: the first statement keyword at depth 0.</summary>
    int ScanCondition()
    {
        int depth = 0, i = p, caseDepth = 0;
        for (; i < t.Count; i++)
        {
            var x = t[i];
            if (x.K == TK.LP) depth++;
            else if (x.K == TK.RP) depth--;
            else if (depth == 0 && x.Is("CASE")) caseDepth++;
            else if (depth == 0 && x.Is("END") && caseDepth > 0) caseDepth--;
            else if (depth == 0 && caseDepth == 0 && x.K == TK.Ident && Starts.Contains(x.T) && i > p) return i;
        }
        throw new SqlError(102, "Incorrect syntax near the end of the batch: IF without a statement.");
    }

    /// <summary>End of a simple statement: where the next statement starts at depth 0.</summary>
    int ScanEnd(int a)
    {
        string kind = t[a].U;
        bool seenSource = false, seenSet = false;
        int depth = 0, caseDepth = 0;
        for (int i = a + 1; i < t.Count; i++)
        {
            var x = t[i];
            if (x.K == TK.LP) { depth++; continue; }
            if (x.K == TK.RP) { depth--; if (depth < 0) throw new SqlError(102, "Incorrect syntax near ')'."); continue; }
            if (depth > 0) continue;
            if (x.K == TK.Semi) return i + 1;
            if (x.K != TK.Ident) continue;
            string u = x.U;
            if (u == "CASE") { caseDepth++; continue; }
            if (u == "END" && caseDepth > 0) { caseDepth--; continue; }
            if (u == "ELSE" && caseDepth > 0) continue;
            if (u == "VALUES" && kind == "INSERT") { seenSource = true; continue; }
            if (!Starts.Contains(u)) continue;
            var prev = t[i - 1];
            switch (u)
            {
                case "SELECT":
                    if (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT")) continue;
                    if (kind == "INSERT" && !seenSource) { seenSource = true; continue; }
                    if (kind == "WITH") { kind = "SELECT"; continue; }
                    if (kind == "CREATE" || kind == "ALTER") continue;     // CREATE VIEW/TABLE AS SELECT
                    return i;
                case "INSERT":
                case "UPDATE":
                case "DELETE":
                    if (prev.Is("ON")) continue;
                    if (kind == "WITH") { kind = u; continue; }
                    return i;
                case "SET":
                    if (kind == "UPDATE" && !seenSet) { seenSet = true; continue; }
                    if (prev.Is("DELETE") || prev.Is("UPDATE")) continue;          // ON DELETE SET NULL
                    return i;
                case "WITH":
                    if (IsCteStart(i)) return i;
                    continue;
                case "EXEC":
                case "EXECUTE":
                    if (kind == "INSERT" && !seenSource) { seenSource = true; continue; }
                    return i;
                default:
                    return i;
            }
        }
        return t.Count;
    }

    bool IsCteStart(int i)
    {
        // WITH name AS (   or   WITH name (cols) AS (
        if (i + 2 >= t.Count || !t[i + 1].IsName) return false;
        if (t[i + 2].Is("AS")) return true;
        if (t[i + 2].K == TK.LP)
        {
            int d = 0, k = i + 2;
            for (; k < t.Count; k++) { if (t[k].K == TK.LP) d++; else if (t[k].K == TK.RP && --d == 0) break; }
            return k + 1 < t.Count && t[k + 1].Is("AS");
        }
        return false;
    }
}
