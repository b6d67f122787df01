/*
 * Repository for CommentRevision that offers only the generic NHibernateRepository operations.
 */
using System.Web;
using SelfEvaluation.Domain.Entities;
using NHibernate.Cfg;
using NHibernate.Criterion;
using NHibernate.Linq;

namespace SelfEvaluation.Domain.Repositories
{
    public class CommentRevisionRepository : NHibernateRepository<CommentRevision>
    {
    }
}
