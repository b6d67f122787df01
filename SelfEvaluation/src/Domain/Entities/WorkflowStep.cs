/*
 * One position in a user's workflow, linking the workflow owner (WorkflowUser) to the user at that
 * step (StepUser). The fields are persisted through WorkflowStepMap, and Save and Delete here do
 * nothing.
 */
using System.Data.SqlClient;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Domain.Entities
{
    public class WorkflowStep : IEntity
    {
        #region Properties
        public virtual int Id { get; set; }
        public virtual string WorkflowType { get; set; }
        public virtual User WorkflowUser { get; set; }
        public virtual User StepUser { get; set; }
        public virtual int Position { get; set; }
        #endregion

        #region Constructors
        public WorkflowStep()
        {
            // New steps default to the "Primary" workflow unless the caller changes WorkflowType.
            WorkflowType = "Primary";
        }
        #endregion

        #region Procedures
        /// <summary>
        /// Empty, so EntityRepository.Save opens a connection and then writes nothing for this
        /// type.
        /// </summary>
        public virtual void Save(SqlCommand command)
        {
        }
        
        public virtual void Delete(SqlCommand command)
        {
        }
        #endregion
    }
}
