/*
 * A form object holding one drop-down field, with its settings kept as a Properties object that is
 * serialized to and from JSON through PropertiesJson. It is filled from a posted JsonFormObject by
 * AutoMapper and deep-copied by Clone.
 */
using AutoMapper;
using Newtonsoft.Json;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Domain.Entities.FormObjects {
    public class DropDownObject: FormObjectBase, ISingleFieldFormObject<DropDownField, DropDownObjectProperties> {
        public virtual DropDownField Field { get; set; }
        public virtual ParagraphTextObject DetailsObject { get; set; }

        [JsonIgnore]
        public virtual string PropertiesJson {
            get {
                return JsonHelper.Serialize ( Properties );
            }

            set {
                Properties = JsonHelper.Deserialize<DropDownObjectProperties> ( value );
            }
        }

        public virtual DropDownObjectProperties Properties { get; set; }

        public DropDownObject() {
            ObjectType = "DropDownObject";
        }

        public DropDownObject ( JsonFormObject jsonObject ) {
            Mapper.Map<JsonFormObject, DropDownObject> ( jsonObject, this );
        }

        public virtual IFormObject Clone() {
            DropDownObject clone = new DropDownObject();

            Mapper.Map<DropDownObject, DropDownObject> ( this, clone );
            // Points the back references of the clone's field and of each of its choices at the
            // clone. Field must be non-null after the mapping, or this line throws.
            clone.Field.FormObject = clone;

            foreach ( Choice choice in clone.Field.Choices ) {
                choice.Field = clone.Field;
            }

            return clone;
        }
    }
}
