/*
 * Maps Assessment to the Assessments table, with the three question answers, timestamps, Response
 * and User links, and a collection of assessment values.
 */
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Mappings
{
    public class AssessmentMap : ClassMap<Assessment>
    {
        public AssessmentMap()
        {
            Table("Assessments");
            Id(x => x.Id);
            Map(x => x.AnswerToQuestion01);
            Map(x => x.AnswerToQuestion02);
            Map(x => x.AnswerToQuestion03);
            Map(x => x.CreatedOn);
            Map(x => x.ModifiedOn);

            // Many-to-one links stored as foreign key columns on the Assessments row.
            References(x => x.Response).Column("ResponseId");
            References(x => x.User).Column("UserId");

            // Inverse means each value row writes its own AssessmentId. AllDeleteOrphan removes
            // values deleted from the collection and all values when the assessment is deleted
            // through NHibernate.
            HasMany(x => x.AssessmentValues).KeyColumn("AssessmentId").Inverse().Cascade.AllDeleteOrphan();
        }
    }
}
