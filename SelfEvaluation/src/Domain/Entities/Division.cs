/*
 * Describes a division with an id, name, active flag, parent department and a set of subdivisions,
 * and starts that set empty so callers can add to it straight away.
 */
using System.Data.SqlClient;

namespace SelfEvaluation.Domain.Entities
{
    public class Division : IEntity
    {
        public virtual int Id { get; set; }

        public virtual string Name { get; set; }

        public virtual bool Active { get; set; }
        
        public virtual Department Department { get; set; }
        
        public virtual System.Collections.Generic.ISet<Subdivision> Subdivisions { get; set; }
        
        public Division()
        {
            // An insertion-ordered set keeps Subdivisions non-null on a new instance.
            Subdivisions = new Iesi.Collections.Generic.LinkedHashSet<Subdivision>();
        }
        
        public virtual void Save(SqlCommand command)
        {
        }

        public virtual void Delete(SqlCommand command)
        {
        }
    }
}
