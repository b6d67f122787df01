/*
 * Form object that points to a downloadable form file and keeps its settings in a
 * FileDownloadObjectProperties. PropertiesJson converts those settings to and from JSON through
 * JsonHelper and is left out of Newtonsoft serialization. AutoMapper fills an instance from a
 * JsonFormObject and copies one into a clone.
 */
using AutoMapper;
using Newtonsoft.Json;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public class FileDownloadObject : FormObjectBase, IStaticFormObject<FileDownloadObjectProperties>
    {
        [JsonIgnore]
        public virtual string PropertiesJson
        {
            get { return JsonHelper.Serialize(Properties); }
            set { Properties = JsonHelper.Deserialize<FileDownloadObjectProperties>(value); }
        }

        private FileDownloadObjectProperties fd;
        public virtual FileDownloadObjectProperties Properties
		{
            get { return fd; }
			set { fd = value; }
		}

        public FileDownloadObject()
            : base()
        {
            this.ObjectType = "FileDownloadObject";
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one does not set ObjectType; that value comes
        /// only from what Mapper.Map copies.
        /// </summary>
        public FileDownloadObject(JsonFormObject jsonObject)
        {
            Mapper.Map(jsonObject, this);
        }

        public virtual IFormObject Clone()
        {
            FileDownloadObject c = new FileDownloadObject();
            Mapper.Map(this, c);
            return c;
        }
    }
}
