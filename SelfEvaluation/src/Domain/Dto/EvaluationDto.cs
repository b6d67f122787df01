/*
 * Flattens an Evaluation into plain fields and keeps only the department's id. The mapping
 * constructor reads Year.Value and Department.Id, so the evaluation needs a year and a department.
 */
using System.Web;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Dto
{
    public class EvaluationDto
    {
        public int Id { get; set; }
        public int Year { get; set; }
        public string Status { get; set; }
        public int LastFormScopeUniqueId { get; set; }
        public int DepartmentId { get; set; }

        public EvaluationDto()
        {
            
        }
        public EvaluationDto(Evaluation evaluation)
        {
            this.Id = evaluation.Id;
            this.Year = evaluation.Year.Value;
            this.Status = evaluation.Status;
            this.LastFormScopeUniqueId = evaluation.LastFormScopeUniqueId;
            this.DepartmentId = evaluation.Department.Id;
        }
    }
}
