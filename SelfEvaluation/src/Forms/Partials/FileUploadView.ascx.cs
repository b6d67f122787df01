/*
 * Renders and reads back a form field that holds one uploaded file, and uses a file-store plugin
 * for saving files and for download links. OnInit builds controls for the current mode: builder
 * markup, a download link, or a hidden field with the stored file name plus a file input.
 * ParseSubmittedValue finds those controls by their field-based IDs and keeps its result in
 * parsedValue. SaveUploadedFile then reads parsedValue, so parsing must happen before saving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using HtmlAgilityPack;
using SelfEvaluation.Configuration;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Entities.FormObjects;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;
using SelfEvaluation.Plugins;
using System.Web.UI;

namespace SelfEvaluation.Forms.Partials
{
    public class FileUploadView : SingleFieldFormObjectViewBase
    {
        protected PlaceHolder phField;

        public FileUploadObject ViewModel { get; set; }

        /// <summary>
        /// Set only by ParseSubmittedValue; SaveUploadedFile reads it, so calling SaveUploadedFile
        /// first finds it null.
        /// </summary>
        private ResponseValue parsedValue;

        public override void SetFormObject(IFormObject formObject)
        {
            // Any other form object type is ignored, and the previous ViewModel is kept.
            if (formObject is FileUploadObject)
            {
                ViewModel = (FileUploadObject)formObject;
            }
        }

        public override ResponseValue ParseSubmittedValue()
        {
            var response = new ResponseValue();
            response.Evaluation = ViewModel.Evaluation;
            response.Object = ViewModel;
            response.Field = ViewModel.Field;
            var fieldId = ViewModel.Field.Id;
            // These IDs must match the ones OnInit gives the controls, or FindControl returns
            // null.
            var fileShouldBeRemovedField = (HiddenField)phField.FindControl("FileNameField" + fieldId);
            var fileInputField = (FileUpload)phField.FindControl("Field" + fieldId);
            var values = new List<ResponseValue>();

            // A new upload takes precedence over the stored name. When neither is present,
            // StringValue keeps whatever a new ResponseValue starts with.
            if (fileInputField.HasFile)
            {
                //new file selected for upload
                response.StringValue = fileInputField.FileName;
                values.Add(response);
            }
            else if (!string.IsNullOrEmpty(fileShouldBeRemovedField.Value))
            {
                //user submitted existing file path
                response.StringValue = fileShouldBeRemovedField.Value;
                values.Add(response);
            }
            
            parsedValue = response;
            return response;
        }

        /// <summary>
        /// Stores the file of the value last parsed through the file store: the one just uploaded, or else the one stored before.
        /// </summary>
        /// <returns>The stored file's name, or null when there is no file.</returns>
        public string SaveUploadedFile(int responseId)
        {
            var fieldId = ViewModel.Field.Id;
            var fileInputField = (FileUpload)phField.FindControl("Field" + fieldId);
            var fileStore = PluginLoader.GetFileStorePlugin();
            var response = new ResponseRepository().GetById(responseId);

            // A fresh upload is saved from the posted stream. Otherwise, if the parsed value kept
            // a name and the earlier submitted value carries file bytes, those bytes are saved
            // again under their stored file name.
            if (fileInputField.HasFile)
                return fileStore.SaveAttachment(response, parsedValue, fieldId, fileInputField.FileName, fileInputField.FileContent).FileName;

            if (parsedValue.StringValue != null && SubmittedValue != null && SubmittedValue.FileValue != null)
                return fileStore.SaveAttachment(response, parsedValue, fieldId, SubmittedValue.FileValue.Filename, new MemoryStream(SubmittedValue.FileValue.Data)).FileName;

            return null;
        }

        /// <summary>
        /// Returns the posted content of the file input without saving it; this needs OnInit to
        /// have created that input in Edit mode.
        /// </summary>
        public Stream GetUnsavedFileStream()
        {
            var fieldId = ViewModel.Field.Id;
            var fileInputField = (FileUpload)phField.FindControl("Field" + fieldId);
            return fileInputField.FileContent;
        }

        protected override void OnInit(EventArgs e)
        {
            // Controls are added during OnInit so they exist before ASP.NET loads posted data into
            // them, which ParseSubmittedValue relies on.
            if (Mode == FormObjectMode.Build)
            {
                var markup = ViewModel.Field.FormBuilderMarkup();
                var literal = new Literal();
                literal.Text = markup;
                phField.Controls.Add(literal);
            }
            else
            {
                if (Mode == FormObjectMode.View)
                {
                    if (SubmittedValue != null && !string.IsNullOrEmpty(SubmittedValue.StringValue))
                    {
                        var fileStore = PluginLoader.GetFileStorePlugin();
                        var fileLink = new HyperLink();
                        fileLink.Text = "Download File";
                        fileLink.NavigateUrl = fileStore.GetAttachmentFileInfo(SubmittedValue).Url;
                        fileLink.Target = "_blank";
                        phField.Controls.Add(fileLink);
                    }
                }
                else if (Mode == FormObjectMode.Edit)
                {
                    // The hidden field carries the stored file name through the postback, so a
                    // submit without a new file keeps the existing one.
                    var fileShouldBeRemovedField = new HiddenField();
                    fileShouldBeRemovedField.ID = "FileNameField" + ViewModel.Field.Id;
                    phField.Controls.Add(fileShouldBeRemovedField);

                    if (SubmittedValue != null && !string.IsNullOrEmpty(SubmittedValue.StringValue))
                    {
                        fileShouldBeRemovedField.Value = SubmittedValue.StringValue;

                        var fileStore = PluginLoader.GetFileStorePlugin();
                        var fileLink = new HyperLink();
                        fileLink.Text = "Download File";
                        fileLink.NavigateUrl = fileStore.GetAttachmentFileInfo(SubmittedValue).Url;
                        fileLink.Target = "_blank";
                        fileLink.CssClass = "download-link";
                        phField.Controls.Add(fileLink);
                    }

                    var fileInputField = new FileUpload();
                    fileInputField.ID = "Field" + ViewModel.Field.Id;
                    fileInputField.Style.Add("width", ViewModel.Field.Properties.Width.ToString());

                    phField.Controls.Add(fileInputField);
                }
            }
        }

        /// <summary>
        /// Returns an asterisk span for a required field and an empty string otherwise.
        /// </summary>
        protected string RequiredIndicatorMarkup()
        {
            string markup = string.Empty;
            if (ViewModel.Properties.Required)
            {
                markup += @"<span class=""required-indicator"">*</span>";
            }
            return markup;
        }

        protected string ObjectBoxStyles()
        {
            string styles = string.Empty;
            // For LeftMargin 10 and BottomMargin 5 this gives margin-left: 10px; margin-bottom:
            // 5px;.
            styles = string.Format("margin-left: {0}px; margin-bottom: {1}px;", ViewModel.Properties.LeftMargin, ViewModel.Properties.BottomMargin);
            return styles;
        }

        protected string LabelStyles()
        {
            string styles = string.Empty;
            // A LabelWidth of 120 gives width: 120px;.
            styles = string.Format("width: {0}px;", ViewModel.Properties.LabelWidth);
            return styles;
        }
    }
}
