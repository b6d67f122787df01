/*
 * Opens a SelfEvalDb connection, hands an open command whose text starts empty to the passed
 * ICommand, then disposes both, even if it throws.
 */
using System.Data.SqlClient;
using System.Configuration;

namespace SelfEvaluation.Domain
{
    public class CommandExecutor
    {
        public static void Execute(ICommand query)
        {
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["SelfEvalDb"].ConnectionString))
            {
                connection.Open();
                using (SqlCommand command = new SqlCommand(string.Empty, connection))
                {
                    query.Execute(command);
                }
            }
        }
    }
}
