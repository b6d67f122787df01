/*
 * Maps an evaluation response to the Responses table. Status and workflow state, the responder's
 * appointment details, OPPE review fields and submission timestamps are plain columns. The
 * response references its evaluation and user, owns an optional CV file one-to-one, and owns six
 * child collections joined on ResponseId.
 */
using System.Linq;
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Mappings
{
    public class ResponseMap : ClassMap<Response>
    {
        public ResponseMap()
        {
            Table("Responses");

            Id(x => x.Id);

            Map(x => x.ResponseType);
            Map(x => x.Status);
            Map(x => x.CvFileName);
            Map(x => x.CvStatus);
            Map(x => x.WorkflowPosition);
            Map(x => x.WorkflowTask);
            Map(x => x.ShownAutoSaveMessage);

            // These are plain columns on the response, not references to Department or Division
            // entities, so they keep whatever text was saved.
            Map(x => x.HospitalTitle);
            Map(x => x.MedicalSchoolTitle);
            Map(x => x.Department);
            Map(x => x.DepartmentChairFirstName);
            Map(x => x.DepartmentChairLastName);
            Map(x => x.Division);
            Map(x => x.DivisionChiefFirstName);
            Map(x => x.DivisionChiefLastName);
            Map(x => x.Subdivision);
            Map(x => x.DelegateFirstName);
            Map(x => x.DelegateLastName);
            Map(x => x.ClinicalDivision);
            Map(x => x.HospitalEffectiveDate);
            Map(x => x.HospitalInactiveDate);
            Map(x => x.MedicalSchoolEffectiveDate);
            Map(x => x.MedicalSchoolInactiveDate);
            Map(x => x.YearsInRank);
            Map(x => x.MeetingDate);
            Map(x => x.OppeClinicalCredentials);
            Map(x => x.OppeQualityAssessed);
            Map(x => x.OppeIssuesDiscussed);
            Map(x => x.OppeComments);
            Map(x => x.OppeReviewer);
            Map(x => x.OppeReviewDate);
            Map(x => x.SubmittedAt);
            Map(x => x.CompletedAt);

            // Lazy, so the CV file is not loaded with the response until it is accessed. Cascading
            // all operations saves and deletes it together with the response, whose id CvFileMap
            // reuses as its key.
            HasOne(x => x.CvFile).Cascade.All().LazyLoad();

            References(x => x.Evaluation).Column("EvaluationId");
            References(x => x.User).Column("UserId");

            // Each child collection is Inverse, so ResponseId is written from the child's own
            // response reference. AllDeleteOrphan deletes a child row once it is removed from the
            // collection, and deletes all children when the response is deleted.
            HasMany(x => x.ResponseValues)
                .KeyColumn("ResponseId")
                .Inverse()
                .Cascade.AllDeleteOrphan();

            HasMany(x => x.Comments)
                .KeyColumn("ResponseId")
                .Inverse()
                .Cascade.AllDeleteOrphan();

            HasMany(x => x.Assessments)
                .KeyColumn("ResponseId")
                .Inverse()
                .Cascade.AllDeleteOrphan();

            HasMany(x => x.WorkflowActions)
                .KeyColumn("ResponseId")
                .Inverse()
                .Cascade.AllDeleteOrphan();

            HasMany(x => x.WorkflowTasks)
                .KeyColumn("ResponseId")
                .Inverse()
                .Cascade.AllDeleteOrphan();

            HasMany(x => x.Addenda)
                .KeyColumn("ResponseId")
                .Inverse()
                .Cascade.AllDeleteOrphan();
        }
    }
}
