using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Domain.Entities
{
    /// <summary>
    /// The workflow task
    /// </summary>
    public class WorkflowTask : IEntity
    {
        #region properties
        private int? _id;

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        public virtual int? Id 
        {
            get { return this._id; }
            set { this._id = value; }
        }

        private Response _response;

        /// <summary>
        /// Gets or sets the response.
        /// </summary>
        /// <value>The response.</value>
        public virtual Response Response
        {
            get { return this._response; }
            set { this._response = value; }
        }

        private User _fromUser;

        /// <summary>
        /// Gets or sets from user.  This is the user that created the workflow task.
        /// </summary>
        /// <value>From user.</value>
        public virtual User FromUser
        {
            get { return this._fromUser; }
            set { this._fromUser = value; }
        }

        private User _toUser;

        /// <summary>
        /// Gets or sets to user.  This is the user that has to complete the task.
        /// </summary>
        /// <value>To user.</value>
        public virtual User ToUser
        {
            get { return this._toUser; }
            set { this._toUser = value; }
        }


        private string _task;

        /// <summary>
        /// Gets or sets the task description.
        /// </summary>
        /// <value>The task description.</value>
        public virtual string Task
        {
            get { return this._task; }
            set { this._task = value; }
        }

        private DateTime? _createdOn;

        /// <summary>
        /// Gets or sets the created on date.
        /// </summary>
        /// <value>The created on date.</value>
        public virtual DateTime? CreatedOn
        {
            get { return this._createdOn; }
            set { this._createdOn = value; }
        }

        private DateTime? _completedOn;

        /// <summary>
        /// Gets or sets the completed on date.  This is the timestamp that the 
        /// user completes the task.
        /// </summary>
        /// <value>The completed on date.</value>
        public virtual DateTime? CompletedOn
        {
            get { return this._completedOn; }
            set { this._completedOn = value; }
        }

        /// <summary>
        /// Returns true when this workflow task has been completed
        /// </summary>
        public virtual bool IsCompleted
        {
            get
            {
                // Completion depends only on CompletedOn; no other field marks a task as done.
                if (this.CompletedOn.HasValue)
                {
                    return true;
                }

                return false;
            }
        }
        #endregion

        #region save
        /// <summary>
        /// Saves this instance.
        /// </summary>
        /// <param name="command">The command.</param>
        public virtual void Save(SqlCommand command)
        {
            //if we have an Id then we're updating an existent record
            if (this.Id != null)
            {
                command.CommandText = "UPDATE ";
                command.CommandText += "    WorkflowTasks ";
                command.CommandText += "SET ";
                command.CommandText += "    ResponseId = @responseId, FromUserId = @fromUserId, ToUserId = @toUserId, Task = @task, CreatedOn = @createdOn, CompletedOn = @completedOn ";
                command.CommandText += "WHERE ";
                command.CommandText += "    Id = @taskId ";
                // Selecting the existing id lets ExecuteScalar return an id on both paths, so the
                // assignment at the end works for updates as well as inserts.
                command.CommandText += "SELECT @taskId ";

                // Parameters are added without clearing, so the command must not already hold any
                // of these names.
                command.Parameters.Add("@taskId", SqlDbType.Int).Value = this.Id;
            }
            else
            {
                command.CommandText = "INSERT INTO ";
                command.CommandText += "    WorkflowTasks (ResponseId, FromUserId, ToUserId, Task, CreatedOn, CompletedOn) ";
                command.CommandText += "        VALUES (@responseId, @fromUserId, @toUserId, @task, @createdOn, @completedOn) ";
                // SCOPE_IDENTITY returns the identity created in this scope as a decimal, which
                // Convert.ToInt32 turns into the new id.
                command.CommandText += "SELECT SCOPE_IDENTITY() ";
            }
            // A missing related object and a related object with no Id are both stored as NULL.
            command.Parameters.Add("@responseId", SqlDbType.Int).Value = (this.Response != null) ? DBValue.FromNullableInt(this.Response.Id) : DBNull.Value;
            command.Parameters.Add("@fromUserId", SqlDbType.Int).Value = (this.FromUser != null) ? DBValue.FromNullableInt(this.FromUser.Id) : DBNull.Value;       
            command.Parameters.Add("@toUserId", SqlDbType.Int).Value = (this.ToUser != null) ? DBValue.FromNullableInt(this.ToUser.Id) : DBNull.Value;     
            
            // Values longer than 50 characters are cut to 50 when sent.
            command.Parameters.Add("@task", SqlDbType.VarChar, 50).Value = this.Task;
            command.Parameters.Add("@createdOn", SqlDbType.DateTime).Value = this.CreatedOn;     
            // A task that is not completed stores NULL here, which is what IsCompleted relies on.
            command.Parameters.Add("@completedOn", SqlDbType.DateTime).Value = DBValue.FromNullableDateTime(this.CompletedOn);
            
            // After an insert this assigns the new id, so the next Save on this instance takes the
            // UPDATE path.
            this.Id = Convert.ToInt32(command.ExecuteScalar());
        }
        #endregion

        #region delete
        /// <summary>
        /// Removes this instance.
        /// </summary>
        /// <param name="command">The command.</param>
        public virtual void Delete(SqlCommand command)
        {
            command.CommandText = "DELETE FROM ";
            command.CommandText += "    WorkflowTasks ";
            command.CommandText += "WHERE ";
            command.CommandText += "    Id = @taskId ";

            // A null Id sends NULL, and under default ANSI null handling "Id = NULL" matches no
            // row, so nothing is deleted.
            command.Parameters.Add("@taskId", SqlDbType.Int).Value = DBValue.FromNullableInt(this.Id);

            command.ExecuteNonQuery();
        }
        #endregion
    }
}
