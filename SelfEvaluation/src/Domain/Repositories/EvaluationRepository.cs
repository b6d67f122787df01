/*
 * NHibernate criteria queries for evaluations. GetById and GetAll override the base versions so
 * the department is join-fetched instead of loaded separately. Two extra lists filter by year and
 * by department.
 */
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Transform;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Repositories
{
    public class EvaluationRepository : NHibernateRepository<Evaluation>
    {
        public EvaluationRepository() { }
        public EvaluationRepository(ISession session) : base(session) { }

        public override Evaluation GetById(int id)
        {
            return Session.CreateCriteria(typeof(Evaluation))
                .Add(Restrictions.Eq("Id", id))
                .SetFetchMode("Department", FetchMode.Join)
                .SetFetchMode("FormObjects", FetchMode.Join)
                .UniqueResult<Evaluation>();
        }

        public override List<Evaluation> GetAll()
        {
            // The alias joins Department so results sort by department name ascending, then by
            // year descending within each department. For example, 2024 comes before 2023.
            return Session.CreateCriteria(typeof(Evaluation))
                .CreateAlias("Department", "department")
                .AddOrder(new Order("department.Name", true))
                .AddOrder(new Order("Year", false))
                .SetFetchMode("Department", FetchMode.Join)
                .List<Evaluation>()
                .ToList();
        }

        /// <summary>
        /// DistinctRootEntity collapses duplicate root rows that join fetches can produce, so each
        /// evaluation is listed once.
        /// </summary>
        public List<Evaluation> EvaluationsForYear(int year)
        {
            return Session.CreateCriteria(typeof(Evaluation))
                .Add(Restrictions.Eq("Year", year))
                .SetFetchMode("Department", FetchMode.Join)
                .SetFetchMode("Division", FetchMode.Join)
                .SetResultTransformer(Transformers.DistinctRootEntity)
                .List<Evaluation>()
                .ToList();
        }
        /// <summary>
        /// Filters on the department's id. Because FormObjects is join-fetched, one row returns per
        /// form object, and DistinctRootEntity folds those rows back into a single evaluation each.
        /// </summary>
        public List<Evaluation> EvaluationsForDepartment(int departmentId)
        {
            return Session.CreateCriteria(typeof(Evaluation))
                .Add(Restrictions.Eq("Department.Id", departmentId))
                .SetFetchMode("Department", FetchMode.Join)
                .SetFetchMode("FormObjects", FetchMode.Join)
                .SetResultTransformer(Transformers.DistinctRootEntity)
                .List<Evaluation>()
                .ToList();
        }
    }
}
