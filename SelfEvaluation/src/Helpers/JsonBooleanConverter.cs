/*
 * A Json.NET converter that reads loosely written booleans from JSON values; it cannot write them.
 */
using System;
using System.Web;
using Newtonsoft.Json;

namespace SelfEvaluation.Helpers
{
    public class JsonBooleanConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Applies only to bool, not to bool?.
            return (objectType == typeof(bool)); // checking _what_ type we're deserializing into
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The value is trimmed and lower-cased first, so " YES " or "Checked" counts as true.
            // Every other value, including "no" or "0", becomes false.
            string read = reader.Value.ToString().ToLower().Trim(); // checking to see if it has these "valid" values.
            switch (read)
            {
                case "checked":
                case "true":
                case "yes":
                case "y":
                case "1":
                    return true;
            }
            return false;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Serialising with this converter throws, so it serves for reading only.
            throw new NotImplementedException();
        }
    }
}
