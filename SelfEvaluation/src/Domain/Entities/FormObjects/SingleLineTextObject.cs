/*
 * Represents a single-line text form object that owns one TextBoxField and a settings object.
 * PropertiesJson round-trips those settings through JsonHelper as a string. Both the JSON
 * constructor and Clone fill the instance through AutoMapper maps rather than copying members by
 * hand.
 */
namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public class SingleLineTextObject : FormObjectBase, ISingleFieldFormObject<TextBoxField, SingleLineTextObjectProperties>
    {
        #region Private Members
        private TextBoxField _field = null;
        private SingleLineTextObjectProperties _properties = null;
        #endregion

        #region Public Properties
        public virtual TextBoxField Field {
            get { return _field; }
            set { _field = value; }
        }

        /// <summary>
        /// JsonIgnore keeps this string out of Newtonsoft output, so the settings are not emitted
        /// both here and in Properties. Setting it replaces Properties with a newly deserialized
        /// object.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public virtual string PropertiesJson
        {
            get
            {
                return SelfEvaluation.Helpers.JsonHelper.Serialize(this.Properties);
            }
            set
            {
                this.Properties = Helpers.JsonHelper.Deserialize<SingleLineTextObjectProperties>(value);
            }
        }

        public virtual SingleLineTextObjectProperties Properties
        {
            get { return this._properties; }
            set { this._properties = value; }
        }
        #endregion

        #region Constructors
        public SingleLineTextObject()
        {
            this.ObjectType = "SingleLineTextObject";
        }

        /// <summary>
        /// The parameterless constructor is not chained here, so ObjectType comes only from
        /// whatever the map copies from jsonObject.
        /// </summary>
        public SingleLineTextObject(Helpers.JsonFormObject jsonObject)
        {
            AutoMapper.Mapper.Map<Helpers.JsonFormObject, SingleLineTextObject>(jsonObject, this);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Builds a new instance, so ObjectType is set by the parameterless constructor, then maps
        /// this object's members onto it.
        /// </summary>
        public virtual IFormObject Clone()
        {
            var c = new SingleLineTextObject();
            AutoMapper.Mapper.Map<SingleLineTextObject, SingleLineTextObject>(this, c);
            // Points the field's owner reference at the clone, so the clone's field refers to the
            // new object.
            c.Field.FormObject = c;
            
            return c;
        }
        #endregion
    }
}
