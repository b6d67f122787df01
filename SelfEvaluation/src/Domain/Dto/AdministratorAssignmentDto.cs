/*
 * Flattens an administrator assignment into plain ids for its user, department, division and
 * subdivision, so it can travel without the entity graph.
 */
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Mappings;

namespace SelfEvaluation.Domain.Dto
{
    public class AdministratorAssignmentDto
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int DepartmentId { get; set; }
        public int DivisionId { get; set; }
        public int SubdivisionId { get; set; }

        public AdministratorAssignmentDto()
        {
        }

        /// <summary>
        /// Each reference that is null becomes 0 here, so a 0 id means that part of the assignment
        /// was not set.
        /// </summary>
        public AdministratorAssignmentDto(AdministratorAssignment assignment)
        {
            this.Id = assignment.Id;
            this.UserId = (assignment.User != null) ? assignment.User.Id : 0;
            this.DepartmentId = (assignment.Department != null) ? assignment.Department.Id : 0;
            this.DivisionId = (assignment.Division != null) ? assignment.Division.Id : 0;
            this.SubdivisionId = (assignment.Subdivision != null) ? assignment.Subdivision.Id : 0;
        }
    }
}
