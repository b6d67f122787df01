/*
 * Flattens a Subdivision into its id, its name and the id of its division.
 */
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Dto
{
	public class SubdivisionDto
	{
		public int Id { get; set; }

		public string Name { get; set; }

		public int? DivisionId { get; set; }

		public SubdivisionDto(Subdivision subdivision)
		{
			this.Id = subdivision.Id;
			this.Name = subdivision.Name;
			// A subdivision with no division gives 0 here, not null.
			this.DivisionId = subdivision.Division != null ? subdivision.Division.Id : 0;
		}
	}
}
