/*
 * Wraps Json.NET with shared settings for entity objects: reference loops are skipped, and
 * NHibernateContractResolver writes camel-cased names taken from the real classes behind proxies.
 * Serialize emits indented JSON with no date converter. Deserialize adds
 * JavaScriptDateTimeConverter, which reads dates written as JavaScript new Date(...) constructors.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace SelfEvaluation.Helpers
{
	public class JsonHelper
	{
		public static string Serialize(object value)
		{
            List<JsonConverter> converters = new List<JsonConverter>();

            // No date time converter here, so that the data is not modified during serialization.

            JsonSerializerSettings settings = new JsonSerializerSettings();
            // When there is a loop, such as a child pointing back to its parent, the repeated
            // reference is left out instead of throwing.
            settings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            settings.ContractResolver = new NHibernateContractResolver();
            settings.Converters = converters;

            return JsonConvert.SerializeObject(value, Newtonsoft.Json.Formatting.Indented, settings);
		}	

        public static T Deserialize<T>(string value)
        {
            List<JsonConverter> converters = new List<JsonConverter>();
            converters.Add(new JavaScriptDateTimeConverter());

            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            settings.ContractResolver = new NHibernateContractResolver();
            settings.Converters = converters;

            return JsonConvert.DeserializeObject<T>(value, settings);
        }
	}
}
