/*
 * Converts values between database form and .NET types. Reading converters parse the text form of
 * a value and return null or false when parsing fails. Writing converters turn a null or empty
 * value into DBNull.Value, so it can be bound as a SQL parameter.
 */
using System;
using System.Linq;

using System.Data.SqlTypes;

namespace SelfEvaluation.Helpers
{
    public static class DBValue
    {
        /// <summary>
        /// A string that does not parse gives a SqlDateTime whose IsNull is true. A parsed date
        /// outside the SQL datetime range makes the SqlDateTime constructor throw.
        /// </summary>
        public static SqlDateTime FromDate(string dateToParse)
        {
            DateTime dt;
            if (DateTime.TryParse(dateToParse, out dt))
            {
                return new SqlDateTime(dt);
            }
            else
            {
                return new SqlDateTime();
            }
        }


        // Converters from db to object values 
        public static DateTime? ToNullableDateTime(object value)
        {
            DateTime dt;
            // The value must not be null, because ToString is called on it. DBNull.Value does not
            // parse, so it gives null.
            if (DateTime.TryParse(value.ToString(), out dt))
            {
                return dt;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// For example, "42" gives 42, while "4.2" or DBNull.Value gives null. A null argument
        /// throws when ToString is called.
        /// </summary>
        public static int? ToNullableInt(object value)
        {
            int i = -1;
            if (int.TryParse(value.ToString(), out i))
            {
                return i;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// This is an extension method, so it also works on a null receiver, where it returns an
        /// empty string.
        /// </summary>
        public static string ToNonNullString(this object value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            else
            {
                return value.ToString();
            }
        }


        /// <summary>
        /// Only "true" or "false" text, in any letter case, parses. Anything else, including "1",
        /// gives false.
        /// </summary>
        public static bool ToBool(object value)
        {
            bool b = false;
            if (bool.TryParse(value.ToString(), out b))
            {
                return b;
            }
            else
            {
                return false;
            }
        }


        // Converters from object values to db values
        public static object FromString(string value)
        {
            // Only null becomes DBNull.Value; an empty string is passed through as it is.
            if (value == null)
            {
                return DBNull.Value;
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// The HasValue case boxes the int itself. The same pattern follows for bool and DateTime.
        /// </summary>
        public static object FromNullableInt(int? value)
        {
            if (value.HasValue)
            {
                return value;
            }
            else
            {
                return DBNull.Value;
            }
        }

        public static object FromNullableBool(bool? value)
        {
            if (value.HasValue)
            {
                return value;
            }
            else
            {
                return DBNull.Value;
            }
        }

        public static object FromNullableDateTime(DateTime? value)
        {
            if (value.HasValue)
            {
                return value;
            }
            else
            {
                return DBNull.Value;
            }
        }
    }
}
