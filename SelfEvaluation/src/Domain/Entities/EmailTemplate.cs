/*
 * An NHibernate entity that pairs a lookup key with template text. It is stored in the
 * EmailTemplates table and fetched by key through EmailTemplateRespository.
 */
using System;
using System.Data.SqlClient;

namespace SelfEvaluation.Domain.Entities
{
    public class EmailTemplate: IEntity
    {
        private int id;
        private string key;
        private string text;

        public virtual int Id
        {
            get { return id; }
            set { id = value; }
        }

        public virtual string Key
        {
            get { return key; }
            set { key = value; }
        }
        
        public virtual string Text
        {
            get { return text; }
            set { text = value; }
        }

        #region NIMPLENTED METHODS
        /// <summary>
        /// Calling either method throws NotImplementedException, so saves and deletes must go
        /// through the repository.
        /// </summary>
        public virtual void Save(SqlCommand command)
        {
            throw new NotImplementedException();
        }

        public virtual void Delete(SqlCommand command)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
