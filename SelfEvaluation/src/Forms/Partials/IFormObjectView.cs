/*
 * A control that shows the form object handed to SetFormObject, in the chosen FormObjectMode.
 */
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Forms.Partials
{
    public interface IFormObjectView
    {
        FormObjectMode Mode { get; set; }
        void SetFormObject(IFormObject formObject);
    }
}
