/*
 * Lets a logged-in user create or edit an evaluation form. The form holds a department, a year, a
 * review type, a status, and an ordered list of form objects that a client-side builder edits and
 * posts back as JSON in hidden fields. OnPreInit and OnInit work out the evaluation id and load or
 * create the Evaluation, and LoadForm serializes its objects into the hidden fields. The preview
 * and save handlers validate, then SaveForm merges the posted JSON into the loaded entity graph
 * inside one unit of work: it inserts objects whose ids are unknown, applies deletions, and
 * rewires newly created details objects. After the commit, a status change to "Active" triggers
 * ActivateEvaluation, which creates or removes per-user Response records.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Collections.Generic;

using ClosedXML.Excel;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SelfEvaluation;
using SelfEvaluation.Helpers;
using SelfEvaluation.Configuration;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Entities.FormObjects;
using SelfEvaluation.Domain.Repositories;

namespace SelfEvaluation.Evaluations
{
    public partial class Build : Page
    {
        #region Private Fields

        /// <summary>
        /// Stays null while building a new evaluation. It is taken from the query string in
        /// OnPreInit, or in OnInit from the posted hfFormId when the query string gives none.
        /// </summary>
        private int? evaluationId = null;
        /// <summary>
        /// The entity every other method reads and edits. It is loaded by id in OnInit, or created
        /// empty when there is no id.
        /// </summary>
        private Evaluation evaluation = null;
        /// <summary>
        /// Holds the status as stored before this request's save, so SaveForm can detect a change
        /// from another status to "Active".
        /// </summary>
        private string evaluationStatus = string.Empty;

        /// <summary>
        /// Posted JSON deserialized in SaveForm. deletedFormFields is also appended to by
        /// SaveFields for checkbox fields that the client dropped.
        /// </summary>
        private List<IFormObject> formObjects = null;
        private List<IFormObject> deletedFormObjects = null;
        private List<IFormField> deletedFormFields = null;

        #endregion

        #region Event Handlers

        protected override void OnPreInit(EventArgs e)
        {
            // Runs before OnInit so the query-string id takes priority over the hidden-field
            // fallback there.
            evaluationId = Request.QueryString["evaluationId"].ToNullableInt();
        }

        protected override void OnInit(EventArgs e)
        {
            var loginUser = UserSession.Current.LoginUser;
            // Response.Redirect with only a URL ends the request, so an anonymous user never
            // reaches the evaluation loading below.
            if (loginUser == null)
                Response.Redirect(String.Format("~/Login.aspx?redirect={0}", Request.Url.PathAndQuery)); // returns user to login page on->login redirect to target page

            // Reads the raw posted value through UniqueID because, during Init, ASP.NET has not
            // yet loaded posted data into hfFormId.Value.
            evaluationId = evaluationId ?? Request.Form[hfFormId.UniqueID].ToNullableInt(); // saved by "Save and preview"
            if (evaluationId != null)
            {
                var evaluationRepository = new EvaluationRepository();
                evaluation = evaluationRepository.GetById((int)evaluationId);
                // Captured before any of this request's edits are applied; SaveForm compares it
                // with the new status after the commit.
                evaluationStatus = evaluation.Status;
            }
            else
            {
                // An unsaved evaluation with no form objects; SaveForm fills it from the dropdowns
                // and the posted JSON.
                evaluation = new Evaluation();
            };
        }

        protected override void OnLoad(EventArgs e)
        {
            // On postback the dropdowns keep their posted selections and the builder state travels
            // in the hidden fields, so nothing is rebound here.
            if (!Page.IsPostBack)
            {
                // Load up the dropdowns
                var repository = new DepartmentRepository();
                ddlDepartment.DataSource = repository.GetAll();
                ddlDepartment.DataTextField = "Name";
                ddlDepartment.DataValueField = "Id";
                ddlDepartment.DataBind();

                // Offers every year from 2008 through the year after the current one. If the
                // current year is Y, the last item is Y+1.
                for (int i = DateTime.Now.Year, n = 2008; n <= (i + 1); n++)
                {
                    ddlYear.Items.Add(new ListItem(n.ToString(), n.ToString()));
                };

                if (evaluationId != null)
                {
                    // Setting SelectedValue to a value that is not among the list items throws, so
                    // a stored department, year, review type or status must match an item.
                    // Year.Value also needs a stored year.
                    ddlDepartment.SelectedValue = evaluation.Department.Id.ToString();
                    ddlYear.SelectedValue = evaluation.Year.Value.ToString();
                    ddlReviewType.SelectedValue = evaluation.ReviewType;
                    ddlStatus.SelectedValue = evaluation.Status;

                    LoadForm();
                };
            };
        }

        /// <summary>
        /// Saves without leaving the page, then rebuilds the hidden fields from the saved
        /// evaluation and shows the preview launcher. When the form is invalid, nothing is saved
        /// and the errors are flashed instead.
        /// </summary>
        protected void PreviewFormHandler(object sender, EventArgs e)
        {
            var errors = ValidateForm();

            if (errors.Count == 0)
            {
                SaveForm();

                var evaluationRepository = new EvaluationRepository();
                // The evaluation is refreshed through the repository so that LoadForm serializes
                // the saved state, including the id written into hfFormId, instead of the posted
                // JSON.
                evaluationRepository.Refresh(evaluation);
                // Keeps evaluationStatus in step with what is now stored, for anything later in
                // this request that compares against it.
                evaluationStatus = evaluation.Status;

                LoadForm();
                phPreviewLauncher.Visible = true;
            }
            else
            {
                // Shows the messages from ValidateForm in pnlFlash. The posted builder JSON stays
                // in the hidden fields, so the client keeps its unsaved edits.
                this.FlashErrors(pnlFlash, errors);
            };
        }

        /// <summary>
        /// Same validation and save as the preview, but it then leaves for the evaluation list.
        /// Because of the redirect, nothing after SaveForm touches the hidden fields.
        /// </summary>
        protected void SaveFormHandler(object sender, EventArgs e)
        {
            var errors = ValidateForm();

            if (errors.Count == 0)
            {
                SaveForm();
                Response.Redirect("~/Admin/Evaluations/List.aspx");
            }
            else
            {
                this.FlashErrors(pnlFlash, errors);
            };
        }

        #endregion

        #region Database Methods

        /// <summary>
        /// Writes the builder's starting state. The objects are serialized in Position order, and
        /// the pending-deletions list is reset to an empty JSON array because earlier deletions are
        /// already applied. The last scope id is round-tripped and stored back by SaveForm.
        /// </summary>
        protected void LoadForm()
        {
            hfFormId.Value = evaluation.Id.ToString();
            hfFormObjectsJson.Value = JsonHelper.Serialize(
                evaluation.FormObjects.OrderBy(x => x.Position)
            );
            hfDeletedFormObjectsJson.Value = "[]";
            hfLastFormScopeUniqueId.Value = evaluation.LastFormScopeUniqueId.ToString();
        }

        /// <summary>
        /// Merges the posted builder state into the loaded evaluation. New items arrive with
        /// negative client ids, which are reset to 0 before saving. Deletions are applied after the
        /// updates, and details references are rewired last. Activation runs only after the commit.
        /// </summary>
        private void SaveForm()
        {
            formObjects = FormObjectHelper.DeserializeFromJsonArray(hfFormObjectsJson.Value);
            deletedFormObjects = FormObjectHelper.DeserializeFromJsonArray(hfDeletedFormObjectsJson.Value);
            deletedFormFields = FormFieldHelper.DeserializeFromJsonArray(hfDeletedFormFieldsJson.Value);

            // Maps the temporary negative id of each details object referenced by a
            // CheckboxesObject or DropDownObject to the new object instance, which is filled in
            // during the merge loop. Example: a new ParagraphTextObject with id -3 and a dropdown
            // whose DetailsObject.Id is -3 give key -3 with value null here, then the
            // ParagraphTextObject instance. Two objects naming the same new details id make Add
            // throw ArgumentException.
            var justCreatedObjectDetails = new Dictionary<int, FormObjectBase>();

            foreach (FormObjectBase formObject in formObjects)
            {
                if (formObject is CheckboxesObject)
                {
                    var checkboxesObject = formObject as CheckboxesObject;
                    if ((checkboxesObject.DetailsObject != null) && (checkboxesObject.DetailsObject.Id < 0))
                    {
                        justCreatedObjectDetails.Add(checkboxesObject.DetailsObject.Id, null);
                    };
                }
                else if (formObject is DropDownObject)
                {
                    var dropDownObject = formObject as DropDownObject;
                    if ((dropDownObject.DetailsObject != null) && (dropDownObject.DetailsObject.Id < 0))
                    {
                        justCreatedObjectDetails.Add(dropDownObject.DetailsObject.Id, null);
                    };
                };
            };

            // Nullable .Value throws InvalidOperationException if the hidden field yields no
            // number.
            var lastFormScopeUniqueId = hfLastFormScopeUniqueId.Value.ToNullableInt().Value;
            var keysOfCreatedObjects = new List<int>();

            using (var unitOfWork = UnitOfWork.Start())
            {
                // The core fields come from the dropdowns, which ValidateForm has already checked.
                // The department is set to a Department instance carrying only the selected Id.
                var evaluationRepository = new EvaluationRepository();
                // Update core evaluation stuff
                evaluation.Department = new Department() { Id = ddlDepartment.SelectedValue.ToNullableInt().Value };
                evaluation.Year = ddlYear.SelectedValue.ToNullableInt();
                evaluation.ReviewType = ddlReviewType.SelectedValue;
                evaluation.Status = ddlStatus.SelectedValue;
                evaluation.LastFormScopeUniqueId = lastFormScopeUniqueId;

                var formObjectRepository = new FormObjectRepository();
                var fieldRepository = new FormFieldRepository();

                // Matches each posted object to a persisted one by Id. A posted id that matches no
                // persisted object, such as a negative client id, is treated as a new object.
                foreach (FormObjectBase dirtyObject in formObjects)
                {
                    FormObjectBase existingObject = evaluation.FormObjects.FirstOrDefault(x => x.Id == dirtyObject.Id);

                    // BodyText is HTML-decoded on every save, before it is copied onto an existing
                    // object or the posted object itself is attached.
                    if (dirtyObject is PredefinedTextObject)
                    {
                        (dirtyObject as PredefinedTextObject).Properties.BodyText = HttpUtility.HtmlDecode((dirtyObject as PredefinedTextObject).Properties.BodyText);
                    };

                    // The details reference is copied as posted, so it may still point at a
                    // detached instance with a negative id. The final loop below replaces such
                    // references.
                    if (existingObject != null)
                    {
                        if (dirtyObject is CheckboxesObject)
                        {
                            (existingObject as CheckboxesObject).DetailsObject = (dirtyObject as CheckboxesObject).DetailsObject;
                        }
                        else if (dirtyObject is DropDownObject)
                        {
                            (existingObject as DropDownObject).DetailsObject = (dirtyObject as DropDownObject).DetailsObject;
                        };

                        existingObject.ObjectKey = dirtyObject.ObjectKey;
                        MapObjectProperties(existingObject, dirtyObject);
                        existingObject.Position = dirtyObject.Position;
                    }
                    else
                    {
                        // Only new objects can be targets of a negative details id, so this is
                        // where the dictionary receives the actual instance that will be saved.
                        if (justCreatedObjectDetails.ContainsKey(dirtyObject.Id))
                        {
                            justCreatedObjectDetails[dirtyObject.Id] = dirtyObject;
                        };

                        existingObject = dirtyObject;
                        existingObject.Id = 0; // CRITICAL step: must reset unique ID which was just a client-generated temporary one

                        // Links the new object to the evaluation in both directions before its
                        // fields are handled.
                        existingObject.Evaluation = evaluation;
                        evaluation.FormObjects.Add(existingObject);
                    };

                    // For a new object, dirtyObject and existingObject are the same instance, so
                    // SaveFields updates the posted fields in place.
                    SaveFields(dirtyObject, existingObject);
                };

                // Deleted objects are looked up among the persisted ones, so an id that was never
                // saved, such as one created and removed in the builder, is skipped.
                foreach (FormObjectBase dirtyObject in deletedFormObjects)
                {
                    FormObjectBase deletedFormObject = evaluation.FormObjects.FirstOrDefault(x => x.Id == dirtyObject.Id);

                    if (deletedFormObject != null)
                    {
                        keysOfCreatedObjects.AddRange(GetFieldIds(deletedFormObject));

                        evaluation.FormObjects.Remove(deletedFormObject);
                        formObjectRepository.Delete(deletedFormObject);
                    };
                };

                // Must run after the merge loop, because SaveFields appends checkbox fields that
                // the client removed to deletedFormFields. Ids not found among the evaluation's
                // fields are ignored.
                foreach (IFormField dirtyField in deletedFormFields)
                {
                    var existingField = GetExistingField(dirtyField.Id);

                    if (existingField != null)
                    {
                        // Only checkbox and table parents keep fields in a collection that needs
                        // detaching; the other field kinds are deleted through the repository
                        // only.
                        if (existingField.FormObject is CheckboxesObject)
                            (existingField.FormObject as CheckboxesObject).Fields.Remove(existingField as CheckboxField);
                        else if (existingField.FormObject is TableObject)
                            (existingField.FormObject as TableObject).Fields.Remove(existingField as TextBoxField);

                        keysOfCreatedObjects.Add(existingField.Id);

                        fieldRepository.Delete(existingField);
                    };
                };

                // Update the detail objects of any objects that could have been created just for our form builder during this save event
                foreach (FormObjectBase formObject in evaluation.FormObjects)
                {
                    // Exception for the CheckboxesObject and DropDownObject which can reference detail objects
                    var existingObject = formObject;

                    if (existingObject is CheckboxesObject)
                    {
                        var existingCheckboxesObject = existingObject as CheckboxesObject;

                        if ((existingCheckboxesObject.DetailsObject != null) && (existingCheckboxesObject.DetailsObject.Id < 0))
                        {
                            // The key always exists, since the first pass collected every negative
                            // details id from the same posted objects. The value is null if no
                            // posted object had that id, and the cast also gives null when the
                            // matched object is not a ParagraphTextObject.
                            existingCheckboxesObject.DetailsObject = justCreatedObjectDetails[existingCheckboxesObject.DetailsObject.Id] as ParagraphTextObject;
                        };
                    }
                    else if (existingObject is DropDownObject)
                    {
                        var existingDropDownObject = existingObject as DropDownObject;

                        if ((existingDropDownObject.DetailsObject != null) && (existingDropDownObject.DetailsObject.Id < 0))
                        {
                            existingDropDownObject.DetailsObject = justCreatedObjectDetails[existingDropDownObject.DetailsObject.Id] as ParagraphTextObject;
                        };
                    };
                };

                // All updates, inserts and deletes in this block are committed together; an
                // exception before Commit leaves the unit of work uncommitted.
                evaluationRepository.Save(evaluation);
                unitOfWork.Commit();
            };

            // activate after everything else committed, because this depends on eveything getting committed first
            if ((evaluationStatus != "Active") && (evaluation.Status == "Active"))
            {
                // Fires only on a transition into "Active" during this save. Saving an evaluation
                // that was already Active does not regenerate responses.
                ActivateEvaluation(evaluation);
            };
        }

        /// <summary>
        /// Returns user-facing messages; an empty list means the form may be saved. The duplicate
        /// check runs only when both the department and the year parse.
        /// </summary>
        private List<string> ValidateForm()
        {
            var errors = new List<string>();

            var departmentId = FormValue.ToNullableInt(ddlDepartment.SelectedValue);
            var year = FormValue.ToNullableInt(ddlYear.SelectedValue);
            var reviewType = ddlReviewType.SelectedValue;

            if (departmentId == null)
            {
                errors.Add("You must select a department for this evaluation.");
            };

            if (year == null)
            {
                errors.Add("You must select a year for this evaluation.");
            };

            if (reviewType.IsNullOrEmpty())
            {
                errors.Add("You must select a review type for this evaluation.");
            };

            if ((departmentId != null) && (year != null))
            {
                var repository = new EvaluationRepository();
                var evaluations = repository.EvaluationsForDepartment((int)departmentId);

                foreach (Evaluation evaluation in evaluations)
                {
                    // An evaluation is a duplicate when its department, year and review type all
                    // equal the selected ones.
                    if ((evaluation.Department.Id == departmentId) && (evaluation.Year == year) && (evaluation.ReviewType == reviewType))
                    {
                        // Skips the evaluation being edited, so re-saving it does not conflict
                        // with itself. For a new evaluation (evaluationId null) any match is an
                        // error, and each match adds its own copy of the message.
                        if (!((evaluationId != null) && (evaluation.Id == evaluationId)))
                        {
                            errors.Add("An evaluation already exists for the specified department, year, and review type.  Please edit that evaluation instead of creating a new one.");
                        };
                    };
                };
            };

            return errors;
        }

        /// <summary>
        /// Gives every eligible user in the evaluation's department, with the matching review type,
        /// a "Not Started" response for each required review that has a delegate. It deletes
        /// untouched responses of users who are no longer eligible. Existing responses are kept.
        /// </summary>
        private void ActivateEvaluation(Evaluation evaluation)
        {
            // Iterate through users
            var userRepository = new UserRepository();
            var users = userRepository
                .GetUsersInDepartment(evaluation.Department.Id)
                .Where(u => HasSameReviewType(evaluation, u))
                .ToList();

            var responseRepository = new ResponseRepository();
            // Loaded once before the loop. Responses saved below are not added to this list, but
            // each user is visited once, so no response is created twice.
            var responses = responseRepository.GetResponsesForEvaluation(evaluation.Id);

            var now = DateTime.Now;

            foreach (var user in users)
            {
                // Check to see if the user has a primary response
                var primaryResponse = responses.FirstOrDefault(
                    x => (x.User.Id == user.Id) && (x.ResponseType == "Primary")
                );

                // Check if the user has a secondary response
                var secondaryResponse = responses.FirstOrDefault(
                    x => (x.User.Id == user.Id) && (x.ResponseType == "Secondary")
                );

                // Eligible means the user's role submits responses, the user has no AlterEgo, and
                // both inactive dates are null or later than now. Example: a hospital inactive
                // date earlier than now gives false, while a null hospital date with a later
                // school date gives true.
                var canContinue = false;
                if (RoleSettings.For(user.UserType).WorkflowRights.SubmitsResponse && (user.AlterEgo == null))
                {
                    // Check hospital inactive date
                    if ((user.HospitalInactiveDate == null) || (user.HospitalInactiveDate > now))
                    {
                        // Check medical school inactive date
                        canContinue = (user.MedicalSchoolInactiveDate == null) || (user.MedicalSchoolInactiveDate > now);
                    };
                };

                if (canContinue)
                {
                    // Primary response creation
                    if ((primaryResponse == null) && (user.EvaluationRequired == "Yes") && (user.PrimaryDelegate != null))
                    {
                        var response = new Response();
                        response.Evaluation = evaluation;
                        response.User = user;
                        response.Status = "Not Started";
                        response.ResponseType = "Primary";
                        response.WorkflowPosition = 1;
                        response.WorkflowTask = "Submit";

                        // Titles, organization, names and dates are copied onto the response at
                        // activation, so the response keeps the values as they were at that
                        // moment.
                        response.HospitalTitle = user.FullHospitalTitle;
                        response.MedicalSchoolTitle = user.FullMedicalSchoolTitle;
                        response.Department = (user.Department != null) ? user.Department.Name : string.Empty;

                        // Every chair's first name, and separately every last name, is joined with
                        // "|". Two chairs A B and C D give "A|C" and "B|D"; with no chair, both
                        // are empty.
                        var departmentChairs = userRepository.GetDepartmentChairs(user.Department.Id);
                        response.DepartmentChairFirstName = (departmentChairs.Count > 0) ? string.Join("|", departmentChairs.Select(u => u.FirstName).ToArray()) : string.Empty;
                        response.DepartmentChairLastName = (departmentChairs.Count > 0) ? string.Join("|", departmentChairs.Select(u => u.LastName).ToArray()) : string.Empty;

                        response.Division = (user.PrimaryDivision != null) ? user.PrimaryDivision.Name : string.Empty;

                        // A user without a primary division gets an empty list, so both division
                        // chief fields become empty strings.
                        var divisionChiefs = (user.PrimaryDivision != null) ? userRepository.GetDivisionChiefs(user.PrimaryDivision.Id) : new List<User>();
                        response.DivisionChiefFirstName = (divisionChiefs.Count > 0) ? string.Join("|", divisionChiefs.Select(u => u.FirstName).ToArray()) : string.Empty;
                        response.DivisionChiefLastName = (divisionChiefs.Count > 0) ? string.Join("|", divisionChiefs.Select(u => u.LastName).ToArray()) : string.Empty;

                        response.Subdivision = (user.PrimarySubdivision != null) ? user.PrimarySubdivision.Name : string.Empty;

                        response.DelegateFirstName = (user.PrimaryDelegate != null) ? user.PrimaryDelegate.FirstName : string.Empty;
                        response.DelegateLastName = (user.PrimaryDelegate != null) ? user.PrimaryDelegate.LastName : string.Empty;

                        response.HospitalEffectiveDate = user.HospitalEffectiveDate;
                        response.HospitalInactiveDate = user.HospitalInactiveDate;
                        response.MedicalSchoolEffectiveDate = user.MedicalSchoolEffectiveDate;
                        response.MedicalSchoolInactiveDate = user.MedicalSchoolInactiveDate;

                        response.YearsInRank = user.YearsInRank;

                        responseRepository.Save(response);
                    };

                    // Secondary response creation
                    if ((secondaryResponse == null) && (user.SecondaryEvaluationRequired == "Yes") && (user.SecondaryDelegate != null))
                    {
                        var response = new Response();
                        response.Evaluation = evaluation;
                        response.User = user;
                        response.Status = "Not Started";
                        response.ResponseType = "Secondary";
                        response.WorkflowPosition = 1;
                        response.WorkflowTask = "Submit";

                        response.HospitalTitle = user.FullHospitalTitle;
                        response.MedicalSchoolTitle = user.FullMedicalSchoolTitle;
                        response.Department = (user.Department != null) ? user.Department.Name : string.Empty;

                        var departmentChairs = userRepository.GetDepartmentChairs(user.Department.Id);
                        response.DepartmentChairFirstName = (departmentChairs.Count > 0) ? string.Join("|", departmentChairs.Select(u => u.FirstName).ToArray()) : string.Empty;
                        response.DepartmentChairLastName = (departmentChairs.Count > 0) ? string.Join("|", departmentChairs.Select(u => u.LastName).ToArray()) : string.Empty;

                        response.Division = (user.SecondaryDivision != null) ? user.SecondaryDivision.Name : string.Empty;

                        var divisionChiefs = (user.SecondaryDivision != null) ? userRepository.GetDivisionChiefs(user.SecondaryDivision.Id) : new List<User>();
                        response.DivisionChiefFirstName = (divisionChiefs.Count > 0) ? string.Join("|", divisionChiefs.Select(u => u.FirstName).ToArray()) : string.Empty;
                        response.DivisionChiefLastName = (divisionChiefs.Count > 0) ? string.Join("|", divisionChiefs.Select(u => u.LastName).ToArray()) : string.Empty;

                        response.Subdivision = (user.SecondarySubdivision != null) ? user.SecondarySubdivision.Name : string.Empty;

                        response.DelegateFirstName = (user.SecondaryDelegate != null) ? user.SecondaryDelegate.FirstName : string.Empty;
                        response.DelegateLastName = (user.SecondaryDelegate != null) ? user.SecondaryDelegate.LastName : string.Empty;

                        response.HospitalEffectiveDate = user.HospitalEffectiveDate;
                        response.HospitalInactiveDate = user.HospitalInactiveDate;
                        response.MedicalSchoolEffectiveDate = user.MedicalSchoolEffectiveDate;
                        response.MedicalSchoolInactiveDate = user.MedicalSchoolInactiveDate;

                        response.YearsInRank = user.YearsInRank;

                        responseRepository.Save(response);
                    };
                }
                else
                {
                    // Explicitly removes the primary response if it exists, isn't touched, and the user no longer needs to perform it
                    if ((primaryResponse != null) && (primaryResponse.Status == "Not Started"))
                    {
                        responseRepository.Delete(primaryResponse);
                    };

                    // Explicitly removes the secondary response if it exists, isn't touched, and the user no longer needs to perform it
                    if ((secondaryResponse != null) && (secondaryResponse.Status == "Not Started"))
                    {
                        responseRepository.Delete(secondaryResponse);
                    };
                };
            };
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Replaces the target's Properties with the source's for the first matching concrete type.
        /// The source must be the same type, otherwise the cast gives null and dereferencing it
        /// throws. A target type not listed is left unchanged.
        /// </summary>
        private void MapObjectProperties(FormObjectBase target, FormObjectBase source)
        {
            if (target is SingleLineTextObject)
                (target as SingleLineTextObject).Properties = (source as SingleLineTextObject).Properties;
            else if (target is EmailAddressObject)
                (target as EmailAddressObject).Properties = (source as EmailAddressObject).Properties;
            else if (target is ParagraphTextObject)
                (target as ParagraphTextObject).Properties = (source as ParagraphTextObject).Properties;
            else if (target is DropDownObject)
                (target as DropDownObject).Properties = (source as DropDownObject).Properties;
            else if (target is FileUploadObject)
                (target as FileUploadObject).Properties = (source as FileUploadObject).Properties;
            else if (target is PredefinedTextObject)
                (target as PredefinedTextObject).Properties = (source as PredefinedTextObject).Properties;
            else if (target is LineBreakObject)
                (target as LineBreakObject).Properties = (source as LineBreakObject).Properties;
            else if (target is SeparatorObject)
                (target as SeparatorObject).Properties = (source as SeparatorObject).Properties;
            else if (target is CheckedParagraphObject)
                (target as CheckedParagraphObject).Properties = (source as CheckedParagraphObject).Properties;
            else if (target is CheckboxesObject)
                (target as CheckboxesObject).Properties = (source as CheckboxesObject).Properties;
            else if (target is TableObject)
                (target as TableObject).Properties = (source as TableObject).Properties;
            else if (target is FileDownloadObject)
                (target as FileDownloadObject).Properties = (source as FileDownloadObject).Properties;
        }

        /// <summary>
        /// Field counterpart of MapObjectProperties: the first matching field type gets the
        /// source's Properties, and the source must be the same type.
        /// </summary>
        private void MapFieldProperties(IFormField target, IFormField source)
        {
            if (target is TextBoxField)
                (target as TextBoxField).Properties = (source as TextBoxField).Properties;
            else if (target is TextAreaField)
                (target as TextAreaField).Properties = (source as TextAreaField).Properties;
            else if (target is FileUploadField)
                (target as FileUploadField).Properties = (source as FileUploadField).Properties;
            else if (target is DropDownField)
                (target as DropDownField).Properties = (source as DropDownField).Properties;
            else if (target is CheckboxField)
                (target as CheckboxField).Properties = (source as CheckboxField).Properties;
        }

        /// <summary>
        /// Copies posted field data onto the saved object's fields for four shapes: single-field
        /// objects, CheckedParagraphObject with its two fields, CheckboxesObject with a field list,
        /// and TableObject with a cell list. A negative id becomes 0 so the field is inserted as
        /// new; any other id is kept.
        /// </summary>
        private void SaveFields(FormObjectBase dirtyObject, FormObjectBase formObject)
        {
            if (formObject is ISingleFieldFormObject)
            {
                IFormField dirtyField = null;
                IFormField existingField = null;

                if (formObject is SingleLineTextObject)
                {
                    existingField = (formObject as SingleLineTextObject).Field;
                    dirtyField = (dirtyObject as SingleLineTextObject).Field;
                }
                else if (formObject is EmailAddressObject)
                {
                    existingField = (formObject as EmailAddressObject).Field;
                    dirtyField = (dirtyObject as EmailAddressObject).Field;
                }
                else if (formObject is ParagraphTextObject)
                {
                    existingField = (formObject as ParagraphTextObject).Field;
                    dirtyField = (dirtyObject as ParagraphTextObject).Field;
                }
                else if (formObject is DropDownObject)
                {
                    existingField = (formObject as DropDownObject).Field;
                    dirtyField = (dirtyObject as DropDownObject).Field;

                    // Dropdown choices are merged by Id. A matched choice takes the posted text,
                    // position and active flag, and an unmatched posted choice is added with Id 0.
                    foreach (Choice dirtyChoice in (dirtyField as DropDownField).Choices)
                    {
                        Choice existingChoice = (existingField as DropDownField).Choices.FirstOrDefault(x => x.Id == dirtyChoice.Id);

                        if (existingChoice != null)
                        {
                            // For a new dropdown both sides are the same instance, so every choice
                            // matches itself and a temporary id such as -2 becomes 0 here.
                            existingChoice.Id = existingChoice.Id < 0 ? 0 : existingChoice.Id;
                            existingChoice.Field = (FormFieldBase)existingField;

                            existingChoice.Text = dirtyChoice.Text;
                            existingChoice.Position = dirtyChoice.Position;
                            existingChoice.Active = dirtyChoice.Active;
                        }
                        else
                        {
                            existingChoice = dirtyChoice;
                            existingChoice.Id = 0;
                            existingChoice.Field = (FormFieldBase)existingField;

                            (existingField as DropDownField).Choices.Add(existingChoice);
                        };
                    };
                }
                else if (formObject is FileUploadObject)
                {
                    existingField = (formObject as FileUploadObject).Field;
                    dirtyField = (dirtyObject as FileUploadObject).Field;
                };

                // For a new object, existingField is the posted field, so this turns its temporary
                // negative id into 0.
                existingField.Id = existingField.Id < 0 ? 0 : existingField.Id;
                existingField.FormObject = formObject;

                existingField.Key = dirtyField.Key;
                existingField.Name = dirtyField.Name;
                MapFieldProperties(existingField, dirtyField);
                existingField.Position = dirtyField.Position;
            }
            else if (formObject is CheckedParagraphObject)
            {
                // For the checkbox
                var existingCheckboxField = (formObject as CheckedParagraphObject).Checkbox;
                var dirtyCheckboxField = (dirtyObject as CheckedParagraphObject).Checkbox;

                existingCheckboxField.Id = existingCheckboxField.Id < 0 ? 0 : existingCheckboxField.Id;
                existingCheckboxField.FormObject = formObject;
                existingCheckboxField.Key = dirtyCheckboxField.Key;
                existingCheckboxField.Name = dirtyCheckboxField.Name;
                MapFieldProperties(existingCheckboxField, dirtyCheckboxField);
                existingCheckboxField.Position = dirtyCheckboxField.Position;

                // For the textarea
                var existingTextAreaField = (formObject as CheckedParagraphObject).TextArea;
                var dirtyTextAreaField = (dirtyObject as CheckedParagraphObject).TextArea;

                existingTextAreaField.Id = existingTextAreaField.Id < 0 ? 0 : existingTextAreaField.Id;
                existingTextAreaField.FormObject = formObject;
                existingTextAreaField.Key = dirtyTextAreaField.Key;
                existingTextAreaField.Name = dirtyTextAreaField.Name;
                MapFieldProperties(existingTextAreaField, dirtyTextAreaField);
                existingTextAreaField.Position = dirtyTextAreaField.Position;
            }
            else if (formObject is CheckboxesObject)
            {
                // Each posted checkbox is matched by Id. A match is updated, and an unmatched one
                // is attached as a new field with Id 0.
                foreach (CheckboxField dirtyField in (dirtyObject as CheckboxesObject).Fields)
                {
                    CheckboxField existingField = (formObject as CheckboxesObject).Fields.FirstOrDefault(x => x.Id == dirtyField.Id);

                    if (existingField != null)
                    {
                        existingField.Id = existingField.Id < 0 ? 0 : existingField.Id;
                        existingField.FormObject = formObject;
                        existingField.Key = dirtyField.Key;
                        existingField.Name = dirtyField.Name;
                        existingField.Properties = dirtyField.Properties;
                        existingField.Position = dirtyField.Position;
                    }
                    else
                    {
                        existingField = dirtyField;
                        existingField.Id = 0; // CRITICAL step: must reset unique ID which was just a client-generated temporary one
                        existingField.FormObject = formObject;

                        (formObject as CheckboxesObject).Fields.Add(existingField);
                    };
                };

                // Now take care of deleted fields
                foreach (CheckboxField field in (formObject as CheckboxesObject).Fields)
                {
                    // A persisted checkbox missing from the posted list is queued in
                    // deletedFormFields; SaveForm deletes it after this merge loop.
                    CheckboxField deletedField = (dirtyObject as CheckboxesObject).Fields.FirstOrDefault(x => x.Id == field.Id);

                    if (deletedField == null)
                    {
                        deletedFormFields.Add(field);
                    };
                };
            }
            else if (formObject is TableObject)
            {
                // Table cells are matched by Id, and an unmatched posted cell is appended. Cells
                // leave a table only through the posted deleted-fields list.
                foreach (TextBoxField dirtyField in (dirtyObject as TableObject).Fields)
                {
                    TextBoxField existingField = (formObject as TableObject).Fields.FirstOrDefault(x => x.Id == dirtyField.Id);
                    if (existingField == null)
                    {
                        existingField = dirtyField; // a cell added to a saved table: its temporary ID is reset below
                        (formObject as TableObject).Fields.Add(existingField);
                    };
                    existingField.Id = existingField.Id < 0 ? 0 : existingField.Id;
                    existingField.FormObject = formObject;

                    existingField.Key = dirtyField.Key;
                    existingField.Name = dirtyField.Name;
                    existingField.Properties = dirtyField.Properties;
                    existingField.Position = dirtyField.Position;
                };
            };
        }

        /// <summary>
        /// Lists the ids of an object's fields: one id for single-field objects, two for
        /// CheckedParagraphObject, and all ids for checkbox and table objects. Other object types
        /// give an empty list.
        /// </summary>
        private List<int> GetFieldIds(FormObjectBase formObject)
        {
            var results = new List<int>();

            if (formObject is SingleLineTextObject)
            {
                results.Add((formObject as SingleLineTextObject).Field.Id);
            }
            else if (formObject is EmailAddressObject)
            {
                results.Add((formObject as EmailAddressObject).Field.Id);
            }
            else if (formObject is ParagraphTextObject)
            {
                results.Add((formObject as ParagraphTextObject).Field.Id);
            }
            else if (formObject is DropDownObject)
            {
                results.Add((formObject as DropDownObject).Field.Id);
            }
            else if (formObject is FileUploadObject)
            {
                results.Add((formObject as FileUploadObject).Field.Id);
            }
            else if (formObject is CheckedParagraphObject)
            {
                results.Add((formObject as CheckedParagraphObject).Checkbox.Id);
                results.Add((formObject as CheckedParagraphObject).TextArea.Id);
            }
            else if (formObject is CheckboxesObject)
            {
                results = (formObject as CheckboxesObject).Fields.Select(x => x.Id).ToList();
            }
            else if (formObject is TableObject)
            {
                results = (formObject as TableObject).Fields.Select(x => x.Id).ToList();
            };

            return results;
        }

        /// <summary>
        /// Searches the evaluation's objects in order and returns the first field with this id, or
        /// null. Only the field-holding object types listed here are searched.
        /// </summary>
        private FormFieldBase GetExistingField(int fieldId)
        {
            foreach (var formObject in evaluation.FormObjects)
            {
                if (formObject is SingleLineTextObject)
                {
                    if ((formObject as SingleLineTextObject).Field.Id == fieldId)
                        return (formObject as SingleLineTextObject).Field;
                }
                else if (formObject is EmailAddressObject)
                {
                    if ((formObject as EmailAddressObject).Field.Id == fieldId)
                        return (formObject as EmailAddressObject).Field;
                }
                else if (formObject is ParagraphTextObject)
                {
                    if ((formObject as ParagraphTextObject).Field.Id == fieldId)
                        return (formObject as ParagraphTextObject).Field;
                }
                else if (formObject is DropDownObject)
                {
                    if ((formObject as DropDownObject).Field.Id == fieldId)
                        return (formObject as DropDownObject).Field;
                }
                else if (formObject is FileUploadObject)
                {
                    if ((formObject as FileUploadObject).Field.Id == fieldId)
                        return (formObject as FileUploadObject).Field;
                }
                else if (formObject is CheckedParagraphObject)
                {
                    if ((formObject as CheckedParagraphObject).Checkbox.Id == fieldId)
                        return (formObject as CheckedParagraphObject).Checkbox;

                    if ((formObject as CheckedParagraphObject).TextArea.Id == fieldId)
                        return (formObject as CheckedParagraphObject).TextArea;
                }
                else if (formObject is CheckboxesObject)
                {
                    foreach (CheckboxField field in (formObject as CheckboxesObject).Fields)
                    {
                        if (field.Id == fieldId)
                        {
                            return field;
                        };
                    };
                }
                else if (formObject is TableObject)
                {
                    foreach (TextBoxField field in (formObject as TableObject).Fields)
                    {
                        if (field.Id == fieldId)
                        {
                            return field;
                        };
                    };
                };
            };

            return null;
        }

        /// <summary>
        /// "Full" matches users whose AbbreviatedReview is false, and "Abbreviated" matches those
        /// whose AbbreviatedReview is true. Any other review type matches no user, so activation
        /// then creates no responses.
        /// </summary>
        private bool HasSameReviewType(Evaluation evaluation, User user)
        {
            if ((evaluation.ReviewType == "Full") && !user.AbbreviatedReview)
            {
                return true;
            }
            else if ((evaluation.ReviewType == "Abbreviated") && user.AbbreviatedReview)
            {
                return true;
            };

            return false;
        }

        #endregion
    }
}
