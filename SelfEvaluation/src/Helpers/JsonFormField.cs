/*
 * A plain data class holding a form field's id, type, key, name, position, properties and choices,
 * without IFormField's owning form object.
 */
using System.Collections.Generic;

namespace SelfEvaluation.Helpers
{
    public class JsonFormField
    {
        public int Id { get; set; }
        public string FieldType { get; set; }
        public string Key { get; set; }
        public string Name { get; set; }
        public int Position { get; set; }
        public JsonFormFieldProperties Properties { get; set; }
        public List<JsonChoice> Choices { get; set; }
    }
}
