/*
 * A drop-down form field that keeps its settings as an object, persisted as a JSON string, and its
 * options as a list of Choice. FormBuilderMarkup renders a disabled HTML select for the form
 * designer. Clone builds a deep copy whose choices point back at the copy.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;
using AutoMapper;
using Newtonsoft.Json;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public class DropDownField : FormFieldBase, IFormField
    {
        private DropDownFieldProperties _properties;
        private IList<Choice> _choices;

        [JsonIgnore]
        public virtual string PropertiesJson
        {
            get { return JsonHelper.Serialize(Properties); }
            set
            {
                Properties = JsonHelper.Deserialize<DropDownFieldProperties>(value);
            }
        }

        public virtual DropDownFieldProperties Properties
        {
            get { return _properties; }
            set { _properties = value; }
        }

        public virtual IList<Choice> Choices
        {
            get { return _choices; }
            set { _choices = value; }
        }

        /// <summary>
        /// Properties and Choices must be non-null. For example, Id 7, Width 200 and one choice (3,
        /// "Yes") give &lt;select id="7" disabled="true" style="width: 200px;"&gt;&lt;option
        /// value="3"&gt;Yes&lt;/option&gt;&lt;/select&gt;.
        /// </summary>
        public virtual string FormBuilderMarkup()
        {
            StringBuilder builder = new StringBuilder();
            // OmitXmlDeclaration keeps the "<?xml ...?>" header out, so the output is a bare
            // element fragment.
            XmlWriterSettings writerSettings = new XmlWriterSettings() { OmitXmlDeclaration = true };
            XmlWriter writer = XmlWriter.Create(builder, writerSettings);

            writer.WriteStartElement("select");
            writer.WriteAttributeString("id", Id.ToString());
            writer.WriteAttributeString("disabled", "true");
            writer.WriteAttributeString("style", string.Format("width: {0}px;", Properties.Width));

            foreach (Choice choice in Choices)
            {
                writer.WriteStartElement("option");
                writer.WriteAttributeString("value", choice.Id.ToString());
                // WriteString escapes characters such as < and &, so choice text cannot break the
                // markup.
                writer.WriteString(choice.Text);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            // XmlWriter buffers its output; without Flush the StringBuilder may be missing the
            // tail of the element.
            writer.Flush();

            return builder.ToString();
        }

        public DropDownField()
        {
            FieldType = "DropDownField";
            Choices = new List<Choice>();
        }

        /// <summary>
        /// Does not chain to the parameterless constructor, so FieldType and Choices hold only what
        /// the mapping assigns.
        /// </summary>
        public DropDownField(JsonFormField jsonObject)
        {
            Mapper.Map<JsonFormField, DropDownField>(jsonObject, this);
        }

        /// <summary>
        /// Starts from the parameterless constructor, so the copy has FieldType set and an empty
        /// Choices list before the mapping runs.
        /// </summary>
        public virtual IFormField Clone()
        {
            DropDownField clone = new DropDownField();
            Mapper.Map(this, clone);

            foreach (Choice choice in Choices)
            {
                Choice newChoice = choice.Clone();
                // Choices is an inverse collection keyed by FieldId, so each copied choice must
                // reference the new field itself to be saved under it.
                newChoice.Field = clone;
                clone.Choices.Add(newChoice);
            }

            return clone;
        }
    }
}
