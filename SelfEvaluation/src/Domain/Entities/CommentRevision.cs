/*
 * An NHibernate entity recording one snapshot of a comment: who wrote it, against which response,
 * and with what status, direction, text and faculty visibility, along with the time. CreateComment
 * and UpdateComment each store one of these per create or update, while the Comment keeps the
 * current state. The properties are virtual so NHibernate can proxy the class, and the private
 * fields only back them.
 */
using System;
using System.Data.SqlClient;

namespace SelfEvaluation.Domain.Entities
{
    public class CommentRevision: IEntity
    {
        private int id;
        private Comment comment;
        private Response response;
        private User user;
        private CommentStatus status;
        private CommentDirection direction;
        private string text;
        private bool visibleToFacultyMember;
        private DateTime? timestamp;

        public virtual int Id
        {
            get { return id; }
            set { id = value; }
        }

        public virtual Comment Comment
        {
            get { return comment; }
            set { comment = value; }
        }

        public virtual Response Response
        {
            get { return response; }
            set { response = value; }
        }

        public virtual User User
        {
            get { return user; }
            set { user = value; }
        }

        public virtual CommentStatus Status
        {
            get { return status; }
            set { status = value; }
        }

        public virtual CommentDirection Direction
        {
            get { return direction; }
            set { direction = value; }
        }

        public virtual string Text
        {
            get { return text; }
            set { text = value; }
        }

        public virtual bool VisibleToFacultyMember
        {
            get { return visibleToFacultyMember; }
            set { visibleToFacultyMember = value; }
        }

        public virtual DateTime? Timestamp
        {
            get { return timestamp; }
            set { timestamp = value; }
        }

        /// <summary>
        /// The empty bodies satisfy IEntity; saving goes through CommentRevisionRepository and
        /// CommentRevisionMap instead.
        /// </summary>
        public virtual void Save(SqlCommand command) { }
        public virtual void Delete(SqlCommand command){}
    }
}
