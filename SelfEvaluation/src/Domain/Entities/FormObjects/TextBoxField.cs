using System;
using System.Text;
using System.Xml;
using SelfEvaluation.Helpers;
using Newtonsoft.Json;
using AutoMapper;

namespace SelfEvaluation.Domain.Entities.FormObjects
{
    /// <summary>
    /// Represents a <see cref="TextBoxField"/> in the system.
    /// </summary>
    /// <remarks>Inherits from <see cref="FormFieldBase"/> to supply many inherent properties.</remarks>
    public class TextBoxField : FormFieldBase, IFormField
    {
        #region Fields
        #endregion
        #region Properties

        /// <summary>
        /// Gets or sets the properties for this field.
        /// </summary>
        [JsonIgnore]
        public virtual string PropertiesJson { get => JsonHelper.Serialize(Properties); set => Properties = JsonHelper.Deserialize<TextBoxFieldProperties>(value); }
        
        /// <summary>
        /// Gets or sets the properties for this field.
        /// </summary>
        public virtual TextBoxFieldProperties Properties { get; set; }

        #endregion
        #region Methods

        /// <summary>
        /// Gets the markup for the form builder method.
        /// </summary>
        /// <returns>String of the form builder markup for this field.</returns>
        public virtual string FormBuilderMarkup()
        {
            // Create a new string builder to hold the markup
            StringBuilder builder = new StringBuilder();

            // Create xml settings that omit the xml declaration
            XmlWriterSettings settings = new XmlWriterSettings() { OmitXmlDeclaration = true };

            // Create a new xml writer with the settings
            XmlWriter xmlWriter = XmlWriter.Create(builder, settings);

            // Write the markup for this object
            xmlWriter.WriteStartElement("input");
            // Markup is only a preview for the form builder, so the input is rendered disabled.
            xmlWriter.WriteAttributeString("type", "text");
            // The element id is "Field" plus the field id, for example Id 12 gives "Field12".
            xmlWriter.WriteAttributeString("id", "Field" + Id.ToString());
            xmlWriter.WriteAttributeString("disabled", "true");
            // Properties must be set before rendering; the writer escapes the placeholder text as
            // an attribute value.
            xmlWriter.WriteAttributeString("placeholder", Properties.PlaceHolder);
            // For example a Width of 250 gives "width: 250px;".
            xmlWriter.WriteAttributeString("style", string.Format("width: {0}px;", Properties.Width));
            // The writer is never closed, so the Flush below is what pushes the buffered markup
            // into the builder.
            xmlWriter.WriteEndElement();

            // Flush the contents to the string builder
            xmlWriter.Flush();

            // Cast to a string the string builder and return it
            return builder.ToString();
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Creates a new instance of <see cref="TextBoxField"/> and sets all mapping properties.
        /// </summary>
        public TextBoxField()
        {
            // The type string identifies this field kind wherever fields are told apart.
            FieldType = "TextBoxField";
        }

        /// <summary>
        /// Creates a new instance of <see cref="TextBoxField"/> and sets all mapping properties.
        /// </summary>
        public TextBoxField(JsonFormField jsonObject)
        {
            // FieldType comes from the mapped JSON field instead of this constructor.
            Mapper.Map(jsonObject, this);
        }

        /// <summary>
        /// "Clones" this object to create an identical copy.
        /// </summary>
        public virtual IFormField Clone()
        {
            // Built through the parameterless constructor so the type string is set before
            // mapping.
            TextBoxField clone = new TextBoxField();
            Mapper.Map(this, clone);
            return clone;
        }
        #endregion
    }
}
