/*
 * A text and value pair, generic over the value's type, with a flag marking the default entry of a
 * list.
 */
using System.Data.SqlClient;

namespace SelfEvaluation.Domain.Entities {
    public class LookupListItem<ValueType> : IEntity {
        public string Text { get; set; }
        public ValueType Value { get; set; }
        public bool IsDefault { get; set; }

        public void Save(SqlCommand command) {
            throw new System.NotImplementedException();
        }

        public void Delete(SqlCommand command) {
            throw new System.NotImplementedException();
        }
    }
}
