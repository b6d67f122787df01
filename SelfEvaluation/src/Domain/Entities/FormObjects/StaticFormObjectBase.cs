/*
 * A form object with a JSON-ignored, untyped IFormObjectProperties bag and no fields of its own.
 */
using Newtonsoft.Json;
using System.Data.SqlClient;

namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public class StaticFormObjectBase : FormObjectBase
    {
        [JsonIgnore]
        public virtual IFormObjectProperties Properties { get; set; }
    }
}
