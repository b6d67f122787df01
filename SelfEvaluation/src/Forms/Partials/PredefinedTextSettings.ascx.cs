/*
 * Code-behind that exposes the PredefinedTextObject rendered by the settings partial and holds no
 * other logic.
 */
using SelfEvaluation.Domain.Entities.FormObjects;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SelfEvaluation.Forms.Partials
{
    public partial class PredefinedTextSettings : System.Web.UI.UserControl
    {
        public PredefinedTextObject ViewModel { get; set; }
    }
}
