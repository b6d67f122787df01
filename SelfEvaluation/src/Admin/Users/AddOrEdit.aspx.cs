/*
 * Adds a new user or edits the one named by the "id" query-string value. OnInit loads that user
 * and captures the department, division, subdivision, delegate and clinical-division ids into
 * private fields: from the stored user on first load, from the raw posted form on postback. OnLoad
 * and the private methods read those fields to rebuild the cascading drop-downs. Saving validates
 * the form, maps the controls onto the user, and replaces any faculty administrator assignments
 * from a JSON hidden field inside one unit of work. It then syncs the user's evaluation responses
 * in a second unit of work, may rebuild workflows through the administration plugin, and redirects
 * back to the user list with its filter state.
 */
#region Imports
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SelfEvaluation.Configuration;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Dto;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;
using SelfEvaluation.Plugins;
#endregion

namespace SelfEvaluation.Admin.Users
{
	/// <summary>
	/// The protected control fields below are wired by ASP.NET Web Forms to the markup controls
	/// with the same IDs, so renaming one requires the same change in the .aspx file.
	/// </summary>
	public class AddOrEdit : Page
	{
		#region Control Declarations
		protected Literal ltrPageTitle;
		protected Panel pnlErrors;
		protected Panel pnlInputForm;
		/// <summary>
		/// These four hidden fields carry camel-cased JSON written by PopulateLookupLists on first
		/// load. hfAssignmentLookup is also read back in btnSaveUser_Click as the faculty
		/// administrator's assignment list, so whatever the browser posts there is what gets saved.
		/// </summary>
		protected HiddenField hfDepartmentLookup;
		protected HiddenField hfDivisionLookup;
		protected HiddenField hfSubdivisionLookup;
		protected HiddenField hfAssignmentLookup;
		protected TextBox tbLogin;
		protected DropDownList ddlPartnersUser;
		protected Panel pnlPassword;
		protected TextBox tbPassword;
		protected TextBox tbFirstName;
		protected TextBox tbLastName;
		protected TextBox tbEmail;
		protected Panel pnlSearchCAPS;
		protected DropDownList ddlUserType;
		protected PlaceHolder phCanAssumeDelegateRole;
		protected CheckBox cbCanAssumeDelegateRole;
		protected CheckBox cbCanBeDelegate;
		protected CheckBox cbExcludeFromWorkflow;
		protected CheckBox cbAbbreviatedReview;
		protected CheckBox cbExcludeFromReminders;
		protected DropDownList ddlEvaluationRequired;
		protected DropDownList ddlNotRequiredReason;
		protected TextBox tbNotRequiredOther;
		protected DropDownList ddlSecondaryEvaluationRequired;
		protected DropDownList ddlSecondaryNotRequiredReason;
		protected TextBox tbSecondaryNotRequiredOther;
		protected Panel pnlFacultyOptions;
		protected DropDownList ddlDepartment;
		protected DropDownList ddlPrimaryDivision;
		protected DropDownList ddlPrimarySubdivision;
		protected Literal ltrRelatedUserFieldLabel;
		protected DropDownList ddlRelatedUser;
		protected DropDownList ddlSecondaryDivision;
		protected DropDownList ddlSecondarySubdivision;
		protected Literal ltrSecondaryRelatedUserFieldLabel;
		protected DropDownList ddlSecondaryRelatedUser;
		protected DropDownList ddlClinicalDivision;
		protected DropDownList ddlHospitalTitlePrefix;
		protected DropDownList ddlHospitalTitle;
		protected TextBox tbHospitalEffectiveDate;
		protected TextBox tbHospitalInactiveDate;
		protected DropDownList ddlMedicalSchoolTitlePrefix;
		protected DropDownList ddlMedicalSchoolTitle;
		protected TextBox tbMedicalSchoolEffectiveDate;
		protected TextBox tbMedicalSchoolInactiveDate;
		protected TextBox tbYearsInRank;
		protected Panel pnlAdministratorOptions;
		protected Button btnSaveUser;
		#endregion

		#region Protected/Private Attributes
		/// <summary>
		/// The logged-in user. Its role level limits which roles appear in ddlUserType, and it is
		/// passed to the plugin when workflows are rebuilt.
		/// </summary>
		private User _currentUser = null;
		/// <summary>
		/// The stored user being edited, loaded in OnInit outside any unit of work. It is used for
		/// display and lookups, while the save path loads its own copy.
		/// </summary>
		private User _user = null;
		/// <summary>
		/// Null selects add mode; a value selects edit mode and also exempts that user from the
		/// username and department chair uniqueness checks.
		/// </summary>
		private int? _userId = null;
		private string _userType = null;
		/// <summary>
		/// The current cascade selection shared by OnInit, PopulateFacultyOptions,
		/// MapFieldsToUserObject and the change checks. The drop-downs are refilled from these ids,
		/// so the ids, not the controls, are the source of truth during a request.
		/// </summary>
		private int? _departmentId = null;
		private int? _primaryDivisionId = null;
		private int? _primarySubdivisionId = null;
		private int? _primaryDelegateId = null;
		private int? _secondaryDivisionId = null;
		private int? _secondarySubdivisionId = null;
		private int? _secondaryDelegateId = null;
		/// <summary>
		/// A value of -1 means Research Only, matching the "-1" item that PopulateFacultyOptions
		/// adds to ddlClinicalDivision and the check in MapFieldsToUserObject.
		/// </summary>
		private int? _clinicalDivisionId = null;
		#endregion

		#region Event Handlers
		/// <summary>
		/// Runs before posted values are loaded into controls, so everything needed to rebuild the
		/// dynamic drop-downs is captured here.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			_currentUser = UserSession.Current.LoginUser;

			if (_currentUser == null)
			{
				// Response.Redirect(string) ends the response, so the rest of the page only runs
				// for a logged-in user.
				Response.Redirect(string.Format("~/Login.aspx?redirect={0}", Request.Url.PathAndQuery));
			}

			pnlErrors.Visible = false;

			// Grab user's id from querystring, required only on edit
			_userId = Request.QueryString["id"].ToNullableInt();

			// If a valid id is passed in, then we're in edit mode so load
			// the listed user.  Otherwise, we're in add mode and do nothing.
			if (_userId.HasValue)
			{
				// Only edit mode reaches this lookup; in add mode _user stays null and the
				// first-load branch below skips copying ids.
				UserRepository repository = new UserRepository();
				_user = repository.GetById(_userId.Value);
			}

			if (Page.IsPostBack)
			{
				// Controls do not hold posted values yet during Init, so each selection is read
				// straight from Request.Form by the control's UniqueID. This lets the cascade
				// follow what the browser sent even though those lists are rebuilt later in
				// OnLoad.
				_userType = Request.Form[ddlUserType.UniqueID];
				_departmentId = Request.Form[ddlDepartment.UniqueID].ToNullableInt();
				_primaryDivisionId = Request.Form[ddlPrimaryDivision.UniqueID].ToNullableInt();
				_primarySubdivisionId = Request.Form[ddlPrimarySubdivision.UniqueID].ToNullableInt();
				_primaryDelegateId = Request.Form[ddlRelatedUser.UniqueID].ToNullableInt();
				_secondaryDivisionId = Request.Form[ddlSecondaryDivision.UniqueID].ToNullableInt();
				_secondarySubdivisionId = Request.Form[ddlSecondarySubdivision.UniqueID].ToNullableInt();
				_secondaryDelegateId = Request.Form[ddlSecondaryRelatedUser.UniqueID].ToNullableInt();
				_clinicalDivisionId = Request.Form[ddlClinicalDivision.UniqueID].ToNullableInt();
			}
			else
			{
				// Only do query on initial load
				if (_user != null)
				{
					if (_user.Department != null)
						_departmentId = _user.Department.Id;

					if (_user.PrimaryDivision != null)
						_primaryDivisionId = _user.PrimaryDivision.Id;

					if (_user.PrimarySubdivision != null)
						_primarySubdivisionId = _user.PrimarySubdivision.Id;

					if (_user.PrimaryDelegate != null)
						_primaryDelegateId = _user.PrimaryDelegate.Id;

					if (_user.SecondaryDivision != null)
						_secondaryDivisionId = _user.SecondaryDivision.Id;

					if (_user.SecondarySubdivision != null)
						_secondarySubdivisionId = _user.SecondarySubdivision.Id;

					if (_user.SecondaryDelegate != null)
						_secondaryDelegateId = _user.SecondaryDelegate.Id;

					// ResearchOnly wins over any stored clinical division and is encoded as -1, so
					// the drop-down shows the Research Only item.
					if (_user.ResearchOnly)
						_clinicalDivisionId = -1;
					else if (_user.ClinicalDivision != null)
						_clinicalDivisionId = _user.ClinicalDivision.Id;
				}

				// Fill in Role drop-down
				ddlUserType.Items.Add(new ListItem(string.Empty, string.Empty));

				foreach (Role role in RoleSettings.Current.Roles)
				{
					// Only allow a user to create a user of their own level or below.
					if (role.Level <= RoleSettings.For(_currentUser.UserType).Level)
					{
						ddlUserType.Items.Add(new ListItem(role.Name, role.Name));
					}
				}

				// Fill in hospital and medical school title drop-downs
				TitleRespository titleRepository = new TitleRespository();
				// One query serves both lists, split by the exact TitleType strings "Hospital" and
				// "Medical School"; titles of any other type appear in neither list.
				List<Title> allTitles = titleRepository.GetAll();

				ddlHospitalTitle.Items.Add(new ListItem(string.Empty, string.Empty));
				foreach (Title title in allTitles.Where(x => x.TitleType == "Hospital"))
				{
					// Text is used as both label and value, so the stored title string must match
					// a listed title for MapUserObjectToFields to select it.
					ddlHospitalTitle.Items.Add(new ListItem(title.Text, title.Text));
				}

				ddlMedicalSchoolTitle.Items.Add(new ListItem(string.Empty, string.Empty));
				foreach (Title title in allTitles.Where(x => x.TitleType == "Medical School"))
				{
					ddlMedicalSchoolTitle.Items.Add(new ListItem(title.Text, title.Text));
				}

				// Runs only on first load. On postback the hidden fields keep the values the
				// browser posts, which is how edited assignments reach the save handler.
				PopulateLookupLists();
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			// Labels come from system settings on every request because literals are set here
			// rather than in the markup.
			ltrRelatedUserFieldLabel.Text = SystemSettings.Current.PrimaryLinkedUserFieldLabel;
			ltrSecondaryRelatedUserFieldLabel.Text = SystemSettings.Current.SecondaryLinkedUserFieldLabel;

			pnlSearchCAPS.Visible = SystemSettings.Current.ShowCAPS;

			if (!Page.IsPostBack)
			{
				if (_userId.HasValue)
				{
					ltrPageTitle.Text = "Edit User";
					// Fields are filled from the user only on first load; on postback the controls
					// keep what was posted, so a failed save redisplays the user's edits.
					MapUserObjectToFields(_user);
				}
			}

			// Hide password field for partner's users
			if (ddlPartnersUser.SelectedValue == "Yes")
			{
				pnlPassword.Visible = false;
			}
			else
			{
				pnlPassword.Visible = true;
			}

			// Role names are compared as literal strings, so the panel layout depends on
			// RoleSettings using exactly "System Administrator" and "Faculty Administrator". Every
			// other role gets the faculty options.
			if (!string.IsNullOrEmpty(ddlUserType.SelectedValue))
			{
				Role userType = RoleSettings.For(ddlUserType.SelectedValue);

				if (ddlUserType.SelectedValue == "System Administrator")
				{
					// System administrators don't have departments to show faculty management options
					phCanAssumeDelegateRole.Visible = false;
					pnlFacultyOptions.Visible = false;
					pnlAdministratorOptions.Visible = false;
				}
				else if (ddlUserType.SelectedValue == "Faculty Administrator")
				{
					phCanAssumeDelegateRole.Visible = true;
					pnlFacultyOptions.Visible = false;
					pnlAdministratorOptions.Visible = true;
				}
				else
				{
					phCanAssumeDelegateRole.Visible = false;
					pnlFacultyOptions.Visible = true;
					pnlAdministratorOptions.Visible = false;

					// Rebuilt on every request for faculty-type roles so the department, division,
					// subdivision and delegate lists match the ids captured in OnInit.
					PopulateFacultyOptions();
				}
			}
		}
		#endregion

		#region Control Event Hanlders
		/// <summary>
		/// Runs after OnLoad, so the drop-downs have already been rebuilt from the captured ids
		/// before validation reads them.
		/// </summary>
		protected void btnSaveUser_Click(object sender, EventArgs e)
		{
			List<string> errors = ValidateForm();

			if (errors.Count == 0)
			{
				// Grab object for edit, or create a new object for add operation, and do save
				User user = null;
				// Set for a new user or when either delegate changes; the plugin's workflow
				// rebuild runs only after both units of work have finished.
				bool rebuildEvaluationWorkflows = false;

				using (UnitOfWork unitOfWork = UnitOfWork.Start())
				{
					UserRepository userRepository = new UserRepository();
					AdministratorAssignmentRepository administratorAssignmentRepository = new AdministratorAssignmentRepository();
					DepartmentRepository departmentRepository = new DepartmentRepository();
					DivisionRespository divisionRepository = new DivisionRespository();
					SubdivisionRespository subDivisionRepository = new SubdivisionRespository();

					if (_userId.HasValue)
					{
						// A fresh copy is loaded inside this unit of work rather than reusing
						// _user, which was loaded in OnInit outside it.
						user = userRepository.GetById(_userId.Value);
					}

					// A missing user, or one whose Id is 0, is treated as new and always triggers
					// a workflow rebuild.
					if (user == null || user.Id == 0)
					{
						user = new User();
						rebuildEvaluationWorkflows = true;
					}
					else if (user.PrimaryDelegate == null && ddlRelatedUser.SelectedValue.ToNullableInt() != null ||
							user.PrimaryDelegate != null && (user.PrimaryDelegate.Id != ddlRelatedUser.SelectedValue.ToNullableInt() || ddlRelatedUser.SelectedValue.ToNullableInt() == null) ||
							user.SecondaryDelegate == null && ddlSecondaryRelatedUser.SelectedValue.ToNullableInt() != null ||
							user.SecondaryDelegate != null && (user.SecondaryDelegate.Id != ddlSecondaryRelatedUser.SelectedValue.ToNullableInt() || ddlSecondaryRelatedUser.SelectedValue.ToNullableInt() == null))
					{
						rebuildEvaluationWorkflows = true;
					}

					MapFieldsToUserObject(user);
					userRepository.Save(user);

					// Assignments are replaced wholesale: every existing row for the user is
					// deleted, then one row is created per entry in the posted JSON.
					if (user.UserType == "Faculty Administrator")
					{
						administratorAssignmentRepository.DeleteAllForUser(user.Id);

						JsonSerializerSettings settings = new JsonSerializerSettings();
						// Camel-case settings match those used in PopulateLookupLists, so
						// client-side edits must keep the same property names for deserialization
						// to fill the DTOs.
						settings.ContractResolver = new CamelCasePropertyNamesContractResolver();

						List<AdministratorAssignmentDto> assignments = JsonConvert.DeserializeObject<List<AdministratorAssignmentDto>>(hfAssignmentLookup.Value, settings);

						foreach (AdministratorAssignmentDto assignment in assignments)
						{
							AdministratorAssignment administratorAssignment = new AdministratorAssignment();

							administratorAssignment.User = user;
							// Each DTO holds only ids, and each id is resolved through its
							// repository before the assignment is saved.
							administratorAssignment.Department = departmentRepository.GetById(assignment.DepartmentId);
							administratorAssignment.Division = divisionRepository.GetById(assignment.DivisionId);
							administratorAssignment.Subdivision = subDivisionRepository.GetById(assignment.SubdivisionId);

							administratorAssignmentRepository.Save(administratorAssignment);
						}
					}

					// Commits the user and assignments before SyncResponsesForUser runs, because
					// that method opens its own unit of work and reads the saved user.
					unitOfWork.Commit();
				}

				// Runs on every successful save, not only when the flag is set, so response
				// snapshots always reflect the latest titles and organization.
				SyncResponsesForUser(user);

				if (rebuildEvaluationWorkflows)
				{
					IAdministrationPlugin plugin = PluginLoader.GetAdministrationPlugin();
					// Subordinates' workflows are rebuilt before the edited user's own workflow.
					plugin.RebuildWorkflowsForSubordinates(_currentUser, user);
					plugin.RebuildWorkflowsForUser(_currentUser, user);
				}

				string redirect = "~/Admin/Users/List.aspx";
				// Carries the list page's filters, sort and page back to it; an empty result adds
				// no "?".
				string listState = GetListStateQueryString();

				if (!string.IsNullOrEmpty(listState))
				{
					redirect += "?" + listState;
				}

				Response.Redirect(redirect);

			}
			else
			{
				// Display errors
				this.FlashErrors(pnlErrors, errors);
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Copies form values onto the user without saving. Organizational links come from the
		/// captured id fields, not the controls' SelectedValue.
		/// </summary>
		private void MapFieldsToUserObject(User user)
		{
			DepartmentRepository departmentRepository = new DepartmentRepository();
			DivisionRespository divisionRepository = new DivisionRespository();
			SubdivisionRespository subDivisionRepository = new SubdivisionRespository();
			UserRepository userRepository = new UserRepository();

			user.Login = tbLogin.Text;
			user.PartnersUser = ddlPartnersUser.SelectedValue;
			// An empty password box leaves PasswordHash as it was, so editing a user without
			// retyping the password keeps the existing hash.
			if (tbPassword.Text.IsNotNullOrEmpty())
			{
				user.PasswordHash = SecurePasswordHasher.Hash(tbPassword.Text);
			}
			user.FirstName = tbFirstName.Text;
			user.LastName = tbLastName.Text;
			user.Email = tbEmail.Text;

			user.UserType = ddlUserType.SelectedValue;
			user.CanAssumeDelegateRole = cbCanAssumeDelegateRole.Checked;
			user.CanBeLinkedUser = cbCanBeDelegate.Checked;
			user.AbbreviatedReview = cbAbbreviatedReview.Checked;
			user.ExcludeFromWorkflow = cbExcludeFromWorkflow.Checked;
			user.ExcludeFromReminders = cbExcludeFromReminders.Checked;

			user.EvaluationRequired = ddlEvaluationRequired.SelectedValue;
			user.EvaluationNotRequiredReason = ddlNotRequiredReason.SelectedValue;
			user.EvaluationNotRequiredOther = tbNotRequiredOther.Text;

			user.SecondaryEvaluationRequired = ddlSecondaryEvaluationRequired.SelectedValue;
			user.SecondaryEvaluationNotRequiredReason = ddlSecondaryNotRequiredReason.SelectedValue;
			user.SecondaryEvaluationNotRequiredOther = tbSecondaryNotRequiredOther.Text;

			// A missing id is passed to GetById as 0.
			user.Department = departmentRepository.GetById(_departmentId.HasValue ? _departmentId.Value : 0);
			user.PrimaryDivision = divisionRepository.GetById(_primaryDivisionId.HasValue ? _primaryDivisionId.Value : 0);
			user.PrimarySubdivision = subDivisionRepository.GetById(_primarySubdivisionId.HasValue ? _primarySubdivisionId.Value : 0);
			user.PrimaryDelegate = userRepository.GetById(_primaryDelegateId.HasValue ? _primaryDelegateId.Value : 0);

			user.SecondaryDivision = divisionRepository.GetById(_secondaryDivisionId.HasValue ? _secondaryDivisionId.Value : 0);
			user.SecondarySubdivision = subDivisionRepository.GetById(_secondarySubdivisionId.HasValue ? _secondarySubdivisionId.Value : 0);
			user.SecondaryDelegate = userRepository.GetById(_secondaryDelegateId.HasValue ? _secondaryDelegateId.Value : 0);

			// -1 stores no clinical division and sets ResearchOnly. Any other value, including
			// none, clears ResearchOnly and looks up the division.
			if (_clinicalDivisionId.HasValue && _clinicalDivisionId == -1)
			{
				user.ClinicalDivision = null;
				user.ResearchOnly = true;
			}
			else
			{
				user.ClinicalDivision = divisionRepository.GetById(_clinicalDivisionId.HasValue ? _clinicalDivisionId.Value : 0);
				user.ResearchOnly = false;
			}

			// An empty prefix is stored as null, while the title itself stores the selected value
			// as-is, including the blank item.
			user.HospitalTitlePrefix = !string.IsNullOrEmpty(ddlHospitalTitlePrefix.SelectedValue) ? ddlHospitalTitlePrefix.SelectedValue : null;
			user.HospitalTitle = ddlHospitalTitle.SelectedValue;
			user.HospitalEffectiveDate = FormValue.ToNullableDateTime(tbHospitalEffectiveDate.Text);
			user.HospitalInactiveDate = FormValue.ToNullableDateTime(tbHospitalInactiveDate.Text);

			user.MedicalSchoolTitlePrefix = !string.IsNullOrEmpty(ddlMedicalSchoolTitlePrefix.SelectedValue) ? ddlMedicalSchoolTitlePrefix.SelectedValue : null;
			user.MedicalSchoolTitle = ddlMedicalSchoolTitle.SelectedValue;
			user.MedicalSchoolEffectiveDate = FormValue.ToNullableDateTime(tbMedicalSchoolEffectiveDate.Text);
			user.MedicalSchoolInactiveDate = FormValue.ToNullableDateTime(tbMedicalSchoolInactiveDate.Text);

			user.YearsInRank = tbYearsInRank.Text.ToNullableInt();
		}

		/// <summary>
		/// Fills the form from a stored user. It expects ddlUserType and the title drop-downs to be
		/// filled already, which OnInit does on first load.
		/// </summary>
		private void MapUserObjectToFields(User user)
		{
			tbLogin.Text = user.Login;
			ddlPartnersUser.SelectedValue = user.PartnersUser;
			tbFirstName.Text = user.FirstName;
			tbLastName.Text = user.LastName;
			tbEmail.Text = user.Email;

			// DropDownList throws when SelectedValue is set to a value missing from its items, so
			// the stored type must be one of the roles offered to the current user.
			ddlUserType.SelectedValue = user.UserType;
			cbCanAssumeDelegateRole.Checked = user.CanAssumeDelegateRole;
			cbCanBeDelegate.Checked = user.CanBeLinkedUser;
			cbExcludeFromWorkflow.Checked = user.ExcludeFromWorkflow;
			cbExcludeFromReminders.Checked = user.ExcludeFromReminders;
			cbAbbreviatedReview.Checked = user.AbbreviatedReview;

			// The role is read back from the drop-down, which now equals user.UserType.
			if (!string.IsNullOrEmpty(user.UserType))
			{
				Role role = RoleSettings.For(ddlUserType.SelectedValue);

				if (role.WorkflowRights.SubmitsResponse)
				{
					ddlEvaluationRequired.SelectedValue = user.EvaluationRequired != null ? user.EvaluationRequired : string.Empty;
					ddlNotRequiredReason.SelectedValue = user.EvaluationNotRequiredReason != null ? user.EvaluationNotRequiredReason : string.Empty;
					tbNotRequiredOther.Text = user.EvaluationNotRequiredOther;
					ddlSecondaryEvaluationRequired.SelectedValue = user.SecondaryEvaluationRequired != null ? user.SecondaryEvaluationRequired : string.Empty;
					ddlSecondaryNotRequiredReason.SelectedValue = user.SecondaryEvaluationNotRequiredReason != null ? user.SecondaryEvaluationNotRequiredReason : string.Empty;
					tbSecondaryNotRequiredOther.Text = user.SecondaryEvaluationNotRequiredOther;
				}
				else
				{
					// Roles that do not submit responses always show both evaluations as not
					// required, with reasons cleared, whatever is stored.
					ddlEvaluationRequired.SelectedValue = "No";
					ddlNotRequiredReason.SelectedValue = string.Empty;
					tbNotRequiredOther.Text = string.Empty;
					ddlSecondaryEvaluationRequired.SelectedValue = "No";
					ddlSecondaryNotRequiredReason.SelectedValue = string.Empty;
					tbSecondaryNotRequiredOther.Text = string.Empty;
				}
			}

			ddlHospitalTitlePrefix.SelectedValue = (user.HospitalTitlePrefix != null ? user.HospitalTitlePrefix : string.Empty);
			ddlHospitalTitle.SelectedValue = user.HospitalTitle;
			// Dates are written as month/day/year text, and FormValue.ToNullableDateTime reads
			// them back on save.
			tbHospitalEffectiveDate.Text = user.HospitalEffectiveDate.HasValue ? user.HospitalEffectiveDate.Value.ToString("MM/dd/yyyy") : string.Empty;
			tbHospitalInactiveDate.Text = user.HospitalInactiveDate.HasValue ? user.HospitalInactiveDate.Value.ToString("MM/dd/yyyy") : string.Empty;

			ddlMedicalSchoolTitlePrefix.SelectedValue = (user.MedicalSchoolTitlePrefix != null ? user.MedicalSchoolTitlePrefix : string.Empty);
			ddlMedicalSchoolTitle.SelectedValue = user.MedicalSchoolTitle;
			tbMedicalSchoolEffectiveDate.Text = user.MedicalSchoolEffectiveDate.HasValue ? user.MedicalSchoolEffectiveDate.Value.ToString("MM/dd/yyyy") : string.Empty;
			tbMedicalSchoolInactiveDate.Text = user.MedicalSchoolInactiveDate.HasValue ? user.MedicalSchoolInactiveDate.Value.ToString("MM/dd/yyyy") : string.Empty;

			tbYearsInRank.Text = user.YearsInRank.HasValue ? user.YearsInRank.Value.ToString() : string.Empty;
		}

		/// <summary>
		/// Rebuilds the list page's state from six known query-string keys and skips empty ones.
		/// Example: departmentFilter=4 and pageIndex=2 give "departmentFilter=4&amp;pageIndex=2";
		/// none give an empty string.
		/// </summary>
		private string GetListStateQueryString()
		{
			List<string> parameters = new List<string>();

			if (!string.IsNullOrEmpty(Request.QueryString["departmentFilter"]))
			{
				parameters.Add("departmentFilter=" + Request.QueryString["departmentFilter"]);
			}

			if (!string.IsNullOrEmpty(Request.QueryString["divisionFilter"]))
			{
				parameters.Add("divisionFilter=" + Request.QueryString["divisionFilter"]);
			}

			if (!string.IsNullOrEmpty(Request.QueryString["nameFilter"]))
			{
				parameters.Add("nameFilter=" + Request.QueryString["nameFilter"]);
			}

			if (!string.IsNullOrEmpty(Request.QueryString["sortExpression"]))
			{
				parameters.Add("sortExpression=" + Request.QueryString["sortExpression"]);
			}

			if (!string.IsNullOrEmpty(Request.QueryString["sortDirection"]))
			{
				parameters.Add("sortDirection=" + Request.QueryString["sortDirection"]);
			}

			if (!string.IsNullOrEmpty(Request.QueryString["pageIndex"]))
			{
				parameters.Add("pageIndex=" + Request.QueryString["pageIndex"]);
			}

			return string.Join("&", parameters.ToArray());
		}

		/// <summary>
		/// Collects every message instead of stopping at the first, so all problems show at once;
		/// an empty list means the save may proceed.
		/// </summary>
		private List<string> ValidateForm()
		{
			List<string> errors = new List<string>();

			UserRepository userRepository = new UserRepository();

			if (string.IsNullOrEmpty(tbLogin.Text))
			{
				errors.Add("You must specify a username.");
			}
			else
			{
				User existingUser = userRepository.GetByLogin(tbLogin.Text);

				// A matching login blocks the save unless it belongs to the user being edited.
				// Example: editing user 7 with a login owned by 7 passes; owned by 9 fails; any
				// match in add mode fails.
				if (existingUser != null && (!_userId.HasValue || (_userId.HasValue && _userId.Value != existingUser.Id)))
				{
					errors.Add("There is already a user in the system with the specified username.");
				}
			}

			if (string.IsNullOrEmpty(tbFirstName.Text) || string.IsNullOrEmpty(tbLastName.Text))
			{
				errors.Add("You must specify both a first and last name.");
			}

			if (string.IsNullOrEmpty(ddlUserType.SelectedValue))
			{
				errors.Add("You must select a user type.");
			}
			else
			{
				Role role = RoleSettings.For(ddlUserType.SelectedValue);

				if (ddlUserType.SelectedValue == "Department Chair" && !string.IsNullOrEmpty(ddlDepartment.SelectedValue))
				{
					// The same own-record exemption applies: the existing chair may be re-saved,
					// but a second chair in that department is rejected.
					User departmentChair = userRepository.GetDepartmentChair(ddlDepartment.SelectedValue.ToNullableInt().Value);
					if (departmentChair != null && (!_userId.HasValue || (_userId.HasValue && _userId.Value != departmentChair.Id)))
					{
						errors.Add(string.Format("There can only be one department chair per department and {0} is already assigned that role.  Change the user type for {1} to something other than department chair.", departmentChair.DisplayName, departmentChair.DisplayName));
					}
				}

				if (role.SystemRights.IsInDepartment && string.IsNullOrEmpty(ddlDepartment.SelectedValue))
				{
					errors.Add("You must select a department for this type of user.");
				}

				// Role flags decide which levels are required; for divisions, subdivisions and
				// delegates, either the primary or the secondary selection satisfies the rule.
				if (role.SystemRights.IsInDivision && string.IsNullOrEmpty(ddlPrimaryDivision.SelectedValue) && string.IsNullOrEmpty(ddlSecondaryDivision.SelectedValue))
				{
					errors.Add("You must select a primary or secondary division for this type of user.");
				}

				if (role.SystemRights.IsInSubdivision && string.IsNullOrEmpty(ddlPrimarySubdivision.SelectedValue) && string.IsNullOrEmpty(ddlSecondarySubdivision.SelectedValue))
				{
					errors.Add("You must select a primary or secondary subdivision for this type of user.");
				}

				if (role.SystemRights.HasDelegate && (string.IsNullOrEmpty(ddlRelatedUser.SelectedValue) && string.IsNullOrEmpty(ddlSecondaryRelatedUser.SelectedValue)))
				{
					errors.Add("You must select a primary or secondary delegate for this type of user.");
				}

				// The primary rule applies only to roles that submit responses. The secondary rule
				// below is checked for any role.
				if (role.WorkflowRights.SubmitsResponse && ddlEvaluationRequired.SelectedValue == "Yes" && ddlRelatedUser.SelectedValue.IsNullOrEmpty())
				{
					errors.Add("You must select a primary delegate if a primary evaluation is required.");
				}

				if (ddlSecondaryEvaluationRequired.SelectedValue == "Yes" && ddlSecondaryRelatedUser.SelectedValue.IsNullOrEmpty())
				{
					errors.Add("You must select a secondary delegate if a secondary evaluation is required.");
				}
			}

			return errors;
		}

		/// <summary>
		/// Compares the captured primary ids with the stored _user, treating a missing id or link
		/// as 0. Example: stored division 5 with no captured division gives 0 != 5, so the result
		/// is true. It reads _user, so it assumes edit mode.
		/// </summary>
		private bool PrimaryChanged()
		{
			if ((!_departmentId.HasValue ? 0 : _departmentId.Value) != (_user.Department != null ? _user.Department.Id : 0)) return true;

			if ((!_primaryDivisionId.HasValue ? 0 : _primaryDivisionId.Value) != (_user.PrimaryDivision != null ? _user.PrimaryDivision.Id : 0)) return true;
			if ((!_primarySubdivisionId.HasValue ? 0 : _primarySubdivisionId.Value) != (_user.PrimarySubdivision != null ? _user.PrimarySubdivision.Id : 0)) return true;
			if ((!_primaryDelegateId.HasValue ? 0 : _primaryDelegateId.Value) != (_user.PrimaryDelegate != null ? _user.PrimaryDelegate.Id : 0)) return true;

			return false;
		}

		/// <summary>
		/// Same comparison as PrimaryChanged for the secondary division, subdivision and delegate;
		/// department is not part of it.
		/// </summary>
		private bool SecondaryChanged()
		{
			if ((!_secondaryDivisionId.HasValue ? 0 : _secondaryDivisionId.Value) != (_user.SecondaryDivision != null ? _user.SecondaryDivision.Id : 0)) return true;
			if ((!_secondarySubdivisionId.HasValue ? 0 : _secondarySubdivisionId.Value) != (_user.SecondarySubdivision != null ? _user.SecondarySubdivision.Id : 0)) return true;
			if ((!_secondaryDelegateId.HasValue ? 0 : _secondaryDelegateId.Value) != (_user.SecondaryDelegate != null ? _user.SecondaryDelegate.Id : 0)) return true;

			return false;
		}

		/// <summary>
		/// Flattens the department to division to subdivision tree into three flat lists. Faculty
		/// administrators in edit mode also get their current assignments; otherwise the assignment
		/// list serializes as an empty array.
		/// </summary>
		private void PopulateLookupLists()
		{
			List<DepartmentDto> departments = new List<DepartmentDto>();
			List<DivisionDto> divisions = new List<DivisionDto>();
			List<SubdivisionDto> subdivisions = new List<SubdivisionDto>();
			List<AdministratorAssignmentDto> assignments = new List<AdministratorAssignmentDto>();

			DepartmentRepository departmentRepository = new DepartmentRepository();
			List<Department> allDepartments = departmentRepository.GetAll();

			foreach (Department department in allDepartments)
			{
				departments.Add(new DepartmentDto(department));
				foreach (Division division in department.Divisions)
				{
					divisions.Add(new DivisionDto(division));
					foreach (Subdivision subdivision in division.Subdivisions)
					{
						subdivisions.Add(new SubdivisionDto(subdivision));
					}
				}
			}

			if (_user != null && _user.UserType == "Faculty Administrator")
			{
				AdministratorAssignmentRepository repository = new AdministratorAssignmentRepository();
				List<AdministratorAssignment> currentAssignments = repository.GetForUser(_user.Id);
				foreach (AdministratorAssignment currentAssignment in currentAssignments)
				{
					assignments.Add(new AdministratorAssignmentDto(currentAssignment));
				}
			}

			JsonSerializerSettings settings = new JsonSerializerSettings();
			settings.ContractResolver = new CamelCasePropertyNamesContractResolver();

			// All four lists use the same camel-case contract resolver that btnSaveUser_Click uses
			// when it reads assignments back.
			hfDepartmentLookup.Value = JsonConvert.SerializeObject(departments, Newtonsoft.Json.Formatting.Indented, settings);
			hfDivisionLookup.Value = JsonConvert.SerializeObject(divisions, Newtonsoft.Json.Formatting.Indented, settings);
			hfSubdivisionLookup.Value = JsonConvert.SerializeObject(subdivisions, Newtonsoft.Json.Formatting.Indented, settings);
			hfAssignmentLookup.Value = JsonConvert.SerializeObject(assignments, Newtonsoft.Json.Formatting.Indented, settings);
		}

		/// <summary>
		/// Refills the department list every time, but refills the division, clinical division and
		/// delegate lists only when a department id is known.
		/// </summary>
		private void PopulateFacultyOptions()
		{
			DepartmentRepository repository = new DepartmentRepository();
			List<Department> allDepartments = repository.GetAll();

			ddlDepartment.Items.Clear();
			ddlDepartment.Items.Add(new ListItem(string.Empty, string.Empty));

			foreach (Department department in allDepartments)
			{
				ddlDepartment.Items.Add(new ListItem(department.Name, department.Id.ToString()));
			}

			if (_departmentId.HasValue)
			{
				Department department = null;

				// If the captured department is not listed, the division lists are built from the
				// first department returned while ddlDepartment keeps its default selection.
				if (ddlDepartment.Items.FindByValue(_departmentId.Value.ToString()) != null)
				{
					ddlDepartment.SelectedValue = _departmentId.Value.ToString();
					department = allDepartments.FirstOrDefault(x => x.Id == _departmentId.Value);
				}
				else
				{
					department = allDepartments[0];
				}

				ddlPrimaryDivision.Items.Clear();
				ddlPrimaryDivision.Items.Add(new ListItem(string.Empty, string.Empty));

				ddlSecondaryDivision.Items.Clear();
				ddlSecondaryDivision.Items.Add(new ListItem(string.Empty, string.Empty));

				// The clinical list always starts with blank and Research Only ("-1") before the
				// department's divisions.
				ddlClinicalDivision.Items.Clear();
				ddlClinicalDivision.Items.Add(new ListItem(string.Empty, string.Empty));
				ddlClinicalDivision.Items.Add(new ListItem("Research Only", "-1"));

				foreach (Division division in department.Divisions)
				{
					ddlPrimaryDivision.Items.Add(new ListItem(division.Name, division.Id.ToString()));
					ddlSecondaryDivision.Items.Add(new ListItem(division.Name, division.Id.ToString()));
					ddlClinicalDivision.Items.Add(new ListItem(division.Name, division.Id.ToString()));
				}

				// The subdivision list is rebuilt only when the captured division exists in this
				// department; otherwise ddlPrimarySubdivision keeps whatever items it already had.
				if (_primaryDivisionId.HasValue)
				{
					Division division = null;

					if (ddlPrimaryDivision.Items.FindByValue(_primaryDivisionId.Value.ToString()) != null)
					{
						ddlPrimaryDivision.SelectedValue = _primaryDivisionId.Value.ToString();
						division = department.Divisions.FirstOrDefault(x => x.Id == _primaryDivisionId);
					}

					if (division != null)
					{
						ddlPrimarySubdivision.Items.Clear();
						ddlPrimarySubdivision.Items.Add(new ListItem(string.Empty, string.Empty));

						foreach (Subdivision subdivision in division.Subdivisions)
						{
							ddlPrimarySubdivision.Items.Add(new ListItem(subdivision.Name, subdivision.Id.ToString()));
						}

						if (_primarySubdivisionId.HasValue)
						{
							Subdivision subdivision = null;

							if (ddlPrimarySubdivision.Items.FindByValue(_primarySubdivisionId.Value.ToString()) != null)
							{
								ddlPrimarySubdivision.SelectedValue = _primarySubdivisionId.Value.ToString();
								subdivision = division.Subdivisions.FirstOrDefault(x => x.Id == _primarySubdivisionId);
							}
						}

					}
				}

				// Mirrors the primary branch for the secondary division and subdivision lists.
				if (_secondaryDivisionId.HasValue)
				{
					Division division = null;

					if (ddlSecondaryDivision.Items.FindByValue(_secondaryDivisionId.Value.ToString()) != null)
					{
						ddlSecondaryDivision.SelectedValue = _secondaryDivisionId.Value.ToString();
						division = department.Divisions.FirstOrDefault(x => x.Id == _secondaryDivisionId);
					}

					if (division != null)
					{
						ddlSecondarySubdivision.Items.Clear();
						ddlSecondarySubdivision.Items.Add(new ListItem(string.Empty, string.Empty));

						foreach (Subdivision subdivision in division.Subdivisions)
						{
							ddlSecondarySubdivision.Items.Add(new ListItem(subdivision.Name, subdivision.Id.ToString()));
						}

						if (_secondarySubdivisionId.HasValue)
						{
							Subdivision subdivision = null;

							if (ddlSecondarySubdivision.Items.FindByValue(_secondarySubdivisionId.Value.ToString()) != null)
							{
								ddlSecondarySubdivision.SelectedValue = _secondarySubdivisionId.Value.ToString();
								subdivision = division.Subdivisions.FirstOrDefault(x => x.Id == _secondarySubdivisionId);
							}
						}

					}
				}

				if (_clinicalDivisionId.HasValue)
				{
					ddlClinicalDivision.SelectedValue = _clinicalDivisionId.ToString();
				}

				// Delegates are filtered by the values now selected in the rebuilt drop-downs
				// rather than the raw captured ids, so the filter matches what the form actually
				// shows.
				LoadDelegates(ddlRelatedUser, ddlDepartment.SelectedValue.ToNullableInt(), ddlPrimaryDivision.SelectedValue.ToNullableInt(), ddlPrimarySubdivision.SelectedValue.ToNullableInt(), _primaryDelegateId, _userId);
				LoadDelegates(ddlSecondaryRelatedUser, ddlDepartment.SelectedValue.ToNullableInt(), ddlSecondaryDivision.SelectedValue.ToNullableInt(), ddlSecondarySubdivision.SelectedValue.ToNullableInt(), _secondaryDelegateId, _userId);
			}
		}

		/// <summary>
		/// The plugin supplies candidate superiors for the given organization. The user being
		/// edited is filtered out again here, and the previous choice is reselected only if it is
		/// still a candidate; otherwise the blank first entry remains.
		/// </summary>
		private void LoadDelegates(DropDownList ddlSuperiors, int? departmentId, int? divisionId, int? subdivisionId, int? superiorId, int? userId)
		{
			IAdministrationPlugin plugin = PluginLoader.GetAdministrationPlugin();
			List<User> possibleSuperiors = plugin.GetPossibleSuperiors(departmentId, divisionId, subdivisionId, userId);

			ddlSuperiors.Items.Clear();
			ddlSuperiors.Items.Add(new ListItem(string.Empty, string.Empty));

			foreach (User user in possibleSuperiors.Where(user => user.Id != userId))
			{
				ddlSuperiors.Items.Add(new ListItem(user.DisplayName, user.Id.ToString()));
			}

			if (superiorId.HasValue)
			{
				if (ddlSuperiors.Items.FindByValue(superiorId.Value.ToString()) != null)
				{
					ddlSuperiors.SelectedValue = superiorId.Value.ToString();
				}
			}
		}

		/// <summary>
		/// Runs in its own unit of work after the user is committed. It first refreshes snapshot
		/// fields on responses to active evaluations, then adds or removes responses according to
		/// the user's current settings.
		/// </summary>
		private void SyncResponsesForUser(User user)
		{
			using (UnitOfWork unitOfWork = UnitOfWork.Start())
			{
				ResponseRepository responseRepository = new ResponseRepository();
				List<Response> responses = responseRepository.GetResponsesForUser(user.Id);

				WorkflowTaskRepository workflowTaskRepository = new WorkflowTaskRepository();
				WorkflowActionRepository workflowActionRepository = new WorkflowActionRepository();

				foreach (Response response in responses)
				{
					if (response.Evaluation.Status == "Active")
					{
						response.HospitalTitle = user.FullHospitalTitle;
						response.MedicalSchoolTitle = user.FullMedicalSchoolTitle;
						response.Department = user.Department != null ? user.Department.Name : string.Empty;

						// Primary responses take the primary division and subdivision; every other
						// response type takes the secondary ones.
						if (response.ResponseType == "Primary")
						{
							response.Division = user.PrimaryDivision != null ? user.PrimaryDivision.Name : string.Empty;
							response.Subdivision = user.PrimarySubdivision != null ? user.PrimarySubdivision.Name : string.Empty;
						}
						else
						{
							response.Division = user.SecondaryDivision != null ? user.SecondaryDivision.Name : string.Empty;
							response.Subdivision = user.SecondarySubdivision != null ? user.SecondarySubdivision.Name : string.Empty;
						}

						response.HospitalEffectiveDate = user.HospitalEffectiveDate;
						response.HospitalInactiveDate = user.HospitalInactiveDate;
						response.MedicalSchoolEffectiveDate = user.MedicalSchoolEffectiveDate;
						response.MedicalSchoolInactiveDate = user.MedicalSchoolInactiveDate;

						response.YearsInRank = user.YearsInRank;

						responseRepository.Save(response);
					}
				}

				// A null inactive date makes its comparison false, so a user with no inactive
				// dates and a submitting role falls to the else branch. Otherwise every Not
				// Started response loses its workflow tasks and is deleted.
				if (!RoleSettings.For(user.UserType).WorkflowRights.SubmitsResponse || (user.HospitalInactiveDate <= DateTime.Now || user.MedicalSchoolInactiveDate <= DateTime.Now))
				{
					List<Response> cannotSubmitResponses = responses.Where(x => x.Status == "Not Started").ToList();
					foreach (Response cannotSubmitResponse in cannotSubmitResponses)
					{
						workflowTaskRepository.DeleteWorkflowTasksForResponse(cannotSubmitResponse.Id);
						responseRepository.Delete(cannotSubmitResponse);
					}
				}
				else
				{
					EvaluationRepository evaluationRepository = new EvaluationRepository();
					// Only evaluations for the user's department are considered.
					List<Evaluation> evaluations = evaluationRepository.EvaluationsForDepartment(user.Department.Id);

					foreach (Evaluation evaluation in evaluations)
					{
						// A primary response is created only when every condition holds and none
						// exists yet. New responses start as Not Started at workflow position 1
						// with the Submit task.
						if (user.PrimaryDelegate != null && user.EvaluationRequired == "Yes" && evaluation.Status == "Active" && HasSameReviewType(evaluation, user))
						{
							Response primaryResponse = responses.FirstOrDefault(x => x.Evaluation.Id == evaluation.Id && x.ResponseType == "Primary");
							if (primaryResponse == null)
							{
								Response response = new Response();

								response.Evaluation = evaluation;
								response.User = user;
								response.Status = "Not Started";
								response.ResponseType = "Primary";
								response.WorkflowPosition = 1;
								response.WorkflowTask = "Submit";

								responseRepository.Save(response);
							}
						}
						else
						{
							// When the conditions fail, a Not Started primary response is removed,
							// as is one In Progress on an active evaluation; responses in other
							// states are kept.
							Response cannotSubmitResponse = responses.FirstOrDefault(x => x.Evaluation.Id == evaluation.Id && x.ResponseType == "Primary" && (x.Status == "Not Started" || (evaluation.Status == "Active" && x.Status == "In Progress")));
							if (cannotSubmitResponse != null)
							{
								responseRepository.Delete(cannotSubmitResponse);
							}
						}

						// Same rules for the secondary response, keyed on the secondary delegate
						// and SecondaryEvaluationRequired.
						if (user.SecondaryDelegate != null && user.SecondaryEvaluationRequired == "Yes" && evaluation.Status == "Active" && HasSameReviewType(evaluation, user))
						{
							Response primaryResponse = responses.FirstOrDefault(x => x.Evaluation.Id == evaluation.Id && x.ResponseType == "Secondary");
							if (primaryResponse == null)
							{
								Response response = new Response();

								response.Evaluation = evaluation;
								response.User = user;
								response.Status = "Not Started";
								response.ResponseType = "Secondary";
								response.WorkflowPosition = 1;
								response.WorkflowTask = "Submit";

								responseRepository.Save(response);
							}
						}
						else
						{
							Response cannotSubmitResponse = responses.FirstOrDefault(x => x.Evaluation.Id == evaluation.Id && x.ResponseType == "Secondary" && (x.Status == "Not Started" || (evaluation.Status == "Active" && x.Status == "In Progress")));
							if (cannotSubmitResponse != null)
							{
								responseRepository.Delete(cannotSubmitResponse);
							}
						}
					}
				}

				unitOfWork.Commit();
			}
		}

		/// <summary>
		/// Full reviews match users without AbbreviatedReview, and Abbreviated reviews match users
		/// with it. Any other ReviewType value never matches, so no response is created for it.
		/// </summary>
		private bool HasSameReviewType(Evaluation evaluation, User user)
		{
			if (evaluation.ReviewType == "Full" && user.AbbreviatedReview == false)
			{
				return true;
			}
			else if (evaluation.ReviewType == "Abbreviated" && user.AbbreviatedReview == true)
			{
				return true;
			}

			return false;
		}

		#endregion
	}
}
