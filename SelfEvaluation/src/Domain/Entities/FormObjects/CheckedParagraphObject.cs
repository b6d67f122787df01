/*
 * Form object holding up to two child fields, a checkbox keyed "checkbox" and a text area keyed
 * "textarea", plus settings kept as a CheckedParagraphObjectProperties that round-trips through a
 * JSON string. The JsonFormObject constructor maps the incoming object onto itself with
 * AutoMapper, then builds typed fields from whichever keyed JSON fields exist. Clone copies state
 * the same way and deep-copies each recognised field, re-pointing it at the clone.
 */
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using AutoMapper;
using Newtonsoft.Json;
using SelfEvaluation.Helpers;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;

namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public class CheckedParagraphObject : FormObjectBase, IMultipleFieldFormObject<FormFieldBase, CheckedParagraphObjectProperties>
    {
        public virtual System.Collections.Generic.IList<FormFieldBase> Fields { get; set; }

        /// <summary>
        /// String form of Properties for storage; setting it replaces Properties with a newly
        /// deserialized instance, and JsonIgnore keeps it out of this object's own JSON output.
        /// </summary>
        [JsonIgnore]
        public virtual string PropertiesJson
        {
            get { return JsonHelper.Serialize(Properties); }
            set { Properties = JsonHelper.Deserialize<CheckedParagraphObjectProperties>(value); }
        }

        public virtual CheckedParagraphObjectProperties Properties { get; set; }

        public virtual CheckboxField Checkbox
        {
            // Null when no field has this key; throws InvalidCastException if the keyed field is
            // of another type.
            get { return (CheckboxField)Fields.FirstOrDefault(x => x.Key == "checkbox"); }
        }

        public virtual TextAreaField TextArea
        {
            // Same lookup as Checkbox, for the "textarea" key.
            get { return (TextAreaField)Fields.FirstOrDefault(x => x.Key == "textarea"); }
        }

        public CheckedParagraphObject()
        {
            this.ObjectType = "CheckedParagraphObject";
            this.Fields = new System.Collections.Generic.List<FormFieldBase>();
            this.Properties = new CheckedParagraphObjectProperties();
        }

        public CheckedParagraphObject(JsonFormObject jsonObject)
        {
            // Fields must be non-null before the Add calls below.
            this.Fields = new System.Collections.Generic.List<FormFieldBase>();
            Mapper.Map<JsonFormObject, CheckedParagraphObject>(jsonObject, this);

            // A missing key leaves that field out; with duplicate keys only the first match is
            // used.
            JsonFormField jsonCheckboxField = jsonObject.Fields.FirstOrDefault(x => x.Key == "checkbox");
            if (jsonCheckboxField != null)
            {
                CheckboxField checkboxField = new CheckboxField(jsonCheckboxField);
                this.Fields.Add(checkboxField);
            }

            JsonFormField jsonTextAreaField = jsonObject.Fields.FirstOrDefault(x => x.Key == "textarea");
            if (jsonTextAreaField != null)
            {
                TextAreaField textAreaField = new TextAreaField(jsonTextAreaField);
                this.Fields.Add(textAreaField);
            }
        }

        public virtual IFormObject Clone()
        {
            CheckedParagraphObject clone = new CheckedParagraphObject();
            Mapper.Map<CheckedParagraphObject, CheckedParagraphObject>(this, clone);
            // Only checkbox and text area fields are carried over; any other field type is left
            // out of the clone.
            foreach (IFormField o in Fields)
            {
                if (o is CheckboxField)
                {
                    CheckboxField cl = (CheckboxField)o.Clone();
                    // Each copied field points back to the clone, not the original object.
                    cl.FormObject = clone;
                    clone.Fields.Add(cl);
                }
                else if (o is TextAreaField)
                {
                    TextAreaField cl = (TextAreaField)o.Clone();
                    cl.FormObject = clone;
                    clone.Fields.Add(cl);
                }
            }
            return clone;
        }
    }
}
