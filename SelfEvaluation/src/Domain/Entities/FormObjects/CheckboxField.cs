/*
 * A single checkbox form field whose settings live in a CheckboxFieldProperties object, stored as
 * a JSON string through PropertiesJson. It can be built from a posted JSON field or copied by
 * Clone, both through AutoMapper. FormBuilderMarkup renders it for the form builder as a disabled
 * checkbox inside its label.
 */
using System.Text;
using System.Web;
using SelfEvaluation.Helpers;
using System.Xml;

namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public class CheckboxField : FormFieldBase, IFormField
    {
        /// <summary>
        /// Json.NET ignores this property, so serializing the field writes Properties once as an
        /// object and not again as a string.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public virtual string PropertiesJson
        {
            get { return JsonHelper.Serialize(this.Properties); }
            set { this.Properties = JsonHelper.Deserialize<CheckboxFieldProperties>(value); }
        }

        public virtual CheckboxFieldProperties Properties { get; set; }

        // Methods

        public virtual string FormBuilderMarkup()
        {
            StringBuilder output = new StringBuilder();
            // A fragment without an XML declaration lets the writer emit a bare label element that
            // can be embedded in a page.
            XmlWriterSettings settings = new XmlWriterSettings()
            {
                OmitXmlDeclaration = true,
                ConformanceLevel = ConformanceLevel.Fragment
            };
            XmlWriter writer = XmlWriter.Create(output, settings);

            writer.WriteStartElement("label");
            writer.WriteAttributeString("for", "Field" + this.Id.ToString());
            writer.WriteAttributeString("class", "checkbox");
            // The label text is written through XmlWriter, which escapes characters such as < and
            // &.
            writer.WriteString(this.Properties.LabelText);
            writer.WriteStartElement("input");
            writer.WriteAttributeString("type", "checkbox");
            writer.WriteAttributeString("id", this.Id.ToString());
            writer.WriteAttributeString("disabled", "true");
            writer.WriteEndElement(); // </input>

            writer.WriteEndElement(); // </label>
            // Flush pushes the writer's buffered output into the StringBuilder; without it the
            // returned string could be incomplete.
            writer.Flush();
            return output.ToString();
        }

        public virtual string ViewMarkup()
        {
            string markup = string.Empty;
            return markup;
        }

        public virtual string EditMarkup()
        {
            string markup = string.Empty;
            return markup;
        }

        public CheckboxField()
        {
            this.FieldType = "CheckboxField";
        }

        public CheckboxField(JsonFormField jsonObject)
        {
            AutoMapper.Mapper.Map<JsonFormField, CheckboxField>(jsonObject, this);
        }

        public virtual IFormField Clone()
        {
            // The copy starts from the parameterless constructor, so FieldType is set before
            // AutoMapper copies the mapped members across.
            var obj = new CheckboxField();
            AutoMapper.Mapper.Map<CheckboxField, CheckboxField>(this, obj);
            return obj;
        }
    }
}
