namespace SelfEvaluation.Forms.Partials
{
    public partial class TableView
    {
        protected global::System.Web.UI.WebControls.Literal ltrTableHead;
        protected global::System.Web.UI.WebControls.PlaceHolder phFields;
    }
}
