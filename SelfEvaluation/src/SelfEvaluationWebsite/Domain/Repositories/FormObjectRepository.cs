using NHibernate;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Domain.Repositories
{
    public class FormObjectRepository : NHiberanteRepository<FormObjectBase>
    {
        public FormObjectRepository() : base()
        {
        }

        public FormObjectRepository(ISession session) : base(session)
        {
            
        }
    }
}
