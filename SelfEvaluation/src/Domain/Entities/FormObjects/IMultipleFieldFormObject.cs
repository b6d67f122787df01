/*
 * Form objects with a field list; the non-generic form lets code test for them without type
 * arguments.
 */
using System.Collections.Generic;

namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public interface IMultipleFieldFormObject : IFormObject
    {
    }

    public interface IMultipleFieldFormObject<TField, TProperties> : IMultipleFieldFormObject, IFormObject<TProperties>
    {
        IList<TField> Fields { get; set; }
    }
}
