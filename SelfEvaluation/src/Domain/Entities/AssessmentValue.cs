/*
 * Stores one answer in an assessment: the field and form object it belongs to, plus its value in
 * whichever typed slot fits, a choice reference or an attached file. AuditData flattens the row
 * into pairs of Ids and scalar values for auditing.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Domain.Entities
{
    public class AssessmentValue : IEntity, IAuditable
    {
        public virtual int Id { get; set; }
        public virtual Assessment Assessment { get; set; }
        public virtual FormFieldBase Field { get; set; }
        public virtual FormObjectBase Object { get; set; }
        public virtual Evaluation Evaluation { get; set; }
        public virtual bool? BoolValue { get; set; }
        public virtual int? IntValue { get; set; }
        public virtual Choice Choice { get; set; }
        public virtual string StringValue { get; set; }
        public virtual DateTime? DateTimeValue { get; set; }
        public virtual AssessmentAttachment FileValue { get; set; }

        public AssessmentValue()
        {
            
        }

        public virtual void Save(SqlCommand command)
        {
        }

        public virtual void Delete(SqlCommand command)
        {
        }

        public virtual Dictionary<string, object> AuditData()
        {
            // Assessment, Field, Object and Evaluation are dereferenced for their Ids, so all four
            // must be set before auditing. Choice and the attached file are left out.
            return new Dictionary<string, object>
            {
                { "Id", Id },
                { "AssessmentId", Assessment.Id },
                { "FieldId", Field.Id },
                { "FormObjectId", Object.Id },
                { "EvaluationId", Evaluation.Id },
                { "IntValue", IntValue },
                { "StringValue", StringValue },
                { "BoolValue", BoolValue },
                { "DateTimeValue", DateTimeValue }
            };
        }
    }
}
