/*
 * Generic data access that, for each call, opens a new connection from the "SelfEvalDb" connection
 * string, binds a fresh SqlCommand to it and hands the command to a query object or to the
 * entity's own Save or Delete. The `using` blocks dispose the command and connection when the call
 * returns or throws, so no state or transaction carries from one call to the next. Queries must
 * read all their results before returning, because the connection is closed right after.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Configuration;
using SelfEvaluation.Domain.Queries;

namespace SelfEvaluation.Domain
{
    public class EntityRepository<T> where T: IEntity
    {
        public T GetOne(ISingleEntityQuery<T> query)
        {
            T entity = default(T);

            // If "SelfEvalDb" is missing from configuration, the indexer returns null and this
            // line throws NullReferenceException.
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["SelfEvalDb"].ConnectionString))
            {
                connection.Open();

                using (SqlCommand command = new SqlCommand())
                {
                    command.Connection = connection;
                    // The query sets the command text and parameters and reads the reader.
                    // Whatever it returns, including null or default(T), is passed through.
                    entity = query.Execute(command);
                }
            }

            return entity;
        }

        public List<T> GetList(IEntityListQuery<T> query)
        {
            List<T> entities = new List<T>();

            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["SelfEvalDb"].ConnectionString))
            {
                connection.Open();

                using (SqlCommand command = new SqlCommand())
                {
                    command.Connection = connection;
                    // This replaces the empty list created above, so a query that returns null
                    // makes this method return null.
                    entities = query.Execute(command);
                }
            }

            return entities;
        }

        public PagedList<T> GetPagedList(IPagedEntityListQuery<T> query, int startRow, int pageSize, string sortColumn)
        {
            PagedList<T> entities = new PagedList<T>();

            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["SelfEvalDb"].ConnectionString))
            {
                connection.Open();

                using (SqlCommand command = new SqlCommand())
                {
                    command.Connection = connection;
                    // startRow, pageSize and sortColumn reach the query unchanged; the repository
                    // does no validation or paging of its own.
                    entities = query.Execute(command, startRow, pageSize, sortColumn);
                }
            }

            return entities;
        }

        public void Save(T entity)
        {
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["SelfEvalDb"].ConnectionString))
            {
                connection.Open();

                using (SqlCommand command = new SqlCommand())
                {
                    command.Connection = connection;
                    // The entity writes its own SQL, so the types that throw NotSupportedException
                    // fail here after the connection is already open.
                    entity.Save(command);
                }
            }
        }

        public void Delete(T entity)
        {
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["SelfEvalDb"].ConnectionString))
            {
                connection.Open();

                using (SqlCommand command = new SqlCommand())
                {
                    command.Connection = connection;
                    entity.Delete(command);
                }
            }
        }
    }
}
