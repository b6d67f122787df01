/*
 * Extension helpers that convert values for ADO.NET. Some turn nullable values into either the
 * value or DBNull.Value for SQL parameters. Others parse objects or strings into bool, int, enum
 * or DateTime through TryParse or Enum.Parse, returning a default or null instead of throwing.
 */
using System;

namespace SelfEvaluation.Helpers
{
    public static class SimpleTypeExtensions
    {
        public static object ToDbBool(this bool? value)
        {
            // A null bool? becomes DBNull.Value; a present value is returned boxed.
            return value ?? (object)DBNull.Value;
        }

        public static object ToDbInt(this int? value)
        {
            return value ?? (object)DBNull.Value;
        }

        /// <summary>
        /// Parses the string and sends DBNull.Value when it is not an int. For example "42" gives
        /// 42, and "abc" or null gives DBNull.Value.
        /// </summary>
        public static object ToDbInt(this string value)
        {
            int result = 0;

            return Int32.TryParse(value, out result) ? (object)result : DBNull.Value;
        }

        public static object ToDbString(this string value)
        {
            // Both null and "" are sent as DBNull.Value, so an empty string is never stored as
            // such.
            return String.IsNullOrEmpty(value) ? DBNull.Value : (object)value;
        }

        public static object ToDbDateTime(this DateTime? value)
        {
            return value ?? (object)DBNull.Value;
        }

        public static bool ToBool(this object value)
        {
            bool result;

            // Parses the object's ToString text, so "True" or "false" work. Null, or any other
            // text such as "1", gives false.
            return value != null && Boolean.TryParse(value.ToString(), out result) ? result : false;
        }

        public static enumType ToEnum<enumType>(this object value, enumType defaultValue)
        {

            try
            {
                // Matching ignores case. Any exception, including from a null value or an unknown
                // name, falls back to defaultValue.
                return (enumType)Enum.Parse(typeof(enumType), value.ToString(), true);
            }
            catch
            {
                return defaultValue;
            }
        }

        public static bool? ToNullableBool(this object value)
        {
            bool result;

            return value != null && Boolean.TryParse(value.ToString(), out result) ? result : (bool?)null;
        }

        /// <summary>
        /// TryParse leaves result at 0 when parsing fails, so "abc" and null both give 0, the same
        /// as "0".
        /// </summary>
        public static int ToInt(this string value)
        {
            int result;
            Int32.TryParse(value, out result);

            return result;
        }

        public static int? ToNullableInt(this string value)
        {
            int result;

            return Int32.TryParse(value, out result) ? result : (int?)null;
        }

        public static int? ToNullableInt(this object value)
        {
            int result;

            // Converts through ToString, so a boxed int or the string "7" gives 7, while null or
            // non-numeric text gives null.
            return value != null && Int32.TryParse(value.ToString(), out result) ? result : (int?)null;
        }

        public static DateTime? ToNullableDateTime(this object value)
        {
            DateTime result;

            return value != null && DateTime.TryParse(value.ToString(), out result) ? result : (DateTime?)null;
        }
    }
}
