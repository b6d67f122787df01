/*
 * Acts as an NHibernate pre-insert and pre-update listener that stamps creation and update times
 * and the session's login on entities implementing IHaveAuditInformation. Each handler writes the
 * values into the event's state array, which NHibernate uses for the SQL. It also writes them onto
 * the entity object, so the in-memory instance matches the row.
 */
using System;
using NHibernate.Event;
using NHibernate.Persister.Entity;
using System.Web;

namespace SelfEvaluation.Helpers
{
    [Serializable]
    public class AuditEventListener : IPreUpdateEventListener, IPreInsertEventListener
    {
        public bool OnPreUpdate(PreUpdateEvent @event)
        {
            var auditInfo = @event.Entity as IHaveAuditInformation;
            // Other entities pass through untouched. Returning false lets NHibernate continue
            // rather than veto the operation.
            if (auditInfo == null) return false;

            DateTime currentTime = DateTime.Now;
            // Falls back to "unknown" when the session has no Username entry.
            string login = (HttpContext.Current.Session["Username"] ?? "unknown").ToString();

            Set(@event.Persister, @event.State, "UpdatedAt", currentTime);
            Set(@event.Persister, @event.State, "UpdatedBy", login);
            
            auditInfo.UpdatedAt = currentTime;
            auditInfo.UpdatedBy = login;
            return false;
        }

        public bool OnPreInsert(PreInsertEvent @event)
        {
            var auditInfo = @event.Entity as IHaveAuditInformation;
            if (auditInfo == null) return false;

            DateTime currentTime = DateTime.Now;
            string login = (HttpContext.Current.Session["Username"] ?? "unknown").ToString();

            // A new row gets identical created and updated stamps; for example, inserting at 10:00
            // sets all four values to 10:00 and the login. Later updates change only UpdatedAt and
            // UpdatedBy.
            Set(@event.Persister, @event.State, "CreatedAt", currentTime);
            Set(@event.Persister, @event.State, "CreatedBy", login);
            Set(@event.Persister, @event.State, "UpdatedAt", currentTime);
            Set(@event.Persister, @event.State, "UpdatedBy", login);

            auditInfo.CreatedAt = currentTime;
            auditInfo.CreatedBy = login;
            auditInfo.UpdatedAt = currentTime;
            auditInfo.UpdatedBy = login;
            return false;
        }


        public System.Threading.Tasks.Task<bool> OnPreUpdateAsync(PreUpdateEvent @event, System.Threading.CancellationToken cancellationToken)
        {
            // The async variants run the synchronous logic and wrap its result in a completed
            // task.
            return System.Threading.Tasks.Task.FromResult(OnPreUpdate(@event));
        }

        public System.Threading.Tasks.Task<bool> OnPreInsertAsync(PreInsertEvent @event, System.Threading.CancellationToken cancellationToken)
        {
            return System.Threading.Tasks.Task.FromResult(OnPreInsert(@event));
        }

        void Set(IEntityPersister persister, object[] state, string propertyName, object value)
        {
            // Finds the property's slot in the state array by name; if the entity is mapped
            // without that property, the state is left unchanged.
            int index = Array.IndexOf(persister.PropertyNames, propertyName);
            if (index == -1)
                return;
            state[index] = value;
        }
    }
}
