/*
 * Flat carrier for a form field's JSON settings; width and height default to zero, placeholder and
 * label text to null.
 */
using System.Web;
using System.Web.Script.Serialization;
using SelfEvaluation.Configuration;

namespace SelfEvaluation.Helpers
{
    public class JsonFormFieldProperties
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public string PlaceHolder { get; set; }
        public string LabelText { get; set; }
    }
}
