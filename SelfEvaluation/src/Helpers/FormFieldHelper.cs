/*
 * Builds small HTML snippets for form fields, finds posted values by field Id, and turns JSON
 * describing form fields into typed IFormField objects. DeserializeFromJsonArray splits an array
 * into its top-level objects by counting braces and hands each one to DeserializeFromJson. That
 * method reads the object's fieldType property, resolves it to a class in this assembly's
 * FormObjects namespace, and deserializes into that class using camelCase member names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Helpers
{
    public class FormFieldHelper
    {
        public static string TextBoxMarkup(string id, string value, int width)
        {
            string output = string.Empty;
            // The value is attribute-encoded so quotes in it cannot end the value attribute; width
            // is in pixels.
            output += string.Format("<input id=\"{0}\" type=\"text\" value=\"{1}\" style=\"width: {2}px;\" />", id, HttpUtility.HtmlAttributeEncode(value), width);
            return output;
        }

        /// <summary>
        /// id and label are inserted as given, without encoding.
        /// </summary>
        public static string CheckboxMarkup(string id, string label, bool isChecked, string cssClass)
        {
            string output = string.Format("<label class=\"checkbox {0}\" for=\"{1}\">{2}", cssClass, id, label);
            if (isChecked)
                output += string.Format("<input id=\"{0}\" type=\"checkbox\" checked=\"true\" />", id);
            else
                output += string.Format("<input id=\"{0}\" type=\"checkbox\" />", id);
            output += "</label>";
            return output;
        }

        public static string GetValueByFieldId(int fieldId, System.Collections.Specialized.NameValueCollection postedValues)
        {
            for (int i = 0; i < postedValues.Keys.Count; i++)
            {
                // Posted keys carry naming-container prefixes, so the match is on the "Field" plus
                // Id suffix. The first key in order that ends this way wins, and null is returned
                // when none does.
                if (postedValues.Keys[i].EndsWith(("Field" + fieldId.ToString())))
                {
                    return postedValues[postedValues.Keys[i]];
                }
            }
            return null;
        }

        public static List<IFormField> DeserializeFromJsonArray(string value)
        {
            List<IFormField> fields = new List<IFormField>();

            StringReader reader = new StringReader(value);
            int i = 0;
            int openBraceCounter = 0;
            StringBuilder builder = new StringBuilder();
            // Example: for [{"a":{"b":1}},{"c":2}] the counter goes 1, 2, 1, 0 over the first
            // object, which is then emitted, and the second object follows. Brackets and commas
            // outside any object are never appended.
            while ((i = reader.Read()) >= 0)
            {
                // The counter is raised before appending and lowered after, so both the opening
                // and the closing brace of each object land in the builder.
                if (i == '{')
                    openBraceCounter++;

                if (openBraceCounter > 0)
                    builder.Append((char)i);

                if (i == '}')
                    openBraceCounter--;

                if (openBraceCounter == 0 && builder.Length > 0)
                {
                    fields.Add(FormFieldHelper.DeserializeFromJson(builder.ToString()));
                    // Setting Length to zero empties the builder for the next object.
                    builder.Length = 0;
                }
            }

            return fields;
        }

        public static IFormField DeserializeFromJson(string value)
        {
            // determine object type
            string formObjectType = ParseFormObjectTypeFromJson(value);

            // convert string type to overall type
            Type convertedType = GetFormObjectTypeFromString(formObjectType);

            // handle proper serialization of member names
            JsonSerializerSettings settings = new JsonSerializerSettings();
            // Maps C# property names to their camelCase JSON names during deserialization.
            settings.ContractResolver = new CamelCasePropertyNamesContractResolver();

            // deserialize
            IFormField result = (IFormField)JsonConvert.DeserializeObject(value, convertedType, settings);

            return result;
        }

        /// <summary>
        /// Resolves "SelfEvaluation.Domain.Entities.FormObjects." plus the given name, so "X" finds
        /// that namespace's X. Assembly.GetType returns null when no such type exists in this
        /// assembly.
        /// </summary>
        public static Type GetFormObjectTypeFromString(string value)
        {
            return Assembly.GetExecutingAssembly().GetType(("SelfEvaluation.Domain.Entities.FormObjects." + value));
        }

        private static string ParseFormObjectTypeFromJson(string value)
        {
            // find formObjectType value within string
            StringReader sr = new StringReader(value);
            string formObjectType = string.Empty;
            // Only top-level properties are examined, because Skip passes over the value of every
            // other property, nested objects included, so a fieldType inside them is not seen. The
            // first top-level fieldType wins; without one the result is an empty string.
            using (JsonTextReader reader = new JsonTextReader(sr))
            {
                while (reader.Read())
                {
                    if (reader.TokenType == JsonToken.PropertyName)
                    {
                        if (reader.Value.ToString() == "fieldType")
                        {
                            // Advances from the property name to its value token.
                            reader.Read();
                            formObjectType = reader.Value.ToString();
                            break;
                        }
                        else
                        {
                            reader.Skip();
                        }
                    }
                }
            }
            return formObjectType;
        }

    }
}
