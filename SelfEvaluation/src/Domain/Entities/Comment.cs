/*
 * Persists a comment on a response with hand-built SQL. Save picks UPDATE or INSERT by Id, stamps
 * the timestamps, binds parameters and reads the resulting key back into Id, while Delete removes
 * the row by Id. Both run on a caller-supplied SqlCommand whose connection must already be open.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Domain.Entities
{
    public class Comment : IEntity
    {

        #region IEntity Members

        public virtual int Id { get; set; }
        public virtual Response Response { get; set; }
        public virtual User User { get; set; }
        public virtual CommentDirection Direction { get; set; }
        public virtual CommentStatus Status { get; set; }
        public virtual string Text { get; set; }
        public virtual bool VisibleToFacultyMember { get; set; }
        public virtual System.Collections.Generic.IList<CommentRevision> Revisions { get; set; }
        public virtual DateTime? CreatedOn { get; set; }
        public virtual DateTime? ModifiedOn { get; set; }

        #endregion

        #region IEntity Members

        public virtual void Save(SqlCommand command)
        {
            // Any Id above zero counts as an existing row; zero or a negative Id takes the INSERT
            // path. The SQL is appended to whatever CommandText already holds.
            if (this.Id > 0)
            {
                command.CommandText += "UPDATE ";
                command.CommandText += "    Comments ";
                command.CommandText += "SET ";
                command.CommandText += "    ResponseId = @responseId, UserId = @userId, Text = @text, ModifiedOn = @modifiedOn ";
                command.CommandText += "WHERE ";
                command.CommandText += "    Id = @commentId ";
                // Returns the same Id so that the final ExecuteScalar yields a key on both paths.
                command.CommandText += "SELECT @commentId ";

                // Set before the parameters are bound below, so the new time is what gets written;
                // CreatedOn keeps its loaded value and is not in the SET list.
                this.ModifiedOn = DateTime.Now;
            }
            else
            {
                command.CommandText += "INSERT INTO ";
                command.CommandText += "    Comments (ResponseId, UserId, Text, CreatedOn, ModifiedOn) ";
                command.CommandText += "        VALUES (@responseId, @userId, @text, @createdOn, @modifiedOn) ";
                // SCOPE_IDENTITY returns the identity generated by this INSERT, which becomes the
                // new Id.
                command.CommandText += "SELECT SCOPE_IDENTITY() ";

                this.CreatedOn = DateTime.Now;
                this.ModifiedOn = DateTime.Now;
            }

            // All six parameters are bound on both paths, even those the chosen SQL does not
            // reference; only ResponseId, UserId, Text and the timestamps are written.
            command.Parameters.Add("@commentId", SqlDbType.Int).Value = this.Id;
            command.Parameters.Add("@responseId", SqlDbType.Int).Value = this.Response != null ? DBValue.FromNullableInt(this.Response.Id) : DBNull.Value;
            command.Parameters.Add("@userId", SqlDbType.Int).Value = this.User != null ? DBValue.FromNullableInt(this.User.Id) : DBNull.Value;
            command.Parameters.Add("@text", SqlDbType.VarChar).Value = Text;
            command.Parameters.Add("@createdOn", SqlDbType.DateTime,500).Value = this.CreatedOn;
            command.Parameters.Add("@modifiedOn", SqlDbType.DateTime,500).Value = this.ModifiedOn;

            this.Id = Convert.ToInt32(command.ExecuteScalar());
        }

        public virtual void Delete(SqlCommand command)
        {
            // Unlike Save, this replaces the command text instead of appending to it.
            command.CommandText = "DELETE FROM ";
            command.CommandText += "    Comments ";
            command.CommandText += "WHERE ";
            command.CommandText += "    Id = @commentId ";

            command.Parameters.Add("@commentId", SqlDbType.Int).Value = DBValue.FromNullableInt(this.Id);

            command.ExecuteNonQuery();
        }

        #endregion
    }
}
