using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using SelfEvaluation.Helpers;
using AutoMapper;

namespace SelfEvaluation.Domain.Entities.FormObjects
{
    /// <summary>
    /// Represents a paragraph text form object.
    /// </summary>
    public class ParagraphTextObject : FormObjectBase, ISingleFieldFormObject<TextAreaField, ParagraphTextObjectProperties>
    {
        #region Fields
        #endregion
        #region Properties

        /// <summary>
        /// Gets or sets the field for this object.
        /// </summary>
        public virtual TextAreaField Field { get; set; }

        /// <summary>
        /// Gets or sets the properties for this object.
        /// </summary>
        [JsonIgnore]
        public virtual string PropertiesJson { get => JsonHelper.Serialize(Properties); set => Properties = JsonHelper.Deserialize<ParagraphTextObjectProperties>(value); }
        
        /// <summary>
        /// Gets or sets the properties for this object.
        /// </summary>
        public virtual ParagraphTextObjectProperties Properties { get; set; }
        
        #endregion
        #region Constructors
        /// <summary>
        /// The type string is what other code filters on, such as the report page's question list.
        /// </summary>
        public ParagraphTextObject()
            : base()
        {
            ObjectType = "ParagraphTextObject";
        }

        /// <summary>
        /// Here ObjectType comes from the mapped JSON object instead of being set in code.
        /// </summary>
        public ParagraphTextObject(JsonFormObject jsonObject) 
            : base()
        {
            Mapper.Map(jsonObject, this);
        }
        #endregion
        #region Methods

        /// <summary>
        /// "Clones" this object to create an identical copy.
        /// </summary>
        public virtual IFormObject Clone()
        {
            // Built through the parameterless constructor so the type string is set before
            // mapping.
            var clone = new ParagraphTextObject();
            Mapper.Map(this, clone);
            // Without this the cloned field could still point back at the source object.
            clone.Field.FormObject = clone; // Required since some of the members get flushed on mapping for circular references;
            return clone;
        }
        #endregion
    }
}
