/*
 * Form element for an email-address question that holds one text box field and typed properties.
 * PropertiesJson serializes Properties on get and deserializes into it on set, so both always
 * describe the same value. The JSON constructor and Clone copy state with AutoMapper. Clone then
 * points the copied field back at the clone.
 */
using AutoMapper;
using Newtonsoft.Json;

using SelfEvaluation.Helpers;

namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public class EmailAddressObject : FormObjectBase, ISingleFieldFormObject<TextBoxField, EmailAddressObjectProperties>, IFormObject<EmailAddressObjectProperties>
    {
        public virtual TextBoxField Field { get; set; }

        [JsonIgnore]
        public virtual string PropertiesJson
        {
            get { return JsonHelper.Serialize(Properties); }
            set { Properties = JsonHelper.Deserialize<EmailAddressObjectProperties>(value); }
        }

        public virtual EmailAddressObjectProperties Properties { get; set; }

        public EmailAddressObject()
        {
            ObjectType = "EmailAddressObject";
        }

        public EmailAddressObject(JsonFormObject jsonObject)
        {
            Mapper.Map<JsonFormObject, EmailAddressObject>(jsonObject, this);
        }

        public virtual IFormObject Clone()
        {
            EmailAddressObject clone = new EmailAddressObject();
            Mapper.Map<EmailAddressObject, EmailAddressObject>(this, clone);
            clone.Field.FormObject = clone;
            return clone;
        }
    }
}
