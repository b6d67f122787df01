/*
 * Static helpers that turn request strings into bool, nullable int and nullable DateTime values,
 * treating unparsable text as false or null. They also format values as quoted SQL literal text.
 */
using System;
using System.Collections.Specialized;
using System.Web;

namespace SelfEvaluation.Helpers
{
    public static class FormValue
    {
        /// <summary>
        /// A missing field, or any text other than "true" or "false" in any letter case, gives
        /// false.
        /// </summary>
        public static bool ToBool(NameValueCollection fields, string fieldName)
        {
            bool boolValue = false;
            if (bool.TryParse(fields[fieldName], out boolValue))
            {
                return boolValue;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Extension form over a whole collection: the named entry is parsed, and a missing or
        /// non-numeric entry gives null.
        /// </summary>
        public static int? ToNullableInt(this NameValueCollection fields, string fieldName)
        {
            int intValue = 0;
            if (int.TryParse(fields[fieldName], out intValue))
            {
                return intValue;
            }
            else
            {
                return null;
            }
        }

        public static int? ToNullableInt(string intString)
        {
            int intValue = 0;
            if (int.TryParse(intString, out intValue))
            {
                return intValue;
            }
            else
            {
                return null;
            }
        }

        public static DateTime? ToNullableDateTime(string dateString)
        {
            DateTime dateValue;
            if (DateTime.TryParse(dateString, out dateValue))
            {
                return dateValue;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Keeps only the year, month and day of the parsed date and sets the given hour and
        /// minute, with seconds at 0. An unparsable hour or minute becomes 0, because TryParse
        /// writes 0 on failure; e.g. hour "x" and minute "15" give 00:15. An hour outside 0–23 or a
        /// minute outside 0–59 makes the DateTime constructor throw.
        /// </summary>
        public static DateTime? MergeToNullableDateTime(string dateString, string hourString, string minuteString)
        {
            DateTime dateValue;
            int hour = 24;
            int minute = 0;
            int.TryParse(hourString, out hour);
            int.TryParse(minuteString, out minute);
            
            if (DateTime.TryParse(dateString, out dateValue))
            {
                return new DateTime(dateValue.Year, dateValue.Month, dateValue.Day, hour, minute, 0);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Wraps the value's current-culture ToString output in single quotes; a missing value
        /// gives the unquoted word NULL.
        /// </summary>
        public static string ToDbValueString(DateTime? dateValue)
        {
            if (dateValue.HasValue)
            {
                return "'" + dateValue.ToString() + "'";
            }
            else
            {
                return "NULL";
            }
        }

        /// <summary>
        /// true gives '1' and false gives '0', both quoted.
        /// </summary>
        public static string ToDbValueString(bool boolValue)
        {
            if (boolValue)
            {
                return "'1'";
            }
            else
            {
                return "'0'";
            }
        }
    }
}
