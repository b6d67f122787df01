namespace SelfEvaluation.Domain.Repositories
{
	public class TitleRespository : NHiberanteRepository<Entities.Title>
	{
		public TitleRespository()
			: base()
		{

		}
	}
}
