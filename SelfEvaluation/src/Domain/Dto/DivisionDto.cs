/*
 * Flattens a Division into its id, its name and the id of its parent department.
 */
using System.Web;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Dto
{
    public class DivisionDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int DepartmentId { get; set; }

        public DivisionDto(Division division)
        {
            this.Id = division.Id;
            this.Name = division.Name;
            // A division with no department gets DepartmentId 0.
            this.DepartmentId = division.Department != null ? division.Department.Id : 0;
        }
    }
}
