/*
 * Reads the "SelfEvalDb" connection string from configuration. If that entry is missing, the
 * indexer returns null and the call throws NullReferenceException.
 */
using System.Configuration;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Web;

namespace SelfEvaluation.Helpers
{
    public class DbHelper
    {
        public static string ConnectionString()
        {
            return ConfigurationManager.ConnectionStrings["SelfEvalDb"].ConnectionString;
        }
    }
}
