/*
 * Stores one answer to a form field within a response. It has separate nullable slots for boolean,
 * integer, string and date answers, plus references to a choice and a file attachment. AuditData
 * flattens the key references and scalar values into a name/value dictionary for auditing.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Domain.Entities
{
    public class ResponseValue : IEntity, IAuditable
    {
        #region IEntity Members

        public virtual int Id { get; set; }
        public virtual Response Response { get; set; }
        public virtual FormFieldBase Field { get; set; }
        public virtual FormObjectBase Object { get; set; }
        public virtual Evaluation Evaluation { get; set; }
        public virtual Boolean? BoolValue { get; set; }
        public virtual int? IntValue { get; set; }
        public virtual Choice Choice { get; set; }
        public virtual string StringValue { get; set; }
        public virtual DateTime? DateTimeValue { get; set; }
        public virtual ResponseAttachment FileValue { get; set; }

        #endregion

        /// <summary>
        /// NHibernate needs a parameterless constructor to materialize this mapped entity.
        /// </summary>
        public ResponseValue()
        {
            
        }

        #region IEntity Members

        public virtual void Save(SqlCommand command)
        {
          
        }

        public virtual void Delete(SqlCommand command)
        {
          
        }

        #endregion

        #region IAuditable Members

        public virtual Dictionary<string, object> AuditData()
        {
            // Response, Field, Object and Evaluation must all be set, since their Id is read
            // directly and a null reference throws. Choice and FileValue are not included.
            return new Dictionary<string, object>
			{
				{ "Id", this.Id },
				{ "ResponseId", this.Response.Id },
				{ "FieldId", this.Field.Id },
				{ "FormObjectId", this.Object.Id },
				{ "EvaluationId", this.Evaluation.Id },
				{ "IntValue", this.IntValue },
				{ "StringValue", this.StringValue },
				{ "BoolValue", this.BoolValue },
				{ "DateTimeValue", this.DateTimeValue }
			};
        }
        #endregion
    }
}
