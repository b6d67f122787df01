/*
 * Lets the logged-in owner of an evaluation response edit it, save it, auto-save it and submit it
 * to the next workflow step. OnInit loads the response named by the query string, checks ownership
 * and workflow state, and rebuilds one user control per form object. OnLoad either sets the
 * client-side hidden fields or, for an auto-save post, saves and answers with JSON only.
 * SaveResponse rebuilds the response values from those controls, audits each stage, puts back rich
 * text that came back blank, and stores any CV upload. The auto-populate buttons copy values from
 * an earlier-year or primary response into this one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SelfEvaluation.Configuration;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Dto;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Entities.FormObjects;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Forms.Partials;
using SelfEvaluation.Helpers;
using SelfEvaluation.Plugins;
using HtmlAgilityPack;

namespace SelfEvaluation
{
    public partial class EditResponse : Page
    {
        /// <summary>
        /// Loaded in OnInit and used by every later step; it stays null when no numeric responseId
        /// is given, and OnLoad then does nothing.
        /// </summary>
        private Response response = null;
        private User currentUser = null;
        /// <summary>
        /// Value of the posted "action" field; "SaveValues" marks a client auto-save request, which
        /// changes both the response OnLoad sends and the audit action name.
        /// </summary>
        private string formAction = null;

        /// <summary>
        /// Dynamic form controls are built here rather than in Load so they exist before posted
        /// values are bound to them on postback.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            currentUser = UserSession.Current.LoginUser;

            if (currentUser == null)
            {
                // Sends the current path as the redirect parameter so login can return here.
                Response.Redirect(String.Format("~/Login.aspx?redirect={0}", Request.Url.PathAndQuery));
            }
            
            formAction = Request.Form["action"];
            
            if (Request.QueryString["responseId"].ToNullableInt() != null)
            {
                ResponseRepository repo = new ResponseRepository();
                response = repo.GetById(Request.QueryString["responseId"].ToNullableInt().Value);

                // Only the owner may edit; anyone else gets the error panel and the form stays
                // hidden.
                if (response.User.Id == UserSession.Current.LoginUser.Id)
                {
                    // Editing is allowed only in the "Submit" and "Revise" workflow tasks; any
                    // other task means the response has moved on to review.
                    if (response.WorkflowTask == "Submit" || response.WorkflowTask == "Revise")
                    {
                        PopulateControls();
                    }
                    else
                    {
                        Literal ltlInfo = new Literal();
                        ltlInfo.Text = "Your evaluation cannot be edited futher because it has been submitted for review.";
                        phErrorText.Controls.Add(ltlInfo);

                        phControls.Visible = false;
                        phErrors.Visible = true;
                    }
                }
                else
                {
                    Literal ltlInfo = new Literal();
                    ltlInfo.Text = "This is not your evaluation, so you cannot edit it.  To comment on or assess another users evaluation, go to your queue and select the view option for that evaluation.";
                    phErrorText.Controls.Add(ltlInfo);

                    phControls.Visible = false;
                    phErrors.Visible = true;
                }

                // The auto-populate window is offered only on the first, non-postback request for
                // a response still "Not Started".
                if (response.Status != "Not Started" || Page.IsPostBack) rwAutoPopulate.Visible = false;
                // Copying from the primary response only makes sense for a "Secondary" response.
                if (response.ResponseType != "Secondary") btnUsePrimary.Visible = false;
            }
            else
            {
                Literal ltlInfo = new Literal();
                ltlInfo.Text = "No response id specified, so there is nothing to display.";
                phErrorText.Controls.Add(ltlInfo);

                phControls.Visible = false;
                phErrors.Visible = true;
            }
        }

        /// <summary>
        /// On an ordinary request this fills the hidden fields with JSON copies of the response and
        /// user for client script; on an auto-save post it writes only the JSON result and ends the
        /// response, so no page HTML is rendered.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (response == null) return;

            hfResponseId.Value = response.Id.ToString();
            hfResponse.Value = JsonHelper.Serialize(new ResponseDto(response));
            hfUser.Value = JsonHelper.Serialize(new UserDto(currentUser));
            

            if (formAction == "SaveValues")
            {
                JsonResponse jr = new JsonResponse();

                try
                {
                    // Any exception, including the CV upload error SaveResponse rethrows after
                    // saving, becomes an "error" status carrying its message.
                    SaveResponse();
                    jr.Status = "ok";
                    jr.Message = "Response saved successfully";
                }
                catch (Exception ex)
                {
                    jr.Status = "error";
                    jr.Message = ex.Message;
                }

                Response.Write(JsonHelper.Serialize(jr));
                Response.End();
            }
        }

        protected void btnUseLastYear_Click(object sender, EventArgs e)
        {
            ResponseRepository repo = new ResponseRepository();
            // Sorting by year descending means FirstOrDefault below picks the latest earlier year:
            // with same-type responses from years N-1 and N-3 and the current one in N, it takes
            // N-1.
            List<Response> responses = repo.GetResponsesForUser(response.User.Id).OrderByDescending(x => x.Evaluation.Year).ThenBy(x => x.ResponseType).ToList();
            Response sourceResponse = responses.FirstOrDefault(x => x.ResponseType == response.ResponseType && x.Evaluation.Year < response.Evaluation.Year);
            
            if (sourceResponse != null)
            {
                AutoPopulateResponseValues(sourceResponse, response);
            }

            // Rebuilds the form so the controls show the newly copied values.
            PopulateControls();
        }

        protected void btnUsePrimary_Click(object sender, EventArgs e)
        {
            ResponseRepository repo = new ResponseRepository();
            List<Response> responses = repo.GetResponsesForUser(response.User.Id);
            // Looks for the same user's "Primary" response in the current evaluation's year.
            Response sourceResponse = responses.FirstOrDefault(x => x.ResponseType == "Primary" && response.Evaluation.Year == x.Evaluation.Year);

            if (sourceResponse != null)
            {
                AutoPopulateResponseValues(sourceResponse, response);
            }

            PopulateControls();
        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            SaveResponse();
        }

        protected void btnSaveAndClose_Click(object sender, EventArgs e)
        {
            SaveResponse();
            // Skipped if SaveResponse throws, so the user stays on the page.
            Response.Redirect("~/FacultyProfile.aspx");
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            // Values are saved before the workflow advances, so what moves to the next step is
            // what was just entered.
            SaveResponse();

            IWorkflowPlugin workflowPlugin = PluginLoader.GetWorkflowPlugin();
            workflowPlugin.MoveToNextStep(response, currentUser.AliasOrSelf);

            Response.Redirect("~/FacultyProfile.aspx");
        }

        /// <summary>
        /// Builds the edit form from the evaluation's form objects and fills each control with this
        /// response's stored values, then sets the CV link, comment permissions and submit button
        /// text.
        /// </summary>
        private void PopulateControls()
        {
            
            EvaluationRepository evalRepo = new EvaluationRepository();
            // Reloads the evaluation by id so its form objects are available.
            Evaluation evaluation = evalRepo.GetById(response.Evaluation.Id);
            
            ltrPageTitle.Text = Page.EvaluationTitle(evaluation.Year);

            // Cleared so a second call, after auto-populate, does not add the controls twice.
            phFormObjects.Controls.Clear();
            
            foreach (IFormObject formObject in evaluation.FormObjects.OrderBy(x => x.Position))
            {
                System.Type objType = FormObjectHelper.GetFormObjectTypeFromString(formObject.ObjectType);
                // The view control path comes from the object type with "Object" removed, e.g.
                // "DropDownObject" loads "~/Admin/Evaluations/Partials/DropDownView.ascx".
                Control control = LoadControl(String.Format("~/Admin/Evaluations/Partials/{0}View.ascx", formObject.ObjectType.Replace("Object", "")));

                ((IFormObjectView)control).Mode = FormObjectMode.Edit;
                ((IFormObjectView)control).SetFormObject(formObject);

                // A single-field object gets the first value stored for that object; a
                // multiple-field object gets all of them.
                if (formObject is ISingleFieldFormObject)
                {
                    ((SingleFieldFormObjectViewBase)control).SubmittedValue = response.ResponseValues.FirstOrDefault(x => x.Object.Id == formObject.Id);
                }
                else if (formObject is IMultipleFieldFormObject)
                {
                    ((MultipleFieldFormObjectViewBase)control).SubmittedValues = response.ResponseValues.Where(x => x.Object.Id == formObject.Id).ToList();
                }

                phFormObjects.Controls.Add(control);
            }

            if (String.IsNullOrEmpty(response.CvFileName))
            {
                phNoCurriculumVitaeTop.Visible = true;
                hlCurriculumVitae.Visible = false;
            }
            else
            {
                phNoCurriculumVitaeTop.Visible = false;

                // With a CV file name set, the file store plugin supplies the link URL.
                IFileStore fileStore = PluginLoader.GetFileStorePlugin();
                UploadedFileInfo fileInfo = fileStore.GetCurriculumVitaeFileInfo(response);

                hlCurriculumVitae.NavigateUrl = fileInfo.Url;
                hlCurriculumVitae.Visible = true;
            }

            IPrivilegeManager privilegeManager = PluginLoader.GetPrivilegeManagerPlugin();
            // The privilege check uses AliasOrSelf, so the rights of the user's alias apply when
            // there is one.
            ResponsePrivileges priv = privilegeManager.GetUserPrivilegesForResponse(currentUser.AliasOrSelf, response);

            downwardComments.CanComment = priv.Has(ResponsePrivilege.CommentDownward);
            downwardComments.CanViewComments = priv.Has(ResponsePrivilege.ViewDownwardComments);
            downwardComments.Response = response;
            downwardComments.CurrentUser = currentUser;
            downwardComments.Direction = CommentDirection.Down;
            
            IWorkflowPlugin workflowPlugin = PluginLoader.GetWorkflowPlugin();
            // The workflow plugin decides the submit button's wording; top and bottom buttons
            // share it.
            btnSubmitTop.Text = workflowPlugin.GetNextStepButtonText(response, currentUser.AliasOrSelf);
            btnSubmitBottom.Text = btnSubmitTop.Text;
        }

        /// <summary>
        /// Replaces all response values with what the controls parse from the post; file upload
        /// controls save their file under the response id and store the returned file name as the
        /// value.
        /// </summary>
        private void ParseValues()
        {
            response.ResponseValues.Clear();

            foreach (IFormObjectView ctrl in phFormObjects.Controls)
            {
                if (ctrl is SingleFieldFormObjectViewBase)
                {
                    ResponseValue submittedValue = ((SingleFieldFormObjectViewBase)ctrl).ParseSubmittedValue();
                    if (ctrl is FileUploadView)
                    {
                        string saveFilename = ((FileUploadView)ctrl).SaveUploadedFile(response.Id);
                        if (!String.IsNullOrEmpty(saveFilename) && submittedValue != null)
                        {
                            submittedValue.StringValue = saveFilename;
                        }
                    }
                    response.AddResponseValue(submittedValue);
                }
                else if (ctrl is MultipleFieldFormObjectViewBase)
                {
                    List<ResponseValue> submittedValues = ((MultipleFieldFormObjectViewBase)ctrl).ParseSubmittedValues();
                    foreach (ResponseValue submittedValue in submittedValues)
                    {
                        response.AddResponseValue(submittedValue);
                    }
                }
            }
        }

        /// <summary>
        /// Records the raw post, marks the response in progress, saves any pending comment, then
        /// rebuilds values from the controls. An empty result is audited and the method returns
        /// before the repository save. Otherwise it audits, restores blanked rich text, tries the
        /// CV upload, saves the response, and only then rethrows a CV upload failure, so the
        /// entered values are kept even when the CV fails.
        /// </summary>
        private void SaveResponse()
        {
            // Done first so the posted data is on record even if a later step throws.
            SaveRawFormValues();

            if (response.Status == "Not Started")
            {
                response.Status = "In Progress";
            }

            // Records that an auto-save has happened; GetShownAutoSaveMessage passes this flag to
            // the page.
            if (formAction == "SaveValues")
            {
                response.ShownAutoSaveMessage = true;
            }

            //Save any unsaved comment
            if (downwardComments.HasUnsavedComment)
            {
                downwardComments.Save();
            }


            // run the form and collect the incoming values
            // if the form for some reason lost some rich text, restore the values and save the restored
            // values back to the response

            List<ResponseValue> existingValues = response.ResponseValues.Select(rv => rv).ToList();
            // The snapshot taken just above is the only copy of the previous values used by
            // FormLostValues and RestoreLostValues.
            response.ResponseValues.Clear();

            foreach (IFormObjectView ctrl in phFormObjects.Controls)
            {
                if (ctrl is SingleFieldFormObjectViewBase)
                {
                    ResponseValue submittedValue = ((SingleFieldFormObjectViewBase)ctrl).ParseSubmittedValue();
                    if (ctrl is FileUploadView)
                    {
                        // A non-empty saved file name replaces the parsed value's string, but only
                        // when the control produced a value.
                        string saveFilename = ((FileUploadView)ctrl).SaveUploadedFile(response.Id);
                        if (!String.IsNullOrEmpty(saveFilename) && submittedValue != null)
                        {
                            submittedValue.StringValue = saveFilename;
                        }
                    }
                    response.AddResponseValue(submittedValue);
                }
                else if (ctrl is MultipleFieldFormObjectViewBase)
                {
                    List<ResponseValue> submittedValues = ((MultipleFieldFormObjectViewBase)ctrl).ParseSubmittedValues();
                    foreach (ResponseValue submittedValue in submittedValues)
                    {
                        response.AddResponseValue(submittedValue);
                    }
                }
            }

            // Returning here leaves the stored values untouched when the form yields nothing.
            if (response.ResponseValues.Count == 0)
            {
                this.SaveAuditEntry("PreventClearingValues");
                return;
            }

            // Audits the values as posted, before any restore, so the two entries can be compared.
            this.SaveAuditEntry();

            if (this.FormLostValues(existingValues))
            {
                this.RestoreLostValues(existingValues);
                this.SaveAuditEntry("RestoreResponseValues");
            }

            // A CV upload error is held back until the response itself has been saved.
            bool hasErrors = false;
            Exception cvSaveException = null;
            //If any curriculum vitae to upload, save it first if all good, and save file properties
            if (fuCurriculumVitae.HasFile)
            {
                try
                {
                    IFileStore fileStore = PluginLoader.GetFileStorePlugin();
                    UploadedFileInfo info = fileStore.SaveCurriculumVitae(response, fuCurriculumVitae.FileName, fuCurriculumVitae.FileContent);
                }
                catch (Exception ex)
                {
                    hasErrors = true;
                    cvSaveException = new Exception("Error while saving Curriculum Vitae. Please contact the system administrator.", ex);
                }
            }

            using (UnitOfWork unitOfWork = UnitOfWork.Start())
            {
                ResponseRepository responseRepo = new ResponseRepository();
                responseRepo.Save(response);
                unitOfWork.Commit();
            }

            if (hasErrors)
            {
                throw cvSaveException;
            }
        }

        private void SaveRawFormValues()
        {
            // Each posted form key and its value go into the audit data; a key posted more than
            // once gives its values joined by commas, as the form collection returns them.
            AuditEntry entry = new AuditEntry();
            entry.User = this.currentUser;
            entry.Action = "RawFormValues";
            entry.Timestamp = DateTime.Now;
            Dictionary<string, object> data = new Dictionary<string, object>();
            foreach (string key in Request.Form.Keys)
            {
                data.Add(key, Request.Form[key]);
            }
            entry.Data = data;

            EntityRepository<AuditEntry> repo = new EntityRepository<AuditEntry>();
            repo.Save(entry);
        }

        /// <summary>
        /// Audit actions are "AutoSaveResponse" for a client auto-save and "SaveResponse" for any
        /// button save.
        /// </summary>
        private void SaveAuditEntry()
        {
            if (this.formAction == "SaveValues")
                SaveAuditEntry("AutoSaveResponse");
            else
                SaveAuditEntry("SaveResponse");
        }

        private void SaveAuditEntry(String action)
        {
            AuditEntry entry = new AuditEntry();
            entry.User = this.currentUser;
            entry.Action = action;
            entry.Timestamp = DateTime.Now;
            // The audit data is the response's own AuditData snapshot at the moment of the call.
            entry.Data = response.AuditData();

            EntityRepository<AuditEntry> repo = new EntityRepository<AuditEntry>();
            repo.Save(entry);
        }

        /// <summary>
        /// Replaces the destination's values with copies of the source's, matching form objects by
        /// both ObjectKey and ObjectType; source objects with no match are skipped. Fields and
        /// dropdown choices are mapped into the destination's form, and string values pass through
        /// CleanHtml. Nothing here calls a save, so the copied values are stored only when the user
        /// next saves.
        /// </summary>
        protected void AutoPopulateResponseValues(Response source, Response destination)
        {
            EvaluationRepository evalRepo = new EvaluationRepository();
            Evaluation sourceEval = evalRepo.GetById(source.Evaluation.Id);
            Evaluation destinationEval = evalRepo.GetById(destination.Evaluation.Id);

            using (UnitOfWork.Start())
            {
                ResponseRepository responseRepo = new ResponseRepository();

                // Cleared before copying, so any existing destination values are dropped even if
                // no object matches.
                destination.ResponseValues.Clear();

                foreach (FormObjectBase sourceObject in sourceEval.FormObjects)
                {
                    FormObjectBase destinationObject = destinationEval.FormObjects.FirstOrDefault(x => x.ObjectKey == sourceObject.ObjectKey && x.ObjectType == sourceObject.ObjectType);
                    if (destinationObject != null)
                    {
                        List<ResponseValue> sourceValues = source.ResponseValues.Where(x => x.Object.Id == sourceObject.Id).ToList();
                        foreach (ResponseValue sourceValue in sourceValues)
                        {
                            ResponseValue destinationValue = new ResponseValue();
                            destinationValue.Evaluation = destination.Evaluation;
                            destinationValue.Response = destination;
                            destinationValue.Object = destinationObject;
                            // The mapped field or choice can be null when no matching label,
                            // position or choice text exists in the destination.
                            destinationValue.Field = this.MapFieldFromPreviousYear(sourceValue, sourceObject, destinationObject);
                            destinationValue.IntValue = sourceValue.IntValue;
                            destinationValue.Choice = this.MapChoiceFromPreviousYear(sourceValue, sourceObject, destinationObject);
                            destinationValue.StringValue = sourceValue.StringValue.CleanHtml();
                            destinationValue.BoolValue = sourceValue.BoolValue;
                            destinationValue.DateTimeValue = sourceValue.DateTimeValue;
                            destination.AddResponseValue(destinationValue);
                        }
                    }
                }
            }
        }

        protected int GetAutoSaveInterval()
        {
            return SystemSettings.Current.AutoSaveInterval;
        }

        /// <summary>
        /// Bool.ToString gives "True" or "False"; lowering the case turns it into a JavaScript
        /// literal.
        /// </summary>
        protected string GetShownAutoSaveMessage()
        {
            return response.ShownAutoSaveMessage.ToString().ToLower();
        }

        /// <summary>
        /// Finds the destination field that matches the source value's field, based on the object
        /// kind: checkboxes by label text, checked paragraphs by field kind, tables by position,
        /// and single-field objects by their one field; any other pair gives null.
        /// </summary>
        private FormFieldBase MapFieldFromPreviousYear(ResponseValue sourceValue, FormObjectBase sourceObject, FormObjectBase destinationObject)
        {
            if (sourceObject is CheckboxesObject && destinationObject is CheckboxesObject)
            {
                // A checkbox whose label text changed between the two forms gets no matching
                // field.
                return (destinationObject as CheckboxesObject).Fields.FirstOrDefault(x => x.Properties.LabelText == (sourceValue.Field as CheckboxField).Properties.LabelText);
            }
            else if (sourceObject is CheckedParagraphObject && destinationObject is CheckedParagraphObject)
            {
                if (sourceValue.Field is CheckboxField)
                    return (destinationObject as CheckedParagraphObject).Fields.FirstOrDefault(x => x is CheckboxField);
                else
                    return (destinationObject as CheckedParagraphObject).Fields.FirstOrDefault(x => x is TextAreaField);
            }
            else if (sourceObject is DropDownObject && destinationObject is DropDownObject)
            {
                return (destinationObject as DropDownObject).Field;
            }
            else if (sourceObject is EmailAddressObject && destinationObject is EmailAddressObject)
            {
                return (destinationObject as EmailAddressObject).Field;
            }
            else if (sourceObject is FileUploadObject && destinationObject is FileUploadObject)
            {
                return (destinationObject as FileUploadObject).Field;
            }
            else if (sourceObject is ParagraphTextObject && destinationObject is ParagraphTextObject)
            {
                return (destinationObject as ParagraphTextObject).Field;
            }
            else if (sourceObject is SingleLineTextObject && destinationObject is SingleLineTextObject)
            {
                return (destinationObject as SingleLineTextObject).Field;
            }
            else if (sourceObject is TableObject && destinationObject is TableObject)
            {
                return (destinationObject as TableObject).Fields.FirstOrDefault(x => x.Position == sourceValue.Field.Position);
            }

            return null;
        }

        /// <summary>
        /// Only dropdowns carry choices; the choice is matched by its text, so a renamed choice
        /// maps to null.
        /// </summary>
        private Choice MapChoiceFromPreviousYear(ResponseValue sourceValue, FormObjectBase sourceObject, FormObjectBase destinationObject)
        {
            if (sourceObject is DropDownObject && destinationObject is DropDownObject)
            {
                DropDownField destinationField = (destinationObject as DropDownObject).Field;
                Choice destinationChoice = destinationField.Choices.FirstOrDefault(x => x.Text == sourceValue.Choice.Text);
                return destinationChoice;
            }

            return null;
        }
        
        /// <summary>
        /// Compares visible text of each text area, old against new, with tags dropped by joining
        /// all HTML text nodes. Fields that had text and now have none add to newValueCount; fields
        /// that have text in both add to updatedValueCount. It returns true only if some text area
        /// went blank and none kept text: old "a", "b", "" and new all blank give 2 and 0, so true;
        /// if one new value is still "b", the counts are 1 and 1, so false.
        /// </summary>
        private bool FormLostValues(List<ResponseValue> existingValues)
        {
            HtmlDocument doc = new HtmlDocument();
            HtmlNodeCollection nodes = null;
            int newValueCount = 0;
            int updatedValueCount = 0;

            foreach(ResponseValue newValue in this.response.ResponseValues)
            {
                if (newValue.Field.FieldType == "TextAreaField")
                {
                    String newText = String.Empty;
                    // Markup with no text, such as "<p></p>", leaves newText empty, the same as a
                    // null value.
                    if (newValue.StringValue.IsNotNullOrEmpty())
                    {
                        doc.LoadHtml(newValue.StringValue);
                        nodes = doc.DocumentNode.SelectNodes("//text()");
                        if (nodes != null)
                        {
                            foreach (HtmlNode node in nodes)
                            {
                                newText += node.InnerText;
                            }
                        }
                    }

                    // The old value is matched by field id; a field with no old value counts as
                    // having had no text.
                    ResponseValue existingValue = existingValues.FirstOrDefault(rv => rv.Field.Id == newValue.Field.Id);
                    String oldText = String.Empty;
                    if (existingValue != null && existingValue.StringValue.IsNotNullOrEmpty())
                    {
                        doc.LoadHtml(existingValue.StringValue);
                        nodes = doc.DocumentNode.SelectNodes("//text()");
                        if (nodes != null)
                        {
                            foreach (HtmlNode node in nodes)
                            {
                                oldText += node.InnerText;
                            }
                        }
                    }
                    
                    if (oldText.IsNotNullOrEmpty() && newText.IsNullOrEmpty())
                    {
                        newValueCount++;
                    }
                    else if (oldText.IsNotNullOrEmpty() && newText.IsNotNullOrEmpty())
                    {
                        updatedValueCount++;
                    }
                }
            }

            return (newValueCount > 0 && updatedValueCount == 0);
            
        }

        /// <summary>
        /// For every text area whose new value has no visible text but whose old value did, copies
        /// the old raw HTML back into the new value; other fields are left as posted.
        /// </summary>
        private void RestoreLostValues(List<ResponseValue> existingValues)
        {
            HtmlDocument doc = new HtmlDocument();
            HtmlNodeCollection nodes = null;

            foreach (ResponseValue newValue in this.response.ResponseValues)
            {
                String newText = String.Empty;
                // The visible text is worked out for every value, but it is only used for text
                // area fields below.
                if (newValue.StringValue.IsNotNullOrEmpty())
                {
                    doc.LoadHtml(newValue.StringValue);
                    nodes = doc.DocumentNode.SelectNodes("//text()");
                    if (nodes != null)
                    {
                        foreach (HtmlNode node in nodes)
                        {
                            newText += node.InnerText;
                        }
                    }
                }

                if (newValue.Field.FieldType == "TextAreaField" 
                    && newText.IsNullOrEmpty())
                {
                    ResponseValue existingValue = existingValues.FirstOrDefault(rv => rv.Field.Id == newValue.Field.Id);
                    String oldText = String.Empty;
                    if (existingValue != null && existingValue.StringValue.IsNotNullOrEmpty())
                    {
                        doc.LoadHtml(existingValue.StringValue);
                        nodes = doc.DocumentNode.SelectNodes("//text()");
                        if (nodes != null)
                        {
                            foreach (HtmlNode node in nodes)
                            {
                                oldText += node.InnerText;
                            }
                        }
                    }
                    if (oldText.IsNotNullOrEmpty())
                    {
                        // The old value's full HTML is copied back, not just its extracted text.
                        newValue.StringValue = existingValue.StringValue;
                    }
                }
            }
        }
    }
}
