/*
 * Code-behind for a page that shows one evaluation response and, depending on the viewer's
 * privileges, lets them edit, save and move it through a workflow. OnPreInit requires a logged-in
 * user, and OnInit loads the response, checks the View privilege, and builds the form-object views
 * and the assessments panel. OnInit also sets which controls are visible or editable from the
 * privilege set. OnLoad fills labels, the return link and hidden JSON fields, and hides navigation
 * when a "mode" query value is present. The button handlers all call SaveResponse first, then hand
 * the response to the workflow plugin and redirect.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using AutoMapper;
using Newtonsoft.Json;
using SelfEvaluation.Controls;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Dto;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Entities.FormObjects;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Forms.Partials;
using SelfEvaluation.Helpers;
using SelfEvaluation.Plugins;
using Telerik.Web.UI;

namespace SelfEvaluation
{
	public partial class ViewResponse : Page
	{
		/// <summary>
		/// Set in OnPreInit and then used by every later stage and handler of the same request.
		/// </summary>
		private User currentUser = null;
		/// <summary>
		/// Loaded in OnInit from the responseId query value; every later step reads or saves this
		/// instance.
		/// </summary>
		private Response response = null;
		/// <summary>
		/// Computed once in OnInit; ValidateMeetingDate and SaveResponse rely on it being set
		/// before postback events run.
		/// </summary>
		private ResponsePrivileges privileges = null;

		protected override void OnPreInit(EventArgs e)
		{
			// Without a login user the page sends the visitor to Login.aspx with the current path
			// and query as the redirect target.
			this.currentUser = UserSession.Current.LoginUser;

			if (this.currentUser == null)
			{
				Response.Redirect(string.Format("~/Login.aspx?redirect={0}", Request.Url.PathAndQuery));
				return;
			}
		}

		protected override void OnInit(EventArgs e)
		{
			// If the query value yields null, .Value throws, so the page requires a responseId on
			// every request.
			int responseId = FormValue.ToNullableInt(Request.QueryString, "responseId").Value;
			ResponseRepository responseRepository = new ResponseRepository();
			this.response = responseRepository.GetById(responseId);

			// Privileges come from the plugin for the user returned by AliasOrSelf, not
			// necessarily the login user, so all later checks use that identity.
			IPrivilegeManager privilegeManager = PluginLoader.GetPrivilegeManagerPlugin();
			this.privileges = privilegeManager.GetUserPrivilegesForResponse(currentUser.AliasOrSelf, this.response);

			// Response.Redirect(string) ends the request, so nothing below runs for a user without
			// View.
			if (!privileges.Has(ResponsePrivilege.View))
			{
				Response.Redirect("~/Error.aspx?errorKey=permissionError");
			}

			EvaluationRepository evalRepository = new EvaluationRepository();
			Evaluation evaluation = evalRepository.GetById(this.response.Evaluation.Id);

			// The title is derived from the evaluation's year, which is why the evaluation is
			// reloaded by id.
			this.ltrPageTitle.Text = this.EvaluationTitle(evaluation.Year);

			// The placeholder is rebuilt on every request, including postbacks, so the dynamic
			// views exist before view state and posted values are applied.
			this.phFormObjects.Controls.Clear();

			// Views are added in Position order, which sets their order on the page.
			foreach (IFormObject formObject in evaluation.FormObjects.OrderBy(x => x.Position))
			{
				Type formObjectType = FormObjectHelper.GetFormObjectTypeFromString(formObject.ObjectType);
				// The user control path comes from the object type with every "Object" removed,
				// e.g. "TextObject" loads "~/Admin/Evaluations/Partials/TextView.ascx".
				Control tmp = this.LoadControl(string.Format("~/Admin/Evaluations/Partials/{0}View.ascx", formObject.ObjectType.Replace("Object", "")));
				((IFormObjectView) tmp).Mode = FormObjectMode.View;
				((IFormObjectView)tmp).SetFormObject(formObject);

				// Single-field objects get the first matching value (null if none); multiple-field
				// objects get every value whose Object.Id matches.
				if (formObject is ISingleFieldFormObject)
				{
					((SingleFieldFormObjectViewBase) tmp).SubmittedValue = this.response.ResponseValues.FirstOrDefault(x => x.Object.Id == formObject.Id);
				}
				else if (formObject is IMultipleFieldFormObject)
				{
					((MultipleFieldFormObjectViewBase) tmp).SubmittedValues = this.response.ResponseValues.Where(x => x.Object.Id == formObject.Id).ToList();
				}

				this.phFormObjects.Controls.Add(tmp);
			}

			this.pastEvaluations.Response = this.response;
			this.pastEvaluations.User = this.response.User;

			this.responseAddenda.Response = this.response;
			this.responseAddenda.CurrentUser = currentUser;

			// With no CV on file, a user with ManageCurriculumVitae sees the top placeholder, and
			// the uploader keeps its markup visibility. Others see the no-manage placeholder and
			// no uploader. The link is hidden in both cases.
			if (string.IsNullOrEmpty(this.response.CvFileName))
			{
				if (privileges.Has(ResponsePrivilege.ManageCurriculumVitae))
				{
					this.phNoCurriculumVitaeTop.Visible = true;
				}
				else
				{
					this.phNoCurriculumVitaeNoManage.Visible = true;
					this.phNoCurriculumVitaeTop.Visible = false;
					this.fuCurriculumVitae.Visible = false;
				}

				this.hlCurriculumVitae.Visible = false;
			}
			else
			{
				this.phNoCurriculumVitaeNoManage.Visible = false;
				this.phNoCurriculumVitaeTop.Visible = false;

				if (privileges.Has(ResponsePrivilege.ManageCurriculumVitae))
				{
					this.fuCurriculumVitae.Visible = true;
				}
				else
				{
					this.fuCurriculumVitae.Visible = false;
				}

				// A CV exists here, so the file-store plugin supplies the URL for the download
				// link.
				var fileStore = PluginLoader.GetFileStorePlugin();
				var fileInfo = fileStore.GetCurriculumVitaeFileInfo(this.response);

				this.hlCurriculumVitae.NavigateUrl = fileInfo.Url;
				this.hlCurriculumVitae.Visible = true;
			}

			this.tbMeetingDate.Text = this.response.MeetingDate.HasValue ? this.response.MeetingDate.Value.ToString("MM/dd/yyyy") : string.Empty;
			// The literal repeats the text box's formatted date so read-only viewers see the same
			// string.
			this.ltrMeetingDate.Text = this.tbMeetingDate.Text;

			// Users with DocumentMeetingDate get the editable text box; those with only
			// ViewMeetingDate get the literal; without ViewMeetingDate the whole section is
			// hidden.
			if (privileges.Has(ResponsePrivilege.ViewMeetingDate))
			{
				if (privileges.Has(ResponsePrivilege.DocumentMeetingDate))
				{
					this.tbMeetingDate.Visible = true;
					this.ltrMeetingDate.Visible = false;
				}
				else
				{
					this.tbMeetingDate.Visible = false;
					this.ltrMeetingDate.Visible = true;
				}
			}
			else
			{
				this.phMeetingDate.Visible = false;
			}

			// The two comment controls share one setup and differ only in direction and in the
			// privileges that gate commenting and viewing.
			this.downwardComments.CanComment = privileges.Has(ResponsePrivilege.CommentDownward);
			this.downwardComments.CanViewComments = privileges.Has(ResponsePrivilege.ViewDownwardComments);
			this.downwardComments.Response = this.response;
			this.downwardComments.CurrentUser = currentUser;
			this.downwardComments.Direction = CommentDirection.Down;

			this.upwardComments.CanComment = privileges.Has(ResponsePrivilege.CommentUpward);
			this.upwardComments.CanViewComments = privileges.Has(ResponsePrivilege.ViewUpwardComments);
			this.upwardComments.Response = this.response;
			this.upwardComments.CurrentUser = currentUser;
			this.upwardComments.Direction = CommentDirection.Up;

			this.oppeCompliance.CanDocumentCompliance = privileges.Has(ResponsePrivilege.DocumentCompliance);
			this.oppeCompliance.CanViewCompliance = privileges.Has(ResponsePrivilege.ViewCompliance);
			this.oppeCompliance.Response = this.response;
			this.oppeCompliance.CurrentUser = currentUser;

			// The panel is created in code with the fixed ID "assessmentsPanel"; SaveResponse
			// finds it by that ID, so the ID and the OnInit timing must stay as they are.
			var assessmentsPanel = (AssessmentsPanel)this.Page.LoadControl("~/Controls/AssessmentsPanel.ascx");
			assessmentsPanel.ID = "assessmentsPanel";
			assessmentsPanel.Response = this.response;
			assessmentsPanel.User = currentUser;
			assessmentsPanel.CanAssess = privileges.Has(ResponsePrivilege.Assess);
			assessmentsPanel.CanViewAssessments = privileges.Has(ResponsePrivilege.ViewAssessments);

			// Visibility is set here in OnInit, and OnLoad may then hide more controls when a
			// "mode" query value is present.
			this.ApplyPriviligesToView(privileges, assessmentsPanel);

			this.phAssessments.Controls.Add(assessmentsPanel);

			// Button text and user lists come from the workflow plugin and are loaded only when
			// the matching move privilege exists.
			if (privileges.Has(ResponsePrivilege.MoveNext))
			{
				this.LoadMoveNextButtonText();
				this.LoadMoveNextDropDown();
			}
			if (privileges.Has(ResponsePrivilege.MovePrevious))
			{
				this.LoadMovePreviousButtonText();
				this.LoadMovePreviousDropDown();
			}
						
		}

		protected override void OnLoad(EventArgs e)
		{
			// The PDF link opens PrintResponse.aspx for the same response in a new window.
			this.hlCreatePdf.NavigateUrl = string.Format("~/PrintResponse.aspx?responseId={0}&mode=pdf", this.response.Id);
			this.hlCreatePdf.Target = "_blank";

			// System administrators return to the system queue, the response owner (compared with
			// AliasOrSelf) to the faculty profile, and everyone else to the delegate queue.
			if (this.currentUser.UserType == "System Administrator")
			{
				this.hlReturnLink.NavigateUrl = "~/SystemQueue.aspx";
			}
			else if (this.response.User.Id == currentUser.AliasOrSelf.Id)
			{
				this.hlReturnLink.NavigateUrl = "~/FacultyProfile.aspx";
			}
			else
			{
				this.hlReturnLink.NavigateUrl = "~/DelegateQueue.aspx";
			}

			// Any non-null "mode" value turns the page read-only for navigation. It hides the
			// return link, past evaluations, save and move controls, and turns off downward
			// commenting.
			if (Request.QueryString["mode"] != null)
			{
				this.hlReturnLink.Visible = false;
				this.pastEvaluations.Visible = false;
				this.btnSaveTop.Visible = false;
				this.btnSaveBottom.Visible = false;
				this.btnMoveNextTop.Visible = false;
				this.ddlMoveNextTop.Visible = false;
				this.btnMoveNextBottom.Visible = false;
				this.ddlMoveNextBottom.Visible = false;
				this.btnMovePreviousTop.Visible = false;
				this.ddlMovePreviousTop.Visible = false;
				this.btnMovePreviousBottom.Visible = false;
				this.ddlMovePreviousBottom.Visible = false;
				this.downwardComments.CanComment = false;
			}

			this.lblUsername.Text = this.response.User.Login;
			this.lblDisplayName.Text = this.response.User.DisplayName;
			this.lblHospitalTitle.Text = this.response.HospitalTitle;
			this.lblHospitalEffectiveDate.Text = this.response.HospitalEffectiveDate.HasValue ? this.response.HospitalEffectiveDate.Value.ToString("MM/dd/yyyy") : string.Empty;
			this.lblMedicalSchoolTitle.Text = this.response.MedicalSchoolTitle;
			this.lblMedicalSchoolEffectiveDate.Text = this.response.MedicalSchoolEffectiveDate.HasValue ? this.response.MedicalSchoolEffectiveDate.Value.ToString("MM/dd/yyyy") : string.Empty;
			this.lblDivision.Text = this.response.Division;
			this.lblSubdivision.Text = this.response.Subdivision;
			this.lblClinicalDivision.Text = this.response.ClinicalDivision;

			// The response and current user are written as JSON strings into hidden fields on the
			// rendered page.
			this.hfResponse.Value = JsonHelper.Serialize(new ResponseDto(this.response));
			this.hfUser.Value = JsonHelper.Serialize(new UserDto(this.currentUser));
		}

		protected void btnSave_Click(object sender, EventArgs e)
		{
			// After saving, the user is redirected by the same owner test used for the return
			// link.
			this.SaveResponse();

			if (this.response.User.Id == currentUser.AliasOrSelf.Id)
			{
				Response.Redirect("~/FacultyProfile.aspx");
			}
			else
			{
				Response.Redirect("~/DelegateQueue.aspx");
			}
		}

		protected void btnMoveNext_Click(object sender, CommandEventArgs e)
		{
			// Only this handler checks Page.IsValid, so the meeting-date validator blocks moving
			// forward but not saving or moving back.
			if (this.Page.IsValid)
			{
				this.SaveResponse();
				var userRepository = new UserRepository();
				var workflowPlugin = PluginLoader.GetWorkflowPlugin();

				// An administrator moves the response to the user picked in the top or bottom
				// drop-down, chosen by CommandArgument "Top". Other users let the plugin pick the
				// next step.
				if (this.currentUser.UserType == "System Administrator")
				{
					User user = null;
					if (e.CommandArgument.ToString() == "Top")
					{
						user = userRepository.GetById(Convert.ToInt32(this.ddlMoveNextTop.SelectedValue));
					}
					else
					{					
						user = userRepository.GetById(Convert.ToInt32(this.ddlMoveNextBottom.SelectedValue));
					}	

					workflowPlugin.MoveToStep(this.response, this.currentUser.AliasOrSelf, user);
					Response.Redirect("~/SystemQueue.aspx");
				}
				else
				{
					workflowPlugin.MoveToNextStep(this.response, this.currentUser.AliasOrSelf);

					if (this.response.User.Id == currentUser.AliasOrSelf.Id)
					{
						Response.Redirect("~/FacultyProfile.aspx");
					}
					else
					{
						Response.Redirect("~/DelegateQueue.aspx");
					}
				}
			}
		}

		protected void btnMovePrevious_Click(object sender, CommandEventArgs e)
		{
			// The target user is read from whichever drop-down matches the clicked button;
			// afterwards the user always goes to the delegate queue.
			this.SaveResponse();
			var userRepository = new UserRepository();
			var workflowPlugin = PluginLoader.GetWorkflowPlugin();
			User user = null;

			if (e.CommandArgument.ToString() == "Top")
			{
				user = userRepository.GetById(Convert.ToInt32(this.ddlMovePreviousTop.SelectedValue));
			}
			else
			{
				user = userRepository.GetById(Convert.ToInt32(this.ddlMovePreviousBottom.SelectedValue));
			}

			workflowPlugin.MoveToPreviousStep(this.response, this.currentUser.AliasOrSelf, user);
			Response.Redirect("~/DelegateQueue.aspx");
		}

		protected void ValidateMeetingDate(object source, ServerValidateEventArgs args)
		{
			// The date is required only for users who can document it; every other user passes.
			if (this.privileges.Has(ResponsePrivilege.DocumentMeetingDate) && this.tbMeetingDate.Text.IsNullOrEmpty())
			{
				args.IsValid = false;
			}
			else
			{
				args.IsValid = true;
			}
		}

		private void SaveResponse()
		{
			// The meeting date is overwritten only with DocumentMeetingDate; the parsed text may
			// be null when the box is empty.
			if (this.privileges.Has(ResponsePrivilege.DocumentMeetingDate))
			{
				this.response.MeetingDate = this.tbMeetingDate.Text.ToNullableDateTime();
			}

			if (this.downwardComments.HasUnsavedComment)
			{
				this.downwardComments.Save();
			}

			if (this.upwardComments.HasUnsavedComment)
			{
				this.upwardComments.Save();
			}

			// This lookup relies on OnInit having added the panel under this ID on the same
			// request.
			var assessmentsPanel = (AssessmentsPanel)this.phAssessments.FindControl("assessmentsPanel");
			if (assessmentsPanel.CanAssess)
			{
				assessmentsPanel.Save();
			}

			// OPPE fields are copied from the compliance control only with DocumentCompliance;
			// otherwise the stored values stay as they were.
			if (this.privileges.Has(ResponsePrivilege.DocumentCompliance))
			{
				this.response.OppeClinicalCredentials = this.oppeCompliance.ClinicalCredentials;
				this.response.OppeQualityAssessed = this.oppeCompliance.QualityAssessed;
				this.response.OppeIssuesDiscussed = this.oppeCompliance.IssuesDiscussed;
				this.response.OppeComments = this.oppeCompliance.Comments;
				this.response.OppeReviewer = this.oppeCompliance.Reviewer;
				this.response.OppeReviewDate = this.oppeCompliance.ReviewDate;
			}

			var cvUploadFailed = false;
			Exception cvUploadException = null;

			// A CV upload failure is caught and held back so the response changes below are still
			// committed.
			if (this.fuCurriculumVitae.HasFile)
			{
				try
				{
					var fileStore = PluginLoader.GetFileStorePlugin();
					var info = fileStore.SaveCurriculumVitae(
						this.response,
						this.fuCurriculumVitae.FileName,
						this.fuCurriculumVitae.FileContent
					);
				}
				catch (Exception ex)
				{
					cvUploadFailed = true;
					cvUploadException = new Exception("Error while saving Curriculum Vitae. Please contact the system administrator.", ex);
				}
			}


			// The response is saved and committed inside its own unit of work before any CV error
			// is raised.
			using (var unitOfWork = UnitOfWork.Start())
			{
				var repo = new ResponseRepository();
				repo.Save(this.response);
				unitOfWork.Commit();
			}

			// The held exception wraps the file-store error and is thrown only after the commit,
			// so the caller sees the failure but the other edits remain saved.
			if (cvUploadFailed)
			{
				throw cvUploadException;
			}
		}

		private void LoadMoveNextButtonText()
		{
			// Top and bottom buttons show the same text, taken once from the workflow plugin.
			var workflowPlugin = PluginLoader.GetWorkflowPlugin();
			this.btnMoveNextTop.Text = workflowPlugin.GetNextStepButtonText(this.response, this.currentUser.AliasOrSelf);
			this.btnMoveNextBottom.Text = this.btnMoveNextTop.Text;
		}

		private void LoadMovePreviousButtonText()
		{
			var workflowPlugin = PluginLoader.GetWorkflowPlugin();
			this.btnMovePreviousTop.Text = workflowPlugin.GetPreviousStepButtonText(this.response, this.currentUser.AliasOrSelf);
			this.btnMovePreviousBottom.Text = this.btnMovePreviousTop.Text;
		}

		private void LoadMoveNextDropDown()
		{
			var workflowPlugin = PluginLoader.GetWorkflowPlugin();
			var items = workflowPlugin.GetNextStepUsers(this.response, this.currentUser.AliasOrSelf);

			// Both lists are cleared first, so reloading them does not append duplicates.
			this.ddlMoveNextTop.Items.Clear();
			this.ddlMoveNextBottom.Items.Clear();
			ListItem tmp;

			foreach (var item in items)
			{
				tmp = new ListItem();
				tmp.Text = item.Value.DisplayName;
				tmp.Value = item.Value.Id.ToString();
				if (item.IsDefault) { tmp.Selected = true; }
				this.ddlMoveNextTop.Items.Add(tmp);
				// The bottom list gets its own ListItem with the same text, value and selection,
				// rather than sharing the instance added to the top list.
				this.ddlMoveNextBottom.Items.Add(new ListItem(tmp.Text, tmp.Value) { Selected = tmp.Selected });
			}
		}

		private void LoadMovePreviousDropDown()
		{
			var workflowPlugin = PluginLoader.GetWorkflowPlugin();
			var items = workflowPlugin.GetPreviousStepUsers(this.response, this.currentUser.AliasOrSelf);

			this.ddlMovePreviousTop.Items.Clear();
			this.ddlMovePreviousBottom.Items.Clear();
			ListItem tmp;

			foreach (var item in items)
			{
				tmp = new ListItem();
				tmp.Text = item.Value.DisplayName;
				tmp.Value = item.Value.Id.ToString();
				// Items the plugin marks IsDefault start selected in both previous-step lists.
				if (item.IsDefault) { tmp.Selected = true; }
				this.ddlMovePreviousTop.Items.Add(tmp);
				this.ddlMovePreviousBottom.Items.Add(new ListItem(tmp.Text, tmp.Value) { Selected = tmp.Selected });
			}
		}

		private void ApplyPriviligesToView(ResponsePrivileges privileges, AssessmentsPanel assessmentsPanel)
		{
			// Save buttons appear when the user can assess or can manage the CV, the two kinds of
			// input that SaveResponse can persist.
			if (privileges.Has(ResponsePrivilege.Assess) || privileges.Has(ResponsePrivilege.ManageCurriculumVitae))
			{
				this.btnSaveTop.Visible = true;
				this.btnSaveBottom.Visible = true;
			}
			else
			{
				this.btnSaveTop.Visible = false;
				this.btnSaveBottom.Visible = false;
			}

			if (privileges.Has(ResponsePrivilege.MoveNext))
			{
				this.btnMoveNextTop.Visible = true;
				// The move-next drop-downs show only to system administrators, matching
				// btnMoveNext_Click, which reads them only for that user type.
				this.ddlMoveNextTop.Visible = (this.currentUser.UserType == "System Administrator");
				this.btnMoveNextBottom.Visible = true;
				this.ddlMoveNextBottom.Visible = (this.currentUser.UserType == "System Administrator");
			}
			else
			{
				this.btnMoveNextTop.Visible = false;
				this.ddlMoveNextTop.Visible = false;
				this.btnMoveNextBottom.Visible = false;
				this.ddlMoveNextBottom.Visible = false;
			}

			// Unlike move-next, the move-previous drop-downs show to every user with MovePrevious,
			// since btnMovePrevious_Click always reads a target user from them.
			if (privileges.Has(ResponsePrivilege.MovePrevious))
			{
				this.btnMovePreviousTop.Visible = true;
				this.ddlMovePreviousTop.Visible = true;
				this.btnMovePreviousBottom.Visible = true;
				this.ddlMovePreviousBottom.Visible = true;
			}
			else
			{
				this.btnMovePreviousTop.Visible = false;
				this.ddlMovePreviousTop.Visible = false;
				this.btnMovePreviousBottom.Visible = false;
				this.ddlMovePreviousBottom.Visible = false;
			}
		}
	}
}
