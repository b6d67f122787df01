/*
 * Looks up a single email template by its Key. UniqueResult returns null when no template matches
 * and throws when several do.
 */
using NHibernate.Criterion;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Repositories
{
    public class EmailTemplateRespository : NHibernateRepository<EmailTemplate>
    {
        public EmailTemplate GetByKey(string key)
        {
            EmailTemplate template = Session.CreateCriteria<EmailTemplate>().Add(Restrictions.Eq("Key", key)).UniqueResult<EmailTemplate>();
            return template;
        }
    }
}
