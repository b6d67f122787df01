/*
 * NHibernate repository for FormObjectBase entities. It uses either the base class's default
 * session or an ISession the caller supplies.
 */
using NHibernate;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Domain.Repositories
{
    public class FormObjectRepository : NHibernateRepository<FormObjectBase>
    {
        public FormObjectRepository() : base()
        {
        }

        public FormObjectRepository(ISession session) : base(session)
        {
            
        }
    }
}
