/*
 * Abstract base for a form field entity. It holds the field's id, field type, key, name and
 * position, a reference to the form object that owns it, and an attached response value. Save and
 * Delete throw NotImplementedException at this level, so a derived type that is saved or deleted
 * through them must override them.
 */
using System.Xml.Serialization;
using AutoMapper;
using Newtonsoft.Json;
using System.Data.SqlClient;

namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public abstract class FormFieldBase : IEntity
    {
        #region Properties

        public virtual int Id { get; set; }

        /// <summary>
        /// Left out of JSON, so serializing a field does not go back up into its owning form
        /// object. That form object can list this field among its own fields.
        /// </summary>
        [JsonIgnore]
        public virtual FormObjectBase FormObject { get; set; }

        public virtual string FieldType { get; set; }

        public virtual string Key { get; set; }

        public virtual string Name { get; set; }

        public virtual int Position { get; set; }

        /// <summary>
        /// Also left out of JSON, so a serialized field carries its definition but no response
        /// value.
        /// </summary>
        [JsonIgnore]
        public virtual ResponseValue Value { get; set; }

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
