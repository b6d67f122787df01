/*
 * Holds one read-only row for a faculty member's queue: response and evaluation ids, CV file and
 * status, level, workflow status, available workflow actions, and the view, edit and recall
 * permissions. It implements IEntity but cannot be persisted: Save and Delete always throw
 * NotSupportedException. Any caller must therefore fill and read it, never write it back.
 */
using System;
using System.Collections.Generic;

using SelfEvaluation.Domain.Mappings;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Entities
{
    public class FacultyQueueItem : IEntity 
    {
        /// <summary>
        /// Nullable ids allow a row that has no response or evaluation yet.
        /// </summary>
        public int? ResponseId { get; set; }
        public string ResponseType { get; set; }
        public string CvFileName { get; set; }
        public CvStatus CvStatus { get; set; }
        public int? EvaluationId { get; set; }
        public int? EvaluationYear { get; set; }
        public string Level { get; set; }
        public string Status { get; set; }
        public List<WorkflowAction> Actions { get; set; }
        public bool CanView { get; set; }
        public bool CanEdit { get; set; }
        public bool CanRecall { get; set; }

        public void Save(System.Data.SqlClient.SqlCommand command)
        {
            throw new NotSupportedException();
        }

        public void Delete(System.Data.SqlClient.SqlCommand command)
        {
            throw new NotSupportedException();
        }
    }
}
