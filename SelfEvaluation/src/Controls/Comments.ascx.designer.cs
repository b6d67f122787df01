namespace SelfEvaluation.Controls
{
    public partial class Comments
    {
        protected global::System.Web.UI.WebControls.Panel pnlComments;

        protected global::System.Web.UI.WebControls.HiddenField hfResponseId;

        protected global::Telerik.Web.UI.RadGrid rgComments;

        protected global::System.Web.UI.WebControls.Repeater rptComments;

        protected global::System.Web.UI.WebControls.PlaceHolder phCommentInput;

        protected global::System.Web.UI.WebControls.TextBox tbCommentText;

        protected global::System.Web.UI.WebControls.Button btnSaveComment;
    }
}
