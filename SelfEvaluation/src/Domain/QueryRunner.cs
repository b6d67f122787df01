/*
 * Runs query objects against the "SelfEvalDb" connection string. Each call opens a new connection
 * and hands the query a command with empty text on it. Both are disposed once the call returns.
 */
using System;
using System.Collections.Generic;
using NHibernate.SqlCommand;
using System.Configuration;
using System.Data.SqlClient;
using NHibernate;
using SelfEvaluation.Domain.Queries;
using NHibernate.Dialect;

namespace SelfEvaluation.Domain
{
    public class QueryRunner
    {
        public static T GetOne<T>(ISingleItemQuery<T> query)
        {
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["SelfEvalDb"].ConnectionString))
            {
                conn.Open();
                // The command starts with empty text, so each query must set CommandText and any
                // parameters itself.
                using (SqlCommand cmd = new SqlCommand(String.Empty, conn))
                {
                    // The connection closes on return, so the query must fully read its result
                    // before it returns.
                    T result = query.Execute(cmd);
                    return result;
                }
            }
        }

        public static List<T> GetList<T>(IMultipleItemQuery<T> query)
        {
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["SelfEvalDb"].ConnectionString))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(String.Empty, conn))
                {
                    List<T> results = query.Execute(cmd);
                    return results;
                }
            }
        }
    }
}
