/*
 * Persisted record of an uploaded form file: its name, extension, content type, size, raw bytes
 * and timestamps. Both IEntity Save and Delete throw NotSupportedException, so storage goes
 * through the NHibernate mapping instead.
 */
using System;
using System.Data.SqlClient;

namespace SelfEvaluation.Domain.Entities
{
    public class FormFile : IEntity
    {
        public virtual int Id { get; set; }
        public virtual string Filename { get; set; }
        public virtual string Extension { get; set; }
        public virtual string Type { get; set; }
        public virtual int Size { get; set; }
        public virtual byte[] Data { get; set; }
        public virtual DateTime CreatedAt { get; set; }
        public virtual DateTime UpdatedAt { get; set; }

        public FormFile()
        {
        }

        void IEntity.Save(SqlCommand command)
        {
            throw new NotSupportedException();
        }

        void IEntity.Delete(SqlCommand command)
        {
            throw new NotSupportedException();
        }
    }
}
