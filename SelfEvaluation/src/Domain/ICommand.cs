/*
 * A database action run on a given SqlCommand that returns nothing.
 */
using System.Data.SqlClient;

namespace SelfEvaluation.Domain
{
    public interface ICommand
    {
        void Execute(SqlCommand command);
    }
}
