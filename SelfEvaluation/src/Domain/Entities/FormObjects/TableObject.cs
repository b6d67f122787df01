/*
 * A form object made of a list of TextBoxField entries plus a TableObjectProperties settings
 * object. The settings can be read and written as one JSON string. It can be built empty, built
 * from a JsonFormObject by AutoMapper and per-field TextBoxField construction, or deep-cloned
 * field by field.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using AutoMapper;
using Newtonsoft.Json;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public class TableObject : FormObjectBase, IMultipleFieldFormObject<TextBoxField, TableObjectProperties>
    {
        public virtual IList<TextBoxField> Fields { get; set; }

        /// <summary>
        /// Exposes Properties as one JSON string through JsonHelper, so the settings can be stored
        /// as text. Setting it replaces Properties with a newly deserialized object.
        /// </summary>
        [JsonIgnore]
        public virtual string PropertiesJson
        {
            get { return JsonHelper.Serialize(Properties); }
            set { Properties = JsonHelper.Deserialize<TableObjectProperties>(value); }
        }

        public virtual TableObjectProperties Properties { get; set; }

        #region Constructors

        public TableObject()
        {
            ObjectType = "TableObject";
            Fields = new List<TextBoxField>();
        }

        /// <summary>
        /// Fields is created before Mapper.Map runs, and each entry in jsonObject.Fields is then
        /// wrapped in its own TextBoxField. This constructor does not set ObjectType itself; the
        /// parameterless constructor sets it to "TableObject".
        /// </summary>
        public TableObject(JsonFormObject jsonObject)
        {
            Fields = new List<TextBoxField>();

            Mapper.Map(jsonObject, this);

            foreach (var item in jsonObject.Fields)
            {
                var field = new TextBoxField(item);
                Fields.Add(field);
            }
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Starts from a new TableObject and copies this object's mapped members onto it. It then
        /// adds a clone of each field to the clone's Fields.
        /// </summary>
        public virtual IFormObject Clone()
        {
            TableObject cloned = new TableObject();

            Mapper.Map(this, cloned);

            foreach (TextBoxField field in Fields)
            {
                TextBoxField clonedField = (TextBoxField)field.Clone();
                // Points the cloned field at the cloned table, so the copy does not refer back to
                // the original table.
                clonedField.FormObject = cloned;
                cloned.Fields.Add(clonedField);
            }

            return cloned;
        }

        #endregion Methods
    }
}
