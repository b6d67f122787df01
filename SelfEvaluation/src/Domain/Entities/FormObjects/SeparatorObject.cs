/*
 * A static form object whose settings are a SeparatorObjectProperties, kept as a JSON string in
 * PropertiesJson. RenderObject trims its ObjectType "SeparatorObject" to "Separator" to load
 * SeparatorView.ascx. Clone starts from a new instance, so ObjectType is set before AutoMapper
 * copies the other members.
 */
using System.Web;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public class SeparatorObject : FormObjectBase, IStaticFormObject<SeparatorObjectProperties>
    {
        [Newtonsoft.Json.JsonIgnore]
        public virtual string PropertiesJson
        {
            get { return JsonHelper.Serialize(this.Properties); }
            set { this.Properties = JsonHelper.Deserialize<SeparatorObjectProperties>(value); }
        }

        public virtual SeparatorObjectProperties Properties { get; set; }

        public SeparatorObject()
        {
            this.ObjectType = "SeparatorObject";
        }

        public SeparatorObject(JsonFormObject jsonObject)
        {
            AutoMapper.Mapper.Map<JsonFormObject, SeparatorObject>(jsonObject, this);
        }

        public virtual IFormObject Clone()
        {
            var obj = new SeparatorObject();
            AutoMapper.Mapper.Map<SeparatorObject, SeparatorObject>(this, obj);
            return obj;
        }
    }
}
