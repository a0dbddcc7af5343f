// Stand-in for the embedded store's data provider: translates the store's SQL dialect into
// SQLite's, maps SQLite's errors to the store's codes and adds the store's functions to SQLite.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace iAnywhere.Data.UltraLite
{
    internal static class SqlDialect
    {
        private const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";

        private static readonly string[,] rules = {
            { @"\s+FOR\s+READ\s+ONLY\s*$", "" },
            { @"\b(ml_qa_user_group|dbo)\.", "" },
            { @"\bdefault\s+current\s+timestamp\b", "default (" + Now + ")" },
            { @"\bcurrent\s+timestamp\b", Now },
            { @"\bcurrent\s+date\b", "date('now','localtime')" },
            { @"\bcurrent\s+time\b", "time('now','localtime')" },
            { @"\blong\s+binary\b", "blob" },
            { @"\bbyte_length\s*\(", "length(" },
            { @"\bunsigned\s+bigint\b", "bigint" },
            { @"\binteger\b", "int" },
            { @"\bforeign\s+key\s+\w+\s*\(", "foreign key (" },
            { @"\bglobal\s+temporary\s+table\b", "table" },
            { @"\b(datediff|dateadd|datepart)\s*\(\s*(\w+)\s*,", "$1('$2'," },
            { @"\bselect\s+(\w+\.value)\s+from\b", "select ul_compare_value($1) from" }
        };

        private static bool registered;

        internal static string Translate(string sql)
        {
            for (int i = 0; i < rules.GetLength(0); i++)
                sql = Regex.Replace(sql, rules[i, 0], rules[i, 1], RegexOptions.IgnoreCase);
            if (Regex.IsMatch(sql, @"\bendif\b", RegexOptions.IgnoreCase))
            {
                sql = Regex.Replace(sql, @"\bif\b", "case when", RegexOptions.IgnoreCase);
                sql = Regex.Replace(sql, @"\bendif\b", "end", RegexOptions.IgnoreCase);
            }
            // a select-list alias names its column in the where clause, before the tables' columns do
            Match select = Regex.Match(sql, @"^\s*select\s+(.*?)\s+from\s.*?\swhere\s", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (select.Success)
            {
                string tail = sql.Substring(select.Length);
                foreach (Match alias in Regex.Matches(select.Groups[1].Value, @"(\w+\.\w+)\s+as\s+(\w+)", RegexOptions.IgnoreCase))
                    tail = Regex.Replace(tail, @"(?<![\.\w'])" + alias.Groups[2].Value + @"\b(?!\s*\()", alias.Groups[1].Value, RegexOptions.IgnoreCase);
                sql = sql.Substring(0, select.Length) + tail;
            }
            // "select first" reads one row
            if (Regex.IsMatch(sql, @"^\s*select\s+first\b", RegexOptions.IgnoreCase))
                sql = Regex.Replace(sql, @"^\s*select\s+first\b", "select", RegexOptions.IgnoreCase) + " limit 1";
            // a "default autoincrement" column takes the row's number when it is inserted without one
            Match auto = Regex.Match(sql, @"^\s*create\s+table\s+(\w+).*?\b(\w+)\s+\w+\s+default\s+autoincrement\b", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (auto.Success)
            {
                string table = auto.Groups[1].Value, column = auto.Groups[2].Value;
                sql = Regex.Replace(sql, @"\s+default\s+autoincrement\b", "", RegexOptions.IgnoreCase) +
                    "; create trigger " + table + "_" + column + " after insert on " + table + " when new." + column + " is null" +
                    " begin update " + table + " set " + column + " = new.rowid where rowid = new.rowid; end";
            }
            return sql;
        }

        // whether a query selects an "if ... endif"
        internal static bool SelectsIf(string sql)
        {
            return Regex.IsMatch(sql, @"^\s*select\s+if\b", RegexOptions.IgnoreCase);
        }

        // the name that a "create publication" statement creates, else null
        internal static string PublicationName(string sql)
        {
            Match m = Regex.Match(sql, @"^\s*create\s+publication\s+(\w+)", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value : null;
        }

        internal static ULException Error(SqliteException e)
        {
            // Only a missing table and a duplicate unique key get their own codes here. Every
            // other SQLite error, a foreign key failure included, comes back as SQLE_ERROR,
            // whereas the store reports its own code for each.
            int code = e.Message.Contains("no such table") ? ULSQLCode.SQLE_TABLE_NOT_FOUND
                : e.Message.Contains("UNIQUE constraint failed") ? ULSQLCode.SQLE_PRIMARY_KEY_NOT_UNIQUE : ULSQLCode.SQLE_ERROR;
            return new ULException(e.Message, code);
        }

        internal static void RegisterFunctions()
        {
            if (registered)
                return;
            SqliteFunction.RegisterFunction(typeof(DateDiff));
            SqliteFunction.RegisterFunction(typeof(DatePart));
            SqliteFunction.RegisterFunction(typeof(DayName));
            SqliteFunction.RegisterFunction(typeof(ServerNotification));
            SqliteFunction.RegisterFunction(typeof(CompareValue));
            registered = true;
        }

        internal static DateTime ToDate(object value)
        {
            return value is DateTime ? (DateTime)value : DateTime.Parse(Convert.ToString(value), CultureInfo.InvariantCulture);
        }

        // datediff(part, from, to): the whole parts from one date to another
        [SqliteFunction(Name = "datediff", Arguments = 3, FuncType = FunctionType.Scalar)]
        private class DateDiff : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[1] is DBNull || args[2] is DBNull)
                    return DBNull.Value;
                TimeSpan span = ToDate(args[2]) - ToDate(args[1]);
                switch (args[0].ToString().ToLower())
                {
                    case "millisecond": return (long)span.TotalMilliseconds;
                    case "second": return (long)span.TotalSeconds;
                    case "minute": return (long)span.TotalMinutes;
                    case "hour": return (long)span.TotalHours;
                    // Any part not listed above, such as month or year, is counted in days here,
                    // whereas the store's datediff counts the part it is given. A fraction is cut
                    // toward zero, so a span of 36 hours gives 1.
                    default: return (long)span.TotalDays;
                }
            }
        }

        // datepart(part, date): the year, month or day of a date
        [SqliteFunction(Name = "datepart", Arguments = 2, FuncType = FunctionType.Scalar)]
        private class DatePart : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                DateTime date = ToDate(args[1]);
                switch (args[0].ToString().ToLower())
                {
                    case "year": return (long)date.Year;
                    case "month": return (long)date.Month;
                    // Any part other than year or month, such as hour or weekday, gives the day of
                    // the month here, unlike the store's datepart, which returns the part asked
                    // for.
                    default: return (long)date.Day;
                }
            }
        }

        [SqliteFunction(Name = "dayname", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class DayName : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return ToDate(args[0]).DayOfWeek.ToString();
            }
        }

        // A property value as the store compares it: a string that holds a number compares as
        // that number.
        [SqliteFunction(Name = "ul_compare_value", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class CompareValue : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                long l;
                double d;
                string s = args[0] as string;
                if (s != null && Int64.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
                    return l;
                if (s != null && Double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    return d;
                return args[0];
            }
        }

        // the sync server's notifications can't be had: there are none
        [SqliteFunction(Name = "ml_get_server_notification", Arguments = 3, FuncType = FunctionType.Scalar)]
        private class ServerNotification : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return DBNull.Value;
            }
        }
    }
}
