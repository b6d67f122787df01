// STAND-IN for Telerik's RadWindow (Telerik.Web.UI, a paid control suite that is not served here). Own code; only what
// this project needs: the windows declared in the designer files of EditResponse (rwAutoPopulate, rwMoveNext, rwError,
// rwAutoSave), ViewResponse and DelegateQueue (rwMoveNext), and Visible (EditResponse.aspx.cs hides rwAutoPopulate).
// The controls inside a window (e.g. EditResponse's btnUseLastYear) are the page's own fields, so the window's
// <ContentTemplate> is a single-instance template, instantiated into the window when it initializes.
// It renders <div id="{ID}" class="RadWindow" [style="display:none;"]> with <div class="rwTitle">{Title}</div> when a
// Title is set and <div class="rwContent">{content}</div>. Telerik's window is a client-side popup; here there is no
// script: the window is hidden (display:none) unless VisibleOnPageLoad="true", and its controls post back as usual.
// See MarkupGuide.cs for markup.
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    /// <summary>Stand-in for Telerik's RadWindow: a panel holding its ContentTemplate (see the top of this file).</summary>
    [ParseChildren(true)]
    [PersistChildren(false)]
    public class RadWindow : WebControl
    {
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [TemplateInstance(TemplateInstance.Single)]
        [Browsable(false)]
        public ITemplate ContentTemplate { get; set; }

        public string Title
        {
            get { return (string)ViewState["Title"] ?? string.Empty; }
            set { ViewState["Title"] = value; }
        }

        /// <summary>False unless set: the window is rendered hidden (display:none).</summary>
        public bool VisibleOnPageLoad
        {
            get { return (bool)(ViewState["VisibleOnPageLoad"] ?? false); }
            set { ViewState["VisibleOnPageLoad"] = value; }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            if (ContentTemplate != null)
            {
                ContentTemplate.InstantiateIn(this);
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            string cssClass = CssClass;
            CssClass = string.IsNullOrEmpty(cssClass) ? "RadWindow" : "RadWindow " + cssClass;
            if (!VisibleOnPageLoad)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            }
            base.AddAttributesToRender(writer);
            CssClass = cssClass;
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (Title.Length > 0)
            {
                writer.Write("<div class=\"rwTitle\">");
                writer.WriteEncodedText(Title);
                writer.Write("</div>");
            }
            writer.Write("<div class=\"rwContent\">");
            base.RenderContents(writer);
            writer.Write("</div>");
        }
    }
}
