using Newtonsoft.Json;
using SelfEvaluation.Domain.Entities.FormObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft;
using Newtonsoft.Json.Linq;
using System.IO;

namespace SelfEvaluation.Helpers
{
	public class FormObjectHelper
	{
		/// <summary>
		/// Convert the label cssClass property to an array of space delimited css class names.
		/// </summary>
		public static string LabelCssClass(FormObjectLabelFormatting formatting)
		{
			// Bold and Underline give "field-label field-label-bold field-label-underline".
			string labelCssClass = "field-label";

			if (formatting.Bold)
			{
				labelCssClass += " field-label-bold";
			}

			if (formatting.Italics)
			{
				labelCssClass += " field-label-italics";
			}

			if (formatting.Underline)
			{
				labelCssClass += " field-label-underline";
			}

			return labelCssClass;
		}

		public static string SerializeToJson<T>(T formObject)
		{
			return JsonHelper.Serialize(formObject);
		}

		/// <summary>
		/// Splits a JSON array into its top-level objects and rebuilds each one as its concrete
		/// form object type.
		/// </summary>
		public static List<IFormObject> DeserializeFromJsonArray(string value)
		{
			List<IFormObject> formObjects = new List<IFormObject>();
			StringReader textReader = new StringReader(value);
			int intChar = 0;
			int openeBraceCount = 0;
			bool inString = false;
			bool escaped = false;
			StringBuilder formObjectBuilder = new StringBuilder();
			while ((intChar = textReader.Read()) >= 0)
			{
				if (inString)
				{
					formObjectBuilder.Append((char)intChar);
					// Inside a string, a backslash escapes the next character, so \" does not end
					// the string. Braces in quoted text leave the depth alone.
					if (escaped)
						escaped = false;
					else if (intChar == '\\')
						escaped = true;
					else if (intChar == '"')
						inString = false;
					continue;
				}

				// Quotes outside any object are ignored.
				if (intChar == '"' && openeBraceCount > 0)
					inString = true;

				if (intChar == '{')
					openeBraceCount++;

				if (openeBraceCount > 0)
					formObjectBuilder.Append((char)intChar);

				if (intChar == '}')
					openeBraceCount--;

				// Depth back at zero means one whole object has been collected.
				if (openeBraceCount == 0 && formObjectBuilder.Length > 0)
				{
					formObjects.Add(DeserializeFromJson(formObjectBuilder.ToString()));
					formObjectBuilder.Length = 0;
				}
			}


			return formObjects;
		}

		/// <summary>
		/// Take a formObject serialized to Json and deserialze it to an object.
		/// Deserialization of objects with an object hierarchy is not permitted due to 
		/// concerns regarding type hijacking.  The process we use here is to parse out the
		/// object type, then create an instance using that type and then deserialize the json
		/// to that object type.
		/// </summary>
		public static IFormObject DeserializeFromJson(string value)
		{


			JsonFormObject formObject = JsonHelper.Deserialize<JsonFormObject>(value);

			string objectType = ParseFormObjectTypeFromJson(value);

			Type type = GetFormObjectTypeFromString(objectType);
			// The concrete type needs a constructor that takes a JsonFormObject. An unknown type
			// name gives a null type, and GetConstructor then throws.
			ConstructorInfo constructor = type.GetConstructor(new Type[] { typeof(JsonFormObject)});
			IFormObject output = (IFormObject)constructor.Invoke(new object[] { formObject });

			return output;
		}

		public static Type GetFormObjectTypeFromString(string value)
		{
			var assembly = Assembly.GetExecutingAssembly();
			return assembly.GetType("SelfEvaluation.Domain.Entities.FormObjects" + "." + value);
		}

		private static string ParseFormObjectTypeFromJson(string value)
		{
			StringReader sr = new StringReader(value);
			string objectType = string.Empty;

			using (JsonTextReader textReader = new JsonTextReader(sr))
			{
				while (textReader.Read())
				{
					if (textReader.TokenType == JsonToken.PropertyName)
					{
						// Only the outer object's "objectType" is read, because Skip passes over
						// every other value whole.
						if (textReader.Value.ToString() == "objectType")
						{
							textReader.Read();
							objectType = textReader.Value.ToString();
							break;
						}
						else
							textReader.Skip();
					}
				}
			}

			return objectType;
		}
	}
}
