namespace SelfEvaluation.Domain.Entities.FormObjects
{
    /// <summary>
    /// Implementation of IFormFieldProperties, holds data for DropDowns
    /// </summary>
    public class DropDownFieldProperties : IFormFieldProperties
    {
        /// <summary>
        /// The width of the DropDown
        /// </summary>
        public int Width { get; set; }
    }
}
