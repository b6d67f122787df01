using System;
using NHibernate;

namespace SelfEvaluation.Domain.Entities
{
    /// <summary>
    /// Defines the reminder email templates that can be sent to users
    /// 
    /// There can be multiple templates of the same type, but only one template
    /// can be active for each type.
    ///     
    /// </summary>

    public class ReminderTemplate : IEntity
    {
        public virtual int Id { get; set; }
        public virtual string Type { get; set; }
        public virtual string Subject { get; set; }
        public virtual string Body { get; set; }
        /// <summary>
        /// The one-active-per-type rule spans rows; setting Active here changes only this template.
        /// </summary>
        public virtual bool Active { get; set; }
        /// <summary>
        /// Both timestamps are nullable, and this class never sets them.
        /// </summary>
        public virtual DateTime? CreatedAt { get; set; }
        public virtual DateTime? UpdatedAt { get; set; }

        public ReminderTemplate()
        {
        }

        public virtual void Save(System.Data.SqlClient.SqlCommand command)
        {
            throw new NotImplementedException();
        }

        public virtual void Delete(System.Data.SqlClient.SqlCommand command)
        {
            throw new NotImplementedException();
        }
    }
}
