// Stand-in for Microsoft SQL Server for this project (not SQL Server code): written from the public TDS
// description and from the project's own callers. This file: the SQL Server data types the project uses,
// how they are kept in SQLite (datetime as text 'yyyy-MM-dd HH:mm:ss.fff', bit as 0/1, decimal as real)
// and the conversions between them (CAST/CONVERT, typed variables and parameters).
using System.Globalization;
using System.Text.RegularExpressions;

namespace SqlServerStub;

public enum SK { Int, BigInt, SmallInt, TinyInt, Bit, DateTime, Decimal, Float, NVarChar, Binary, Guid }

public sealed class SqlType
{
    public SK Kind; public int Length = -1; public byte Precision = 18, Scale = 0;
    public SqlType(SK k) { Kind = k; }
    public static readonly SqlType Int = new(SK.Int), BigInt = new(SK.BigInt), Bit = new(SK.Bit), DateTime = new(SK.DateTime),
        Float = new(SK.Float), Text = new(SK.NVarChar), Binary = new(SK.Binary), Guid = new(SK.Guid),
        Identity = new(SK.Decimal) { Precision = 38, Scale = 0 };
    public bool IsText => Kind == SK.NVarChar;

    public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
    static readonly Regex DateLike = new(@"^\d{4}-\d{2}-\d{2}([ T]\d{2}:\d{2}(:\d{2}(\.\d{1,7})?)?)?$", RegexOptions.Compiled);
    public static bool LooksLikeDate(string s) => s != null && DateLike.IsMatch(s);

    /// <summary>Parses a T-SQL type name (or a SQLite declared type written by this stand-in).</summary>
    public static SqlType Parse(string name, string a1 = null, string a2 = null)
    {
        name = name.Trim().ToUpperInvariant();
        int? n1 = a1 == null ? null : a1.Trim().ToUpperInvariant() == "MAX" ? -1 : int.TryParse(a1.Trim(), out var x1) ? x1 : null;
        int? n2 = a2 == null ? null : int.TryParse(a2.Trim(), out var x2) ? x2 : null;
        switch (name)
        {
            case "INT": case "INTEGER": return Int;
            case "BIGINT": return BigInt;
            case "SMALLINT": return new SqlType(SK.SmallInt);
            case "TINYINT": return new SqlType(SK.TinyInt);
            case "BIT": case "BOOLEAN": return Bit;
            // DATE, TIME, DATETIME2, SMALLDATETIME and DATETIMEOFFSET all become the one DateTime
            // kind in this stub. SQL Server keeps them as distinct types, with their own ranges
            // and precision, and TIME carries no date part.
            case "DATETIME": case "DATETIME2": case "SMALLDATETIME": case "DATE": case "DATETIMEOFFSET": case "TIME": return DateTime;
            case "DECIMAL": case "NUMERIC": case "DEC":
                return new SqlType(SK.Decimal) { Precision = (byte)Math.Clamp(n1 ?? 18, 1, 38), Scale = (byte)Math.Clamp(n2 ?? 0, 0, 38) };
            case "MONEY": return new SqlType(SK.Decimal) { Precision = 19, Scale = 4 };
            case "SMALLMONEY": return new SqlType(SK.Decimal) { Precision = 10, Scale = 4 };
            case "FLOAT": case "REAL": case "DOUBLE": return Float;
            case "NVARCHAR": case "VARCHAR": case "NCHAR": case "CHAR": case "CHARACTER":
                // A character type given without a length always gets 30 here. SQL Server uses 30
                // only in CAST and CONVERT, and uses 1 in declarations.
                return new SqlType(SK.NVarChar) { Length = n1 ?? (a1 == null ? 30 : -1) };
            case "NTEXT": case "TEXT": case "XML": case "SQL_VARIANT": case "CLOB": return new SqlType(SK.NVarChar) { Length = -1 };
            case "SYSNAME": return new SqlType(SK.NVarChar) { Length = 128 };
            case "VARBINARY": case "BINARY": case "IMAGE": case "BLOB": case "ROWVERSION": case "TIMESTAMP":
                return new SqlType(SK.Binary) { Length = n1 ?? -1 };
            case "UNIQUEIDENTIFIER": return Guid;
            default: return null;
        }
    }

    /// <summary>Reads a declared type as SQLite reports it, e.g. "NVARCHAR(50)" or "DECIMAL(10,2)".</summary>
    public static SqlType FromDecl(string decl)
    {
        if (string.IsNullOrWhiteSpace(decl)) return null;
        var m = Regex.Match(decl, @"^\s*([A-Za-z_ ]+?)\s*(\(\s*([^,\)]+)\s*(,\s*([^\)]+))?\))?\s*$");
        if (!m.Success) return null;
        return Parse(m.Groups[1].Value, m.Groups[3].Success ? m.Groups[3].Value : null, m.Groups[5].Success ? m.Groups[5].Value : null);
    }

    /// <summary>The type name written into SQLite DDL (kept close to T-SQL so that declared types read back).</summary>
    public string Decl() => Kind switch
    {
        SK.Int => "INT", SK.BigInt => "BIGINT", SK.SmallInt => "SMALLINT", SK.TinyInt => "TINYINT", SK.Bit => "BIT",
        SK.DateTime => "DATETIME", SK.Decimal => $"DECIMAL({Precision},{Scale})", SK.Float => "FLOAT",
        SK.NVarChar => $"NVARCHAR({Length})", SK.Binary => $"VARBINARY({Length})", SK.Guid => "UNIQUEIDENTIFIER", _ => ""
    };

    public override string ToString() => Decl();

    // ------------------------------------------------------------ conversions to SQLite storage values

    public static string FormatDate(DateTime d) => d.ToString(DateFormat, Inv);

    public static DateTime? ParseDate(object v)
    {
        switch (v)
        {
            case null: return null;
            case DateTime d: return d;
            case long l: return new DateTime(1900, 1, 1).AddDays(l);
            case double db: return new DateTime(1900, 1, 1).AddDays(db);
            case string s:
                s = s.Trim();
                string[] fmts = { "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.FFFFFFF",
                                  "yyyy-MM-ddTHH:mm:ss", "yyyyMMdd", "MM/dd/yyyy", "M/d/yyyy", "MM/dd/yyyy HH:mm:ss", "M/d/yyyy h:mm:ss tt", "yyyyMMdd HH:mm:ss" };
                if (System.DateTime.TryParseExact(s, fmts, Inv, DateTimeStyles.AllowWhiteSpaces, out var r)) return r;
                if (System.DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces, out r)) return r;
                return null;
            default: return null;
        }
    }

    static SqlError ConvFail(object v, SqlType t) =>
        new(245, $"Conversion failed when converting the value '{v}' to data type {t.Decl().ToLowerInvariant()}.");

    /// <summary>Converts a value to the storage form of this type (long, double, string, byte[] or null).</summary>
    public object Coerce(object v, bool truncate = true)
    {
        if (v == null || v is DBNull) return null;
        switch (Kind)
        {
            case SK.Int: case SK.BigInt: case SK.SmallInt: case SK.TinyInt:
                switch (v)
                {
                    case long l: return l;
                    case int i: return (long)i;
                    case bool b: return b ? 1L : 0L;
                    case double d: return (long)Math.Truncate(d);
                    case decimal m: return (long)Math.Truncate(m);
                    case string s:
                        if (long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out var li)) return li;
                        // A string such as '1.5' is truncated for BIGINT, SMALLINT and TINYINT but
                        // rejected for INT, whereas SQL Server rejects it for every integer type.
                        // No range check is made for SMALLINT or TINYINT, where SQL Server raises
                        // an arithmetic overflow error.
                        if (double.TryParse(s.Trim(), NumberStyles.Float, Inv, out var dd) && Kind != SK.Int) return (long)Math.Truncate(dd);
                        throw ConvFail(v, this);
                    default: return System.Convert.ToInt64(v, Inv);
                }
            case SK.Bit:
                switch (v)
                {
                    case bool b: return b ? 1L : 0L;
                    case long l: return l != 0 ? 1L : 0L;
                    case double d: return d != 0 ? 1L : 0L;
                    case string s:
                        s = s.Trim();
                        if (s.Equals("true", StringComparison.OrdinalIgnoreCase)) return 1L;
                        if (s.Equals("false", StringComparison.OrdinalIgnoreCase)) return 0L;
                        if (double.TryParse(s, NumberStyles.Float, Inv, out var bd)) return bd != 0 ? 1L : 0L;
                        throw ConvFail(v, this);
                    default: return System.Convert.ToBoolean(v, Inv) ? 1L : 0L;
                }
            case SK.DateTime:
                {
                    if (v is byte[]) throw ConvFail("(binary)", this);
                    var d = ParseDate(v);
                    if (d == null) throw new SqlError(241, $"Conversion failed when converting date and/or time from character string.");
                    return FormatDate(d.Value);
                }
            case SK.Decimal: case SK.Float:
                switch (v)
                {
                    case long l: return Kind == SK.Decimal && Scale == 0 ? l : (object)(double)l;
                    // Decimal values are only rounded to Scale and stored as double. Precision is
                    // never checked, so a value too large for DECIMAL(p,s) passes here, while SQL
                    // Server raises an arithmetic overflow error.
                    case double d: return Kind == SK.Decimal ? Math.Round(d, Scale) : d;
                    case decimal m: return (double)m;
                    case bool b: return b ? 1.0 : 0.0;
                    case string s:
                        if (double.TryParse(s.Trim(), NumberStyles.Float, Inv, out var sd)) return Kind == SK.Decimal ? Math.Round(sd, Scale) : sd;
                        throw ConvFail(v, this);
                    default: return System.Convert.ToDouble(v, Inv);
                }
            case SK.NVarChar:
                {
                    string s = v switch
                    {
                        string x => x, long l => l.ToString(Inv), double d => d.ToString("0.0###############", Inv).TrimEnd('0').TrimEnd('.'),
                        byte[] b => System.Text.Encoding.UTF8.GetString(b), bool b => b ? "1" : "0", DateTime dt => FormatDate(dt),
                        _ => System.Convert.ToString(v, Inv)
                    };
                    if (truncate && Length > 0 && s.Length > Length) s = s.Substring(0, Length);
                    return s;
                }
            case SK.Binary:
                return v switch { byte[] b => b, string s => System.Text.Encoding.UTF8.GetBytes(s), long l => BitConverter.GetBytes(l).Reverse().ToArray(), _ => throw ConvFail(v, this) };
            case SK.Guid:
                return v switch { byte[] b when b.Length == 16 => new Guid(b).ToString().ToUpperInvariant(), string s => System.Guid.TryParse(s, out var g) ? g.ToString().ToUpperInvariant() : throw ConvFail(v, this), _ => throw ConvFail(v, this) };
        }
        return v;
    }

    /// <summary>CONVERT(type, value, style): formats datetimes as the styles the project uses.</summary>
    public object Convert(object v, int? style)
    {
        if (v == null) return null;
        if (IsText && v is string s && style != null && LooksLikeDate(s))
        {
            var d = ParseDate(s).Value;
            string f = style.Value switch
            {
                1 => "MM/dd/yy", 101 => "MM/dd/yyyy", 3 => "dd/MM/yy", 103 => "dd/MM/yyyy", 10 => "MM-dd-yy", 110 => "MM-dd-yyyy",
                12 => "yyMMdd", 112 => "yyyyMMdd", 23 => "yyyy-MM-dd", 8 or 108 => "HH:mm:ss", 20 or 120 => "yyyy-MM-dd HH:mm:ss",
                21 or 121 => "yyyy-MM-dd HH:mm:ss.fff", 126 => "yyyy-MM-ddTHH:mm:ss.fff", 111 => "yyyy/MM/dd", 102 => "yyyy.MM.dd",
                _ => "MMM d yyyy h:mmtt"
            };
            return Coerce(d.ToString(f, Inv));
        }
        if (Kind == SK.DateTime && v is string ds && (style is 101 or 1) && System.DateTime.TryParseExact(ds.Trim(), new[] { "MM/dd/yyyy", "M/d/yyyy" }, Inv, DateTimeStyles.None, out var dd))
            return FormatDate(dd);
        return Coerce(v);
    }

    /// <summary>A sensible type for a column that has no declared type, from the values seen.</summary>
    public static SqlType FromValues(IEnumerable<object> values)
    {
        bool anyInt = false, anyReal = false, anyText = false, anyBlob = false, big = false; int maxLen = 0;
        foreach (var v in values)
        {
            switch (v)
            {
                case null: break;
                case long l: anyInt = true; if (l > int.MaxValue || l < int.MinValue) big = true; break;
                case double: anyReal = true; break;
                case string s: anyText = true; maxLen = Math.Max(maxLen, s.Length); break;
                case byte[]: anyBlob = true; break;
            }
        }
        if (anyBlob) return Binary;
        if (anyText) return new SqlType(SK.NVarChar) { Length = maxLen > 4000 ? -1 : 4000 };
        if (anyReal) return Float;
        if (anyInt) return big ? BigInt : Int;
        return Int;
    }
}
