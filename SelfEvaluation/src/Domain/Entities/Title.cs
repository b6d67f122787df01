/*
 * A read-only lookup of title text and its type. Save and Delete throw NotSupportedException, so
 * it can be loaded but not written through EntityRepository.
 */
using System;
using System.Data.SqlClient;

namespace SelfEvaluation.Domain.Entities
{
    public class Title : IEntity
    {
        #region Parameters

        private int _id;
        private string _text;
        /// <summary>
        /// Exposed as TitleType.
        /// </summary>
        private string _title_type;
        
        #endregion

        #region Properties
        public virtual int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public virtual string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public virtual string TitleType
        {
            get { return _title_type; }
            set { _title_type = value; }
        }
        #endregion

        #region Procedures
        public virtual void Save(SqlCommand command)
        {
            throw new NotSupportedException();
        }

        public virtual void Delete(SqlCommand command)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
