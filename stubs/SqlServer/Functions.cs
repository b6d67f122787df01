// Stand-in for Microsoft SQL Server for this project (not SQL Server code): written from the public TDS
// description and from the project's own callers. This file: T-SQL functions and operators that SQLite has no
// direct form for, registered on each SQLite connection: '+' and '-' (string joining or date arithmetic decided
// by the values, as SQL Server decides it by their types), CONVERT/CAST, DATEADD/DATEDIFF/DATEPART,
// SCOPE_IDENTITY(), @@ROWCOUNT, NEWID(), OBJECT_ID(), CHARINDEX, RIGHT.
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStub;

public static class Functions
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static void Register(SqliteConnection c, Session s)
    {
        c.CreateFunction<object, object, object>("tsql_add", (a, b) => Add(N(a), N(b), +1), true);
        c.CreateFunction<object, object, object>("tsql_sub", (a, b) => Add(N(a), N(b), -1), true);
        c.CreateFunction<string, object, object, object>("tsql_convert", (t, v, style) =>
            SqlType.FromDecl(t).Convert(N(v), N(style) is long l ? (int)l : N(style) is string st && int.TryParse(st, out var si) ? si : null), true);
        c.CreateFunction<string, object, object, object>("tsql_dateadd", (p, n, d) => DateAdd(p, N(n), N(d)), true);
        c.CreateFunction<string, object, object, object>("tsql_datediff", (p, a, b) => DateDiff(p, N(a), N(b)), true);
        c.CreateFunction<string, object, object>("tsql_datepart", (p, d) => DatePart(p, N(d)), true);
        c.CreateFunction("tsql_scope_identity", () => s.ScopeIdentity);
        c.CreateFunction("tsql_rowcount", () => s.RowCount);
        c.CreateFunction("tsql_trancount", () => (long)s.TranCount);
        // Always gives null, whatever the arguments, whereas SQL Server returns the requested
        // property of a registered assembly.
        c.CreateFunction<object, object, object>("ASSEMBLYPROPERTY", (a, b) => null);
        // Gives 1 for every object that exists, not the object's own id as SQL Server does, so its
        // results cannot tell two objects apart.
        c.CreateFunction<object, object>("tsql_object_id", n => N(n) is string name && s.ObjectExists(name) ? 1L : null);
        c.CreateFunction<object, object, object, object>("tsql_charindex", (a, b, st) =>
        {
            if (N(a) is not object x || N(b) is not object y) return null;
            string needle = Str(x), hay = Str(y); int start = Math.Max(1, (int)(N(st) is long l ? l : 1));
            if (start > hay.Length + 1) return 0L;
            return (long)(hay.IndexOf(needle, start - 1, StringComparison.OrdinalIgnoreCase) + 1);
        }, true);
        c.CreateFunction<object, object, object>("tsql_right", (a, n) =>
        {
            if (N(a) is not object x || N(n) is not long k) return null;
            string str = Str(x); return k <= 0 ? "" : k >= str.Length ? str : str.Substring(str.Length - (int)k);
        }, true);
        c.CreateFunction<object, object>("tsql_isnumeric", v => N(v) switch
        {
            null => 0L, long or double => 1L,
            string str => double.TryParse(str, NumberStyles.Any, Inv, out _) ? 1L : 0L, _ => 0L
        }, true);
    }

    static object N(object v) => v is DBNull ? null : v;
    static string Str(object v) => v switch { string s => s, long l => l.ToString(Inv), double d => d.ToString(Inv), byte[] b => System.Text.Encoding.UTF8.GetString(b), _ => v?.ToString() };

    static bool TryNumber(object v, out object n)
    {
        switch (v)
        {
            case long or double: n = v; return true;
            case string s:
                s = s.Trim();
                if (long.TryParse(s, NumberStyles.Integer, Inv, out var l)) { n = l; return true; }
                if (double.TryParse(s, NumberStyles.Float, Inv, out var d)) { n = d; return true; }
                break;
        }
        n = null; return false;
    }

    /// <summary>a + b (sign 1) or a - b (sign -1) as SQL Server gives it for the types of the two values.</summary>
    static object Add(object a, object b, int sign)
    {
        if (a == null || b == null) return null;
        if (a is string sa && b is string sb)
        {
            if (sign > 0) return sa + sb;
            if (SqlType.LooksLikeDate(sa) && TryNumber(sb, out var nb0)) return AddDays(sa, nb0, -1);
            if (TryNumber(sa, out var x) && TryNumber(sb, out var y)) return Arith(x, y, sign);
            throw new SqlError(8117, "Operand data type varchar is invalid for subtract operator.");
        }
        if (a is byte[] ba && b is byte[] bb && sign > 0) return ba.Concat(bb).ToArray();
        if (a is string da && SqlType.LooksLikeDate(da) && b is long or double) return AddDays(da, b, sign);
        if (b is string db && SqlType.LooksLikeDate(db) && a is long or double && sign > 0) return AddDays(db, a, 1);
        if (TryNumber(a, out var na) && TryNumber(b, out var nb)) return Arith(na, nb, sign);
        // Here 'abc' + 1 joins to 'abc1', where SQL Server tries to convert the string to a number
        // and raises error 245.
        if (sign > 0) return Str(a) + Str(b);
        throw new SqlError(245, $"Conversion failed when converting the value '{(a is string ? a : b)}' to a number.");
    }

    static object Arith(object a, object b, int sign)
    {
        if (a is long x && b is long y)
        {
            // Overflow is raised only past the 64-bit range; SQL Server raises 8115 as soon as an
            // int result passes the 32-bit range.
            try { return checked(sign > 0 ? x + y : x - y); } catch (OverflowException) { throw new SqlError(8115, "Arithmetic overflow error converting expression to data type int."); }
        }
        double dx = Convert.ToDouble(a, Inv), dy = Convert.ToDouble(b, Inv);
        return sign > 0 ? dx + dy : dx - dy;
    }

    static object AddDays(string date, object days, int sign)
    {
        var d = SqlType.ParseDate(date);
        if (d == null) return null;
        return SqlType.FormatDate(d.Value.AddDays(sign * Convert.ToDouble(days, Inv)));
    }

    static string Part(string p) => p.ToLowerInvariant() switch
    {
        "yy" or "yyyy" or "year" => "year", "qq" or "q" or "quarter" => "quarter", "mm" or "m" or "month" => "month",
        "dy" or "y" or "dayofyear" => "dayofyear", "dd" or "d" or "day" => "day", "wk" or "ww" or "week" => "week",
        "dw" or "w" or "weekday" => "weekday", "hh" or "hour" => "hour", "mi" or "n" or "minute" => "minute",
        "ss" or "s" or "second" => "second", "ms" or "millisecond" => "millisecond",
        _ => throw new SqlError(155, $"'{p}' is not a recognized datepart option.")
    };

    static object DateAdd(string part, object n, object d)
    {
        if (n == null || d == null) return null;
        var dt = SqlType.ParseDate(d) ?? throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
        double k = Convert.ToDouble(n is string s ? double.Parse(s, Inv) : n, Inv); int ki = (int)Math.Truncate(k);
        dt = Part(part) switch
        {
            "year" => dt.AddYears(ki), "quarter" => dt.AddMonths(3 * ki), "month" => dt.AddMonths(ki),
            "dayofyear" or "day" or "weekday" => dt.AddDays(ki), "week" => dt.AddDays(7 * ki), "hour" => dt.AddHours(ki),
            "minute" => dt.AddMinutes(ki), "second" => dt.AddSeconds(ki), _ => dt.AddMilliseconds(ki)
        };
        return SqlType.FormatDate(dt);
    }

    static object DateDiff(string part, object a, object b)
    {
        if (a == null || b == null) return null;
        var x = SqlType.ParseDate(a) ?? throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
        var y = SqlType.ParseDate(b) ?? throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
        // SQL Server counts the boundaries crossed
        return Part(part) switch
        {
            "year" => (long)(y.Year - x.Year),
            "quarter" => (long)((y.Year - x.Year) * 4 + (y.Month - 1) / 3 - (x.Month - 1) / 3),
            "month" => (long)((y.Year - x.Year) * 12 + y.Month - x.Month),
            "day" or "dayofyear" or "weekday" => (long)(y.Date - x.Date).TotalDays,
            "week" => (long)Math.Floor((y.Date.AddDays(-(int)y.DayOfWeek) - x.Date.AddDays(-(int)x.DayOfWeek)).TotalDays / 7),
            "hour" => (long)(Trunc(y, TimeSpan.TicksPerHour) - Trunc(x, TimeSpan.TicksPerHour)) / TimeSpan.TicksPerHour,
            "minute" => (long)(Trunc(y, TimeSpan.TicksPerMinute) - Trunc(x, TimeSpan.TicksPerMinute)) / TimeSpan.TicksPerMinute,
            "second" => (long)(Trunc(y, TimeSpan.TicksPerSecond) - Trunc(x, TimeSpan.TicksPerSecond)) / TimeSpan.TicksPerSecond,
            _ => (long)(y - x).TotalMilliseconds
        };
    }

    static long Trunc(DateTime d, long unit) => d.Ticks / unit * unit;

    static object DatePart(string part, object d)
    {
        if (d == null) return null;
        var x = SqlType.ParseDate(d) ?? throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
        // No session setting reaches this method, so week and weekday always count from Sunday, as
        // under SQL Server's default DATEFIRST 7; SET DATEFIRST changes nothing here.
        return Part(part) switch
        {
            "year" => (long)x.Year, "quarter" => (long)((x.Month - 1) / 3 + 1), "month" => (long)x.Month, "dayofyear" => (long)x.DayOfYear,
            "day" => (long)x.Day, "week" => (long)(CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(x, CalendarWeekRule.FirstDay, DayOfWeek.Sunday)),
            "weekday" => (long)x.DayOfWeek + 1, "hour" => (long)x.Hour, "minute" => (long)x.Minute, "second" => (long)x.Second, _ => (long)x.Millisecond
        };
    }
}
