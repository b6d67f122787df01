using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Domain.Repositories
{
    public class FormFieldRepository : NHiberanteRepository<FormFieldBase>
    {
        public FormFieldRepository()
            : base()
        {
        }

        public FormFieldRepository(NHibernate.ISession session)
            : base(session)
        {
        }
    }
}
