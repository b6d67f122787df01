/*
 * Holds one user's response to an evaluation: its status, CV file, workflow position, appointment
 * and Oppe details, timestamps, and the answers, comments, assessments, workflow items and addenda
 * tied to it. It can be built empty or from a SqlDataReader row. Answers are attached through
 * AddResponseValue. AuditData turns the core fields and every answer into nested dictionaries for
 * audit records.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Domain.Entities {
    public class Response: IEntity, IAuditable {
        public virtual int Id { get; set; }
        public virtual string ResponseType { get; set; }
        public virtual string Status { get; set; }
        public virtual string CvFileName { get; set; }
        public virtual CvStatus CvStatus { get; set; }
        public virtual int? WorkflowPosition { get; set; }
        public virtual string WorkflowTask { get; set; }
        public virtual bool ShownAutoSaveMessage { get; set; }
        public virtual string HospitalTitle { get; set; }
        public virtual string MedicalSchoolTitle { get; set; }
        public virtual string Department { get; set; }
        public virtual string DepartmentChairFirstName { get; set; }
        public virtual string DepartmentChairLastName { get; set; }
        public virtual string Division { get; set; }
        public virtual string DivisionChiefFirstName { get; set; }
        public virtual string DivisionChiefLastName { get; set; }
        public virtual string Subdivision { get; set; }
        public virtual string DelegateFirstName { get; set; }
        public virtual string DelegateLastName { get; set; }
        public virtual string ClinicalDivision { get; set; }
        public virtual DateTime? HospitalEffectiveDate { get; set; }
        public virtual DateTime? HospitalInactiveDate { get; set; }
        public virtual DateTime? MedicalSchoolEffectiveDate { get; set; }
        public virtual DateTime? MedicalSchoolInactiveDate { get; set; }
        public virtual int? YearsInRank { get; set; }
        public virtual DateTime? MeetingDate { get; set; }
        public virtual bool? OppeClinicalCredentials { get; set; }
        public virtual bool? OppeQualityAssessed { get; set; }
        public virtual bool? OppeIssuesDiscussed { get; set; }
        public virtual string OppeComments { get; set; }
        public virtual string OppeReviewer { get; set; }
        public virtual DateTime? OppeReviewDate { get; set; }
        public virtual DateTime? SubmittedAt { get; set; }
        public virtual DateTime? CompletedAt { get; set; }
        public virtual CvFile CvFile { get; set; }
        public virtual Evaluation Evaluation { get; set; }
        public virtual User User { get; set; }
        public virtual IList<ResponseValue> ResponseValues { get; set; }
        public virtual IList<Comment> Comments { get; set; }
        public virtual IList<Assessment> Assessments { get; set; }
        public virtual IList<WorkflowAction> WorkflowActions { get; set; }
        public virtual IList<WorkflowTask> WorkflowTasks { get; set; }
        public virtual IList<ResponseAddendum> Addenda { get; set; }

        /// <summary>
        /// Only ResponseValues is created here, so AddResponseValue works on a new instance. The
        /// other collections stay null until they are assigned.
        /// </summary>
        public Response() {
            this.ResponseValues = new List<ResponseValue> ();
        }

        /// <summary>
        /// Reads a minimal row. Id, EvaluationId and UserId must be non-null, or the .Value access
        /// throws. Evaluation and User become stub objects that carry only their ids. Only Status,
        /// CvFileName and the empty ResponseValues list are set besides these, and every other
        /// property keeps its default.
        /// </summary>
        public Response ( SqlDataReader reader ) {
            Id = DBValue.ToNullableInt ( reader ["Id"] ).Value;

            this.Evaluation = new Evaluation() {
                Id = DBValue.ToNullableInt ( reader ["EvaluationId"] ).Value
            };

            this.User = new User() {
                Id = DBValue.ToNullableInt ( reader ["UserId"] ).Value
            };
            Status = DBValue.ToNonNullString ( reader ["Status"] );
            CvFileName = DBValue.ToNonNullString ( reader ["CvFileName"] );
            ResponseValues = new List<ResponseValue>();
        }

        /// <summary>
        /// Sets the back reference before adding, so a value added this way points at this
        /// response. Adding to ResponseValues directly leaves that link unset.
        /// </summary>
        public virtual void AddResponseValue ( ResponseValue responseValue ) {
            responseValue.Response = this;

            ResponseValues.Add ( responseValue );
        }

        public virtual void Save ( SqlCommand command ) {

        }

        public virtual void Delete ( SqlCommand command ) {

        }

        /// <summary>
        /// Builds a dictionary of Id, EvaluationId, UserId, Status and CvFileName, plus a
        /// ResponseValues entry listing each answer's own AuditData. Evaluation, User and
        /// ResponseValues must be non-null, or this throws. For example, a response with two
        /// answers gives six keys, the last holding a two-item list.
        /// </summary>
        public virtual Dictionary<string, object> AuditData () {
            Dictionary<string, object> data = new Dictionary<string, object>();

            data.Add ( "Id", Id );
            data.Add ( "EvaluationId", this.Evaluation.Id );
            data.Add ( "UserId", this.User.Id );
            data.Add ( "Status", Status );
            data.Add ( "CvFileName", CvFileName );

            var responseValues = new List<Dictionary<string, object>>();

            foreach ( ResponseValue rv in ResponseValues ) {
                responseValues.Add ( rv.AuditData() );
            }

            data.Add ( "ResponseValues", responseValues );

            return data;
        }
    }
}
