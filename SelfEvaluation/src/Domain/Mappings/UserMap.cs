/*
 * Maps User to the Users table: scalar columns named after their properties, many-to-one links to
 * department, division, subdivision, delegate and other user rows, and two owned collections. No
 * column names are given for the scalar properties, so each database column must match its
 * property name.
 */
using System.Linq;
using FluentNHibernate.Mapping;
using Iesi.Collections;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Mappings
{
    public class UserMap : ClassMap<User>
    {
        public UserMap()
        {
            Table("Users");
            Id(x => x.Id);
            Map(x => x.Login);
            Map(x => x.PartnersUser);
            Map(x => x.PasswordHash);
            Map(x => x.Email);
            Map(x => x.FirstName);
            Map(x => x.MiddleName);
            Map(x => x.LastName);
            Map(x => x.EmployeeNumber);
            Map(x => x.UserType);
            Map(x => x.CanBeLinkedUser);
            Map(x => x.CanAssumeDelegateRole);
            Map(x => x.AbbreviatedReview);
            Map(x => x.EvaluationRequired);
            Map(x => x.EvaluationNotRequiredReason);
            Map(x => x.EvaluationNotRequiredOther);
            Map(x => x.SecondaryEvaluationRequired);
            Map(x => x.SecondaryEvaluationNotRequiredReason);
            Map(x => x.SecondaryEvaluationNotRequiredOther);
            Map(x => x.ResearchOnly);
            Map(x => x.ExcludeFromWorkflow);
            Map(x => x.ExcludeFromReminders);
            Map(x => x.HospitalTitlePrefix);
            Map(x => x.HospitalTitle);
            Map(x => x.ElrerexTitle);
            Map(x => x.TorrelioRank);
            Map(x => x.HmsRank);
            Map(x => x.HospitalEffectiveDate);
            Map(x => x.HospitalInactiveDate);
            Map(x => x.MedicalSchoolTitlePrefix);
            Map(x => x.MedicalSchoolTitle);
            Map(x => x.MedicalSchoolEffectiveDate);
            Map(x => x.MedicalSchoolInactiveDate);
            Map(x => x.YearsInRank);

            // References map as many-to-one through the named foreign key columns, and several
            // point back into Users itself (delegates and AlterEgoId).
            References(x => x.Department).Column("DepartmentId");
            References(x => x.PrimaryDivision).Column("PrimaryDivisionId");
            References(x => x.PrimarySubdivision).Column("PrimarySubdivisionId");
            References(x => x.PrimaryDelegate).Column("PrimaryDelegateId");
            References(x => x.SecondaryDivision).Column("SecondaryDivisionId");
            References(x => x.SecondarySubdivision).Column("SecondarySubdivisionId");
            References(x => x.SecondaryDelegate).Column("SecondaryDelegateId");
            References(x => x.ClinicalDivision).Column("ClinicalDivisionId");
            References(x => x.AlterEgo).Column("AlterEgoId");

            // Cascade.All saves and deletes these children along with the user but, lacking orphan
            // deletion, leaves a row in place when it is only removed from the collection. Inverse
            // means each child's own reference writes UserId.
            HasMany(x => x.AdministratorAssignments).KeyColumn("UserId").Cascade.All().Inverse();
            // Keyed on WorkflowUserId, the column WorkflowStepMap writes from WorkflowUser, so a
            // step added here needs its WorkflowUser set to be linked.
            HasMany(x => x.WorkflowSteps).KeyColumn("WorkflowUserId").Cascade.All().Inverse();
        }
    }
}
