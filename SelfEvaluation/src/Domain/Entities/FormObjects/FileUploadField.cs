using System.Linq;
using System.Text;
using SelfEvaluation.Helpers;
using SelfEvaluation.Domain.Entities.FormObjects;
using System.Xml;
using System.IO;
using AutoMapper;

namespace SelfEvaluation.Domain.Entities.FormObjects
{
    /// <summary>
    /// Represents a field used to upload documents.
    /// </summary>
    public class FileUploadField : FormFieldBase, IFormField
    {
        #region properties

        /// <summary>
        /// Gets the properties as a string for use in the json first that is saved
        /// in the database.
        /// </summary>
        /// <value>The properties json.</value>
        [Newtonsoft.Json.JsonIgnore]
        public virtual string PropertiesJson
        {
            get
            {
                // Properties is excluded from JSON by the attribute above, so this string is how
                // the properties are persisted; Properties must be non-null when saving.
                return JsonHelper.Serialize(this.Properties);
            }

            set
            {
                // Setting this replaces Properties with a freshly deserialized object rather than
                // updating the existing one.
                this.Properties = JsonHelper.Deserialize<FileUploadFieldProperties>(value);
            }
        }

        private FileUploadFieldProperties _properties;

        /// <summary>
        /// Gets or sets the properties.
        /// </summary>
        /// <value>The properties.</value>
        public virtual FileUploadFieldProperties Properties
        {
            get { return this._properties; }
            set { this._properties = value; }
        }
        #endregion

        /// <summary>
        /// Returns the html for the form object.  Only the object itself should be returned.
        /// If the html contains any layout markup then that will break the form.
        /// </summary>
        /// <returns>The html for the form object.</returns>
        public virtual string FormBuilderMarkup()
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            // Without this, an XML declaration would precede the input element and end up inside
            // the form html.
            settings.OmitXmlDeclaration = true;
            XmlWriter x = XmlWriter.Create(sb, settings);
            x.WriteStartElement("input");
            x.WriteAttributeString("type", "file");
            // An Id of 12 gives the id "Field12".
            x.WriteAttributeString("id", "Field" + this.Id);
            // The input is rendered disabled, so this markup cannot be used to pick a file.
            x.WriteAttributeString("disabled", "true");
            // Properties must be set before this call. A Width of 200 gives "width: 200px;".
            x.WriteAttributeString("style", string.Format("width: {0}px;", this.Properties.Width));
            x.WriteEndElement();
            // XmlWriter buffers its output; reading the StringBuilder before flushing can return
            // partial or empty markup.
            x.Flush();
            return sb.ToString();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileUploadField"/> class.
        /// </summary>
        public FileUploadField()
        {
            this.FieldType = "FileUploadField";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileUploadField"/> class passing a JsonFormField
        /// object used to create the new object.  Used when a json object is received from client and needs to be
        /// mapped to a DB object.
        /// </summary>
        /// <param name="jsonObject">The json object.</param>
        public FileUploadField(JsonFormField jsonObject)
        {
            Mapper.Map(jsonObject, this);
        }

        /// <summary>
        /// Clones this object returning a 'Clone'.
        /// </summary>
        /// <returns></returns>
        public virtual IFormField Clone()
        {
            FileUploadField clonedObject = new FileUploadField();
            // The parameterless constructor sets FieldType first, then the mapping copies this
            // object's values over it.
            Mapper.Map(this, clonedObject);
            return clonedObject;
        }
    }
}
