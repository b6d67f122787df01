/*
 * A text-area form field whose width and height live in a TextAreaFieldProperties object, which
 * can also be read and set as a JSON string for storage. FormBuilderMarkup renders a disabled
 * textarea preview sized from those properties. Building from a JsonFormField and Clone both copy
 * members with AutoMapper.
 */
using System.Text;
using System.Web.UI;
using Newtonsoft.Json;
using SelfEvaluation.Helpers;
using AutoMapper;

namespace SelfEvaluation.Domain.Entities.FormObjects
{
	public class TextAreaField : FormFieldBase, IFormField
	{
		private TextAreaFieldProperties _properties;

		#region Properties
		/// <summary>
		/// JsonIgnore keeps this string copy out of the field's own JSON, since Properties is
		/// already serialized.
		/// </summary>
		[JsonIgnore]
		public virtual string PropertiesJson
		{
			get
			{
				return SelfEvaluation.Helpers.JsonHelper.Serialize(Properties);
			}
			set
			{
				Properties = SelfEvaluation.Helpers.JsonHelper.Deserialize<TextAreaFieldProperties>(value);
			}
		}

		public virtual TextAreaFieldProperties Properties
		{
			get { return _properties; }
			set { _properties = value; }
		}
		#endregion

		public virtual string FormBuilderMarkup()
		{
			StringBuilder sb = new StringBuilder();
			System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
			settings.OmitXmlDeclaration = true;

			System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(sb, settings);

			writer.WriteStartElement("textarea");
			writer.WriteAttributeString("id", "Field" + this.Id.ToString());
			writer.WriteAttributeString("disabled", "true");
			// For example, Width 300 and Height 80 give "width: 300px; height: 80px;".
			writer.WriteAttributeString("style", string.Format("width: {0}px; height: {1}px;", this.Properties.Width, this.Properties.Height));
			writer.WriteEndElement();

			// The XmlWriter buffers its output, so it must be flushed before the builder is read.
			writer.Flush();

			return sb.ToString();
		}

		public TextAreaField()
		{
			FieldType = "TextAreaField";
		}

		public TextAreaField(JsonFormField jsonObject)
		{
			Mapper.Map<JsonFormField, TextAreaField>(jsonObject, this);
		}

		#region IFormField Members

		public virtual IFormField Clone()
		{
			TextAreaField clone = new TextAreaField();
			Mapper.Map<TextAreaField, TextAreaField>(this, clone);
			return clone;
		}

		#endregion
	}
}
