/*
 * Abstract base for a form object placed on an evaluation, holding its id, type name, key,
 * position and owning Evaluation. Save and Delete throw NotImplementedException unless a derived
 * type overrides them.
 */
using System.Xml.Serialization;
using AutoMapper;
using Newtonsoft.Json;
using System.Data.SqlClient;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public abstract class FormObjectBase : IEntity
    {
        #region Properties

        public virtual int Id { get; set; }

        public virtual string ObjectType { get; set; }

        public virtual string ObjectKey { get; set; }

        public virtual int Position { get; set; }

        /// <summary>
        /// Left out of JSON, so serializing a form object does not pull in the whole evaluation it
        /// belongs to.
        /// </summary>
        [JsonIgnore]
        public virtual Evaluation Evaluation { get; set; }

        #endregion Properties

        public virtual void Save(SqlCommand command)
        {
            throw new System.NotImplementedException();
        }

        public virtual void Delete(SqlCommand command)
        {
            throw new System.NotImplementedException();
        }
    }
}
