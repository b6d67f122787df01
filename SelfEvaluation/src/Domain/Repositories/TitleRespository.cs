/*
 * Repository for Title entities that relies wholly on NHibernateRepository.
 */
namespace SelfEvaluation.Domain.Repositories
{
	public class TitleRespository : NHibernateRepository<Entities.Title>
	{
		public TitleRespository()
			: base()
		{

		}
	}
}
