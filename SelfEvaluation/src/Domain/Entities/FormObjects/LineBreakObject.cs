using AutoMapper;
using Newtonsoft.Json;
using SelfEvaluation.Helpers;
using System;

namespace SelfEvaluation.Domain.Entities.FormObjects
{
    /// <summary>
    /// Represents a line break static form object that can be placed on a form or response.
    /// </summary>
    public class LineBreakObject : FormObjectBase, IStaticFormObject<LineBreakObjectProperties>
    {
        /// <summary>
        /// JsonIgnore keeps this string out of JSON output, since Properties already carries the
        /// same data; the string form serves the PropertiesJson database column.
        /// </summary>
        [JsonIgnore]
        public virtual string PropertiesJson
        {
            get { return JsonHelper.Serialize(this.Properties); }
            // Setting the string replaces Properties with a newly deserialized object.
            set { this.Properties= JsonHelper.Deserialize<LineBreakObjectProperties>(value); }
        }
        public virtual LineBreakObjectProperties Properties { get; set; }

        public LineBreakObject()
        {
            // Set the type of object
            ObjectType = "LineBreakObject";
        }

        /// <summary>
        /// Constructor that uses a JsonFormObject to populate the properties of the object.
        /// </summary>
        /// <param name="jsonObject">Object containing field values.</param>
        public LineBreakObject(JsonFormObject jsonObject)
        {
            // ObjectType is not set here, so it takes whatever the mapping copies from jsonObject.
            Mapper.Map(jsonObject, this);
        }

        public virtual IFormObject Clone()
        {
            LineBreakObject clone = new LineBreakObject();
            // The clone gets its values only through the configured map, so any member that map
            // skips keeps the constructor defaults.
            Mapper.Map(this, clone);
            return clone;
        }
    }
}
