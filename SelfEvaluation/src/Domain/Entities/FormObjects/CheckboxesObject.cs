/*
 * A form object made of several checkbox fields, whose settings live in a Properties object that
 * is stored as a JSON string through PropertiesJson. It can be built from a posted JsonFormObject:
 * AutoMapper copies the shared members, and each JSON field becomes its own CheckboxField. Clone
 * builds a deep copy of the object and its fields.
 */
using AutoMapper;
using Newtonsoft.Json;
using SelfEvaluation.Helpers;
using System.Collections.Generic;

namespace SelfEvaluation.Domain.Entities.FormObjects {
    public class CheckboxesObject: FormObjectBase, IMultipleFieldFormObject<CheckboxField, CheckboxesObjectProperties> {
        public virtual IList<CheckboxField> Fields { get; set; }
        public virtual ParagraphTextObject DetailsObject { get; set; }

        /// <summary>
        /// This is the persisted text form of Properties. Reading it serializes Properties, and
        /// setting it replaces Properties with the deserialized value. Newtonsoft leaves it out of
        /// JSON output.
        /// </summary>
        [JsonIgnore]
        public virtual string PropertiesJson {
            get {
                return JsonHelper.Serialize ( Properties );
            }

            set {
                Properties = JsonHelper.Deserialize<CheckboxesObjectProperties> ( value );
            }
        }

        public virtual CheckboxesObjectProperties Properties { get; set; }

        public CheckboxesObject() {
            ObjectType = "CheckboxesObject";
            Fields = new List<CheckboxField>();
        }

        public CheckboxesObject ( JsonFormObject jsonObject ) {
            Fields = new List<CheckboxField>();

            Mapper.Map<JsonFormObject, CheckboxesObject> ( jsonObject, this );

            CheckboxField checkboxField;

            foreach ( JsonFormField jsonField in jsonObject.Fields ) {
                checkboxField = new CheckboxField ( jsonField );
                Fields.Add ( checkboxField );
            }
        }

        public virtual IFormObject Clone() {
            CheckboxesObject clone = new CheckboxesObject();

            Mapper.Map<CheckboxesObject, CheckboxesObject> ( this, clone );

            CheckboxField checkboxFieldClone;

            // Each field is cloned on its own and its FormObject is pointed at the new object, so
            // the copied fields refer to the copy rather than this object.
            foreach ( CheckboxField checkbox in Fields ) {
                checkboxFieldClone = (CheckboxField)checkbox.Clone();
                checkboxFieldClone.FormObject = clone;

                clone.Fields.Add ( checkboxFieldClone );
            }

            return clone;
        }
    }
}
