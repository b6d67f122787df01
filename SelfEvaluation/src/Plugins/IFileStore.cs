/*
 * Saves and locates uploaded files. Form files, curricula vitae, response addenda and attachments
 * each have a Get method for their UploadedFileInfo and a Save method that takes the upload's name
 * and stream. FileExists tests an UploadedFileInfo.
 */
using System.IO;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Plugins
{
    public interface IFileStore
    {
        bool FileExists(UploadedFileInfo fileInfo);
        UploadedFileInfo GetFormFileFileInfo(FormFile formFile);
        UploadedFileInfo SaveFormFile(FormFile formFile, string uploadFileName, Stream uploadFileStream);
        UploadedFileInfo GetCurriculumVitaeFileInfo(Response response);
        UploadedFileInfo SaveCurriculumVitae(Response response, string uploadFileName, Stream uploadFileStream);
        UploadedFileInfo GetResponseAddendumFileInfo(ResponseAddendum responseAddendum);
        UploadedFileInfo SaveResponseAddendum(ResponseAddendum responseAddendum, string uploadFileName, Stream uploadFileStream);
        UploadedFileInfo GetAttachmentFileInfo(ResponseValue responseValue);
        /// <summary>
        /// Unlike the other saves, an attachment also needs its response and the id of its field.
        /// </summary>
        UploadedFileInfo SaveAttachment(Response response, ResponseValue responseValue, int fieldId, string uploadFileName, Stream uploadFileStream);
    }
}
