/*
 * Holds one file-upload field and its properties, which persist as JSON through PropertiesJson;
 * AutoMapper builds the object from a JsonFormObject and also copies it when cloning.
 */
using System.Web;
using AutoMapper;

using Newtonsoft.Json;

using SelfEvaluation.Helpers;

namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public class FileUploadObject : FormObjectBase, ISingleFieldFormObject<FileUploadField, FileUploadObjectProperties>
    {
        public virtual FileUploadField Field { get; set; }

        /// <summary>
        /// Left out of JSON output; reading serializes Properties and writing replaces Properties
        /// with a newly deserialized instance.
        /// </summary>
        [JsonIgnore]
        public virtual string PropertiesJson
        {
            get
            {
                return JsonHelper.Serialize(Properties);
            }
            set
            {
                Properties = JsonHelper.Deserialize<FileUploadObjectProperties>(value);
            }
        }

        public virtual FileUploadObjectProperties Properties { get; set; }

        public FileUploadObject() : base()
        {
            ObjectType = "FileUploadObject";
        }

        public FileUploadObject(JsonFormObject jsonObject)
        {
            Mapper.Map<JsonFormObject, FileUploadObject>(jsonObject, this);
        }

        public virtual IFormObject Clone()
        {
            FileUploadObject newFileUploadObject = new FileUploadObject();
            Mapper.Map<FileUploadObject, FileUploadObject>(this, newFileUploadObject);
            // Points the copied field's owner at the clone; Field must be non-null after mapping,
            // or this line throws.
            newFileUploadObject.Field.FormObject = newFileUploadObject;
            return newFileUploadObject;
        }
    }
}
