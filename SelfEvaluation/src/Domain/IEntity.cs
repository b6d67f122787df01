/*
 * An entity that saves or deletes itself through a given SqlCommand.
 */
using System.Data.SqlClient;

namespace SelfEvaluation.Domain
{
    public interface IEntity
    {
        void Save(SqlCommand command);
        void Delete(SqlCommand command);
    }
}
