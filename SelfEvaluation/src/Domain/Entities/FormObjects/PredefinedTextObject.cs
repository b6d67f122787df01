using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using SelfEvaluation.Helpers;
using AutoMapper;

namespace SelfEvaluation.Domain.Entities.FormObjects
{
    /// <summary>
    /// Represents a predefined text form object.
    /// </summary>
    public class PredefinedTextObject : FormObjectBase, IStaticFormObject<PredefinedTextObjectProperties>
    {
        #region Fields
        #endregion
        #region Properties

        /// <summary>
        /// Gets or sets the properties for this object.
        /// </summary>
        [JsonIgnore]
        public virtual string PropertiesJson { get => JsonHelper.Serialize(Properties); set => Properties = JsonHelper.Deserialize<PredefinedTextObjectProperties>(value); }
        
        /// <summary>
        /// Gets or sets the properties for this object.
        /// </summary>
        public virtual PredefinedTextObjectProperties Properties { get; set; }
        
        #endregion
        #region Constructors
        /// <summary>
        /// The type string is what other code filters on when choosing objects by kind.
        /// </summary>
        public PredefinedTextObject()
            : base()
        {
            ObjectType = "PredefinedTextObject";
        }

        /// <summary>
        /// ObjectType comes from the mapped JSON object rather than being set here.
        /// </summary>
        public PredefinedTextObject(JsonFormObject jsonObject)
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
            // This object has no field, so unlike objects with one there is no back-reference to
            // restore after mapping.
            var clone = new PredefinedTextObject();
            Mapper.Map(this, clone);
            return clone;
        }
        #endregion
    }
}
