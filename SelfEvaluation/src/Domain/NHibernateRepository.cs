using System.Collections.Generic;
using System.Linq;
using System.Web.Configuration;
using FluentNHibernate.Cfg;
using FluentNHibernate.Cfg.Db;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Criterion;
using NHibernate.Linq;
using System.Data.SqlClient;
using SelfEvaluation.Domain.Queries;

namespace SelfEvaluation.Domain
{
    /// <summary>
    /// Thin wrapper over one ISession. It never opens, flushes or commits, so the caller owns the
    /// session lifetime and any transaction.
    /// </summary>
    public class NHibernateRepository<T>
        where T : class, IEntity
    {
        protected ISession Session { get; set; }
        protected ITransaction Transaction { get; set; }

        /// <summary>
        /// Instantiates the repository using the NHibernateSession in the HttpContext.Items.
        /// </summary>
        public NHibernateRepository()
        {
            // Needs a live web request whose Items holds the session under "NHibernateSession".
            // Outside a request HttpContext.Current is null and this throws. If the key is absent,
            // Session stays null and later calls fail.
            Session = (ISession)System.Web.HttpContext.Current.Items["NHibernateSession"];
        }

        /// <summary>
        /// Instantiates the repository using a given NHibernate session.
        /// </summary>
        /// <param name="session">NHibernate session</param>
        public NHibernateRepository(ISession session)
        {
            Session = session;
        }

        /// <summary>
        /// Saves the entity.
        /// </summary>
        /// <param name="item">Entity to save</param>
        public virtual void Save(T item)
        {
            // Inserts a transient item and updates a persistent one. The SQL runs at flush, not
            // here.
            Session.SaveOrUpdate(item);
        }

        /// <summary>
        /// Deletes the entity.
        /// </summary>
        /// <param name="item">Entity to delete</param>
        public virtual void Delete(T item)
        {
            // The row is removed at flush, cascading to children as the mapping specifies.
            Session.Delete(item);
        }

        /// <summary>
        /// Refreshes the entity.
        /// </summary>
        /// <param name="item">The entity to refresh</param>
        public virtual void Refresh(T item)
        {
            // Reloads the item from the database and discards its unflushed changes.
            Session.Refresh(item);
        }

        /// <summary>
        /// Gets the entity by id.
        /// </summary>
        /// <param name="id">Id of the entity</param>
        /// <returns>The entity.</returns>
        public virtual T GetById(int id)
        {
            // Returns null when no row has this id. The session cache is checked before the
            // database.
            return Session.Get<T>(id);
        }

        /// <summary>
        /// Gets all the entities of type T
        /// </summary>
        /// <returns>A list of all entities</returns>
        public virtual List<T> GetAll()
        {
            // Loads every row of T in one query; an empty table gives an empty list.
            var list = Session.CreateCriteria<T>().List<T>().ToList();

            return list ?? new List<T>();
        }

        /// <summary>
        /// Gets the entity with the given name.
        /// </summary>
        /// <param name="name">Name of the entity</param>
        /// <returns>The entity, or null when none has that name.</returns>
        public virtual T GetByName(string name)
        {
            // T must map a "Name" property, or the criteria fail. SetMaxResults(1) stops
            // UniqueResult from throwing when names repeat. With no ordering, which match is
            // returned is unspecified.
            return Session.CreateCriteria<T>().Add(Restrictions.Eq("Name", name)).SetMaxResults(1).UniqueResult<T>();
        }

        /// <summary>
        /// Returns a single item of type T using the given query object.
        /// </summary>
        /// <param name="query">The query object to execute</param>
        /// <returns>Result of the query.</returns>
        public T GetOne(ISingleEntityQuery2<T> query)
        {
            // Whatever the query returns is passed through, including null.
            var result = default(T);

            result = query.Execute(Session);

            return result;
        }

        /// <summary>
        /// Returns a list of type T using the given query object.
        /// </summary>
        /// <param name="query">The query object to execute</param>
        /// <returns>Result of the query.</returns>
        public List<T> GetList(IMultipleEntityQuery<T> query)
        {
            var result = new List<T>();

            result = query.Execute(Session);

            // A null query result becomes an empty list, so callers never get null.
            return result ?? new List<T>();
        }

        #region Private Methods

        /// <summary>
        ///  This method accepts an array of ICriterion objects and adds them to the given criteria object.
        /// </summary>
        /// <param name="criteria">The criteria object to which to add the criterion restrictions.</param>
        /// <param name="criterions">The array of ICriterion objects which are to be added to the criteria.</param>
        /// <returns>Returns the modified criteria.</returns>
        private static ICriteria AddCriterions(ICriteria criteria, ICriterion[] criterions)
        {
            // A null array leaves the criteria unchanged.
            if (criterions != null)
            {
                for (int i = 0; i < criterions.Length; i++)
                    criteria = criteria.Add(criterions[i]);
            }

            return criteria;
        }

        #endregion Private Methods
    }
}
