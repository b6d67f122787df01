/*
 * Maps WorkflowStep to the WorkflowSteps table: its type, its position and two links into Users.
 */
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Mappings
{
    public class WorkflowStepMap : ClassMap<WorkflowStep>
    {
        public WorkflowStepMap()
        {
            Table("WorkflowSteps");
            Id(x => x.Id);
            Map(x => x.WorkflowType);
            Map(x => x.Position);

            // WorkflowUserId is the owning side of the inverse WorkflowSteps collection in
            // UserMap. StepUserId names the user acting at this step.
            References(x => x.WorkflowUser).Column("WorkflowUserId");
            References(x => x.StepUser).Column("StepUserId");
        }
    }
}
