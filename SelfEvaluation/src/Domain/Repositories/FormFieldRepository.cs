/*
 * Gives repository access to form fields of any subclass through the generic NHibernate
 * repository.
 */
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Domain.Repositories
{
    public class FormFieldRepository : NHibernateRepository<FormFieldBase>
    {
        public FormFieldRepository()
            : base()
        {
        }

        /// <summary>
        /// Lets a caller share an existing NHibernate session.
        /// </summary>
        public FormFieldRepository(NHibernate.ISession session)
            : base(session)
        {
        }
    }
}
