/*
 * Maps workflow tasks to the WorkflowTasks table with their task value, creation and completion
 * times, and many-to-one links to a response and two users.
 */
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Mappings
{
    public class WorkflowTaskMap : ClassMap<WorkflowTask>
    {
        public WorkflowTaskMap()
        {
            Table("WorkflowTasks");

            Id(x => x.Id);

            Map(x => x.Task);
            Map(x => x.CreatedOn);
            Map(x => x.CompletedOn);

            // Each reference is stored as a foreign key in the named column.
            References(x => x.Response).Column("ResponseId");
            References(x => x.FromUser).Column("FromUserId");
            References(x => x.ToUser).Column("ToUserId");
        }
    }
}
