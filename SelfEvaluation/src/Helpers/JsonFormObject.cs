/*
 * Holds the JSON shape of one form object. It has a single Field or a list of Fields, its
 * properties, and an optional nested DetailsObject of the same type.
 */
using System.Collections.Generic;

namespace SelfEvaluation.Helpers
{
    public class JsonFormObject
    {
        public int Id { get; set; }
        public string ObjectType { get; set; }
        public string ObjectKey { get; set; }
        public int Position { get; set; }
        public JsonFormField Field { get; set; }
        public List<JsonFormField> Fields { get; set; }
        public JsonFormObject DetailsObject { get; set; }
        public JsonFormObjectProperties Properties { get; set; }
    }
}
