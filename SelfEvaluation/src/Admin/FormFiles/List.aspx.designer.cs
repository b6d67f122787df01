namespace SelfEvaluation.Admin.FormFiles
{
    public partial class List
    {
        protected global::System.Web.UI.WebControls.HyperLink hlReturnLink;

        protected global::System.Web.UI.WebControls.Panel pnlFlash;

        protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;

        protected global::Telerik.Web.UI.RadGrid rgFormFiles;
    }
}
