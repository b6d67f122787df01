/*
 * Per-request transaction scope over the NHibernate session kept in HttpContext items. Start
 * creates one unit, begins a transaction and stores the unit in the request items. It refuses to
 * start a second while one is open. Callers work through Session and then call Commit, normally
 * inside a using block. Dispose rolls back anything uncommitted and clears the slot so a new unit
 * can start.
 */
using System;
using System.Web;
using NHibernate;

namespace SelfEvaluation.Domain
{
    public class UnitOfWork : IDisposable
    {
        private static UnitOfWork currentUnitOfWork
        {
            get { return (UnitOfWork)HttpContext.Current.Items["UnitOfWork"]; }
            set { HttpContext.Current.Items["UnitOfWork"] = value; }
        }
        public static UnitOfWork Current
        {
            get { return currentUnitOfWork; }
        }

        private ISession session;
        public ISession Session
        {
            get { return session; }
        }

        private ITransaction transaction;

        private UnitOfWork()
        {
            // The session must already sit in the request items under NHibernateSession, because
            // nothing here opens one.
            session = (ISession)HttpContext.Current.Items["NHibernateSession"];
            transaction = session.BeginTransaction();
        }

        public static UnitOfWork Start()
        {
            if (currentUnitOfWork != null)
                throw new InvalidOperationException("You cannot start more than one unit of work at the same time.");

            currentUnitOfWork = new UnitOfWork();
            return currentUnitOfWork;
        }

        public void Commit()
        {
            // Commit fails on a transaction that is no longer active, so a second Commit throws.
            if (!transaction.IsActive)
                throw new InvalidOperationException("No active transaction");

            transaction.Commit();
        }

        public void Rollback()
        {
            if (transaction.IsActive)
                transaction.Rollback();
        }

        void IDisposable.Dispose()
        {
            if (transaction.IsActive)
                transaction.Rollback();

            transaction.Dispose();
            transaction = null;

            currentUnitOfWork = null;
        }
    }
}
