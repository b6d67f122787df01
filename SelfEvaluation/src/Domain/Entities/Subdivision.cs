/*
 * Subdivision with a name, an active flag and its owning Division; Save and Delete have empty
 * bodies, so calling them has no effect.
 */
using SelfEvaluation.Domain.Repositories;

namespace SelfEvaluation.Domain.Entities
{
    public class Subdivision : IEntity
    {
        public virtual int Id { get; set; }
        public virtual string Name { get; set; }
        public virtual bool Active { get; set; }

        public virtual Division Division { get; set; }

        public virtual void Save(System.Data.SqlClient.SqlCommand command) { }

        public virtual void Delete(System.Data.SqlClient.SqlCommand command) { }
    }
}
