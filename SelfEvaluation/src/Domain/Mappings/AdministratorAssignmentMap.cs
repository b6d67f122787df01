/*
 * Maps AdministratorAssignment to the AdministratorAssignments table with FluentNHibernate, keyed
 * by Id, and links each assignment to a user, department, division and subdivision through
 * foreign-key columns.
 */
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Mappings
{
    public class AdministratorAssignmentMap : ClassMap<AdministratorAssignment>
    {
        public AdministratorAssignmentMap()
        {
            Table("AdministratorAssignments");

            Id(x => x.Id);

            References(x => x.User).Column("UserId");
            References(x => x.Department).Column("DepartmentId");
            References(x => x.Division).Column("DivisionId");
            References(x => x.Subdivision).Column("SubdivisionId");
        }
    }
}
