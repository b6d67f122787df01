/*
 * Runs an admin page that creates or edits one reminder template and saves it. OnInit checks for a
 * login, reads the optional "id" query value and loads that template. On a first visit OnLoad
 * copies the loaded template into the form. The save button checks the form, copies the fields
 * onto a new or reloaded template, marks other templates of the same type inactive when this one
 * is active, and commits everything in one unit of work. It then returns to the list page with the
 * list's sort and paging values still attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;

using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Mappings;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Admin.ReminderTemplates
{
    public class AddOrEdit : System.Web.UI.Page
    {
        protected Literal ltrPageTitle;
        protected Panel pnlErrors;
        protected Panel pnlInputForm;
        protected DropDownList ddlType;
        protected DropDownList ddlActive;
        protected TextBox tbSubject;
        protected TextBox tbBody;
        protected Button btnSaveTemplate;

        /// <summary>
        /// Set in OnInit on every request; a null here means the redirect below has already been
        /// issued.
        /// </summary>
        private User _currentUser = null;
        private ReminderTemplate _template = null;
        /// <summary>
        /// Null means insert mode. When it has a value, the page is editing the template with that
        /// id.
        /// </summary>
        private int? _templateId = null;
        private string _templateType = null;

        protected override void OnInit(EventArgs e)
        {
            _currentUser = UserSession.Current.LoginUser;
            // Redirect if user isn't logged in
            if (_currentUser == null)
            {
                // The current path and query are passed as "redirect" so the login page can send
                // the user back here afterwards.
                this.Response.Redirect(string.Format("~/Login.aspx?redirect={0}", HttpUtility.UrlEncode(Request.Url.PathAndQuery)));
            }

            // Errors stay hidden unless btnSaveTemplate_Click fails validation and shows them.
            pnlErrors.Visible = false;

            // Get the whether this is an update or an insert
            _templateId = Request.QueryString["id"].ToNullableInt();

            if (_templateId.HasValue)
            {
                ReminderTemplateRepository rtRepo = new ReminderTemplateRepository();
                // Loaded before OnLoad so a first visit can fill the form from it.
                _template = rtRepo.GetById(_templateId.Value);
            }

            // get posted back values (those that won't be persisted through AJAX)
            if (this.Page.IsPostBack)
            {
                _templateType = Request.Form[ddlType.UniqueID];
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // Page load logic
            if (!this.Page.IsPostBack)
            {
                // Without an id the title and fields keep their markup defaults, which is the
                // blank insert form.
                if (_templateId.HasValue)
                {
                    this.ltrPageTitle.Text = "Edit Reminder Template";
                    this.MapTemplateObjectToFields(_template);
                }
            }
        }

        /// <summary>
        /// Either shows the validation messages in pnlErrors and stays on the page, or saves and
        /// redirects; nothing is saved while any message exists.
        /// </summary>
        protected void btnSaveTemplate_Click(object sender, EventArgs e)
        {
            List<string> messages = this.ValidateForm();
            if (messages.Count == 0)
            {
                using (var unit = UnitOfWork.Start())
                {
                    ReminderTemplateRepository ReminderTemplateRepo = new ReminderTemplateRepository();
                    ReminderTemplate template = null;

                    // Try to retrieve template instance from the provided id if it's an update
                    if (_templateId.HasValue)
                    {
                        // The template is fetched again inside the unit of work instead of reusing
                        // _template from OnInit, so the entity being saved belongs to this unit.
                        template = ReminderTemplateRepo.GetById(_templateId.Value);
                        if (template != null)
                            template.UpdatedAt = DateTime.Now;
                    }

                    // Create instance of template if it's an insert
                    if (template == null || template.Id == 0)
                        template = new ReminderTemplate
                        {
                            CreatedAt = DateTime.Now,
                            UpdatedAt = DateTime.Now
                        };

                    // Map fields to template instance
                    this.MapFieldsToTemplateObject(template);

                    // Make other templates of same type inactive
                    if (template.Active)
                    {
                        List<ReminderTemplate> otherTemplates = ReminderTemplateRepo.GetAll();
                        // This keeps at most one active template per type among saved templates.
                        // For example, saving template 5 as active with type X sets any other
                        // active type X template, such as template 3, to inactive. A new template
                        // still has Id 0 here, so every other template of its type is switched
                        // off.
                        foreach (ReminderTemplate t in otherTemplates.Where(t => t.Type == template.Type && t.Id != template.Id))
                        {
                            t.Active = false;
                            ReminderTemplateRepo.Save(t);
                        }
                    }

                    // The deactivations and this save happen in the same unit, so Commit persists
                    // them together.
                    ReminderTemplateRepo.Save(template);
                    unit.Commit();
                }

                string url = "~/Admin/ReminderTemplates/List.aspx";
                string listStateQs = this.GetListStateQueryString();
                // "?" is only added when at least one list value came through, so the plain list
                // URL stays unchanged.
                if (!string.IsNullOrEmpty(listStateQs))
                    url += "?" + listStateQs;

                Response.Redirect(url);
            }
            else
            {
                this.FlashErrors(pnlErrors, messages);
            }
        }

        /// <summary>
        /// Copies form values onto the entity; the caller decides whether that entity is new or
        /// loaded.
        /// </summary>
        private void MapFieldsToTemplateObject(ReminderTemplate template)
        {
            ReminderTemplateRepository ReminderTemplateRepo = new ReminderTemplateRepository();

            // Map values to template object
            template.Type = ddlType.SelectedValue;
            // Any value other than "Yes" makes the template inactive.
            template.Active = ddlActive.SelectedValue == "Yes" ? true : false;
            template.Subject = tbSubject.Text;
            // The body is HTML-decoded before storage, so entity markup posted by the editor is
            // stored as plain characters.
            template.Body = HttpUtility.HtmlDecode(tbBody.Text);
        }

        /// <summary>
        /// This is the reverse of MapFieldsToTemplateObject: Active becomes "Yes" or "No" and the
        /// body is shown as stored.
        /// </summary>
        private void MapTemplateObjectToFields(ReminderTemplate template)
        {
            ddlType.SelectedValue = template.Type;
            ddlActive.SelectedValue = template.Active ? "Yes" : "No";
            tbSubject.Text = template.Subject;
            tbBody.Text = template.Body;
        }

        /// <summary>
        /// Passes through only the sort and paging values that are present. For example,
        /// sortExpression=Type and pageIndex=2 give "sortExpression=Type&amp;pageIndex=2". If none
        /// are present the result is an empty string.
        /// </summary>
        private string GetListStateQueryString()
        {
            List<string> qsParts = new List<string>();

            if (!string.IsNullOrEmpty(Request.QueryString["sortExpression"]))
            {
                qsParts.Add("sortExpression=" + Request.QueryString["sortExpression"]);
            }
            if (!string.IsNullOrEmpty(Request.QueryString["sortDirection"]))
            {
                qsParts.Add("sortDirection=" + Request.QueryString["sortDirection"]);
            }
            if (!string.IsNullOrEmpty(Request.QueryString["pageIndex"]))
            {
                qsParts.Add("pageIndex=" + Request.QueryString["pageIndex"]);
            }

            return string.Join("&", qsParts.ToArray());

        }

        /// <summary>
        /// Returns one message per missing required field, in form order; an empty list means the
        /// form is valid. Whitespace-only text passes, because only null or empty is checked.
        /// </summary>
        private List<string> ValidateForm()
        {
            List<string> messages = new List<string>();
            UserRepository userRepo = new UserRepository();

            if (string.IsNullOrEmpty(ddlType.SelectedValue))
            {
                messages.Add("You must select a template type.");
            }

            if (string.IsNullOrEmpty(tbSubject.Text))
            {
                messages.Add("You must specify a subject.");
            }

            if (string.IsNullOrEmpty(tbBody.Text))
            {
                messages.Add("You must specify a message body.");
            }

            return messages;
        }
    }
}
