using System;
using System.ComponentModel;

namespace SelfEvaluation.Helpers
{
    public class StringValue
    {
        /// <summary>
        /// Given an enum value with Description attribute or a string that exactly matches the enum Description
        /// return the enum value
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static T ToEnum<T>(string value)
        {
            // Values are checked in the order Enum.GetValues returns them, so the first member
            // with a matching Description wins.
            foreach (T en in Enum.GetValues(typeof(T)))
            {
                var type = typeof(T);
                var memInfo = type.GetField(en.ToString());
                var attr = (DescriptionAttribute)Attribute.GetCustomAttribute(memInfo, typeof(DescriptionAttribute));

                // Every member of T must carry a Description attribute. Otherwise attr is null and
                // this comparison throws. The match is exact and case-sensitive.
                if (attr.Description == value)
                {
                    return en;
                }
            }

            // If a match is not found, return the first value
            return (T)Enum.GetValues(typeof(T)).GetValue(0);
        }
    }
}
