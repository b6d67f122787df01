/*
 * Admin page that stores one uploaded file as a new form file record and then returns to the form
 * file list. The click handler gives a new FormFile, the upload's name and the upload's stream to
 * the file-store plugin. It then saves the record through the repository and commits, all inside
 * one unit of work.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;
using SelfEvaluation.Plugins;

namespace SelfEvaluation.Admin.FormFiles
{
    public class AddOrEdit : System.Web.UI.Page
    {
        protected Literal ltrPageTitle;
        protected Panel pnlErrors;
        protected FileUpload fuFormFile;
        protected Button btnSaveFormFile;

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected void btnSaveFormFile_Click(object sender, EventArgs e)
        {
            FormFileRepository formFileRepo = new FormFileRepository();
            using (UnitOfWork unitOfWork = UnitOfWork.Start())
            {
                IFileStore fileStore = PluginLoader.GetFileStorePlugin();
                FormFile formFile = new FormFile();
                // The entity is handed to the file store before the repository saves it, so
                // whatever the plugin sets on it is included in the save.
                fileStore.SaveFormFile(formFile, fuFormFile.FileName, fuFormFile.FileContent);
                formFileRepo.Save(formFile);
                unitOfWork.Commit();
            }
            // The redirect is outside the using block, so it runs only after Commit has returned
            // and the unit of work is disposed.
            Response.Redirect("~/Admin/FormFiles/List.aspx");
        }
    }
}
