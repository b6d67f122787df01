using System;
using System.Linq;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using System.IO;
using System.Web;

namespace SelfEvaluation.Plugins.Partners
{
    /// <summary>
    /// Implementation of file store plugin specific to Partners system.
    /// </summary>
    public class FileStore : IFileStore
    {
        /// <summary>
        /// Determines whether the file for the specified upload info exists.
        /// </summary>
        /// <param name="fileInfo">The file info.</param>
        /// <returns>
        /// 	<c>true</c> if file for the specified upload info exists; otherwise, <c>false</c>.
        /// </returns>
        public bool FileExists(UploadedFileInfo fileInfo)
        {
            // A file counts as existing whenever a file name is recorded on the info; storage is
            // never consulted, so a null or empty name means no file.
            return !string.IsNullOrEmpty(fileInfo.FileName);
        }

        /// <summary>
        /// Gets the form file info.
        /// </summary>
        /// <param name="formFile">The form file.</param>
        /// <returns></returns>
        public UploadedFileInfo GetFormFileFileInfo(FormFile formFile)
        {
            UploadedFileInfo fileInfo = new UploadedFileInfo();
            // The app-relative "~/" URL has to be resolved by the caller; the handler finds the
            // file by formFile.Id as it stands at the time of the call.
            fileInfo.Url = string.Format("~/FormFileDownload.ashx?id={0}", formFile.Id);
            fileInfo.FileName = formFile.Filename;
            return fileInfo;
        }

        /// <summary>
        /// Saves the form file.
        /// </summary>
        /// <param name="formFile">The form file.</param>
        /// <param name="uploadFileName">Name of the upload file.</param>
        /// <param name="uploadFileStream">The upload file stream.</param>
        /// <returns></returns>
        public UploadedFileInfo SaveFormFile(FormFile formFile, string uploadFileName, Stream uploadFileStream)
        {
            // Only the entity's fields are filled in memory here; persisting them is left to the
            // caller.
            formFile.Filename = uploadFileName;
            // Path.GetExtension keeps the leading dot, e.g. "report.PDF" gives ".PDF"; a name with
            // no extension gives an empty string, which MimeType maps to application/octet-stream.
            formFile.Extension = Path.GetExtension(uploadFileName);
            formFile.Type = MimeType(formFile.Extension);
            // Size is taken from the bytes actually read, not from the stream's Length, which
            // non-seekable streams do not support.
            formFile.Data = ReadToEnd(uploadFileStream);
            formFile.Size = formFile.Data.Length;
            formFile.CreatedAt = DateTime.Now;
            formFile.UpdatedAt = DateTime.Now;

            return GetFormFileFileInfo(formFile);
        }

        /// <summary>
        /// Gets the response addendum file info.
        /// </summary>
        /// <param name="responseAddendum">The response addendum.</param>
        /// <returns></returns>
        public UploadedFileInfo GetResponseAddendumFileInfo(ResponseAddendum responseAddendum)
        {
            UploadedFileInfo fileInfo = new UploadedFileInfo();
            fileInfo.Url = string.Format("~/ResponseAddendumDownload.ashx?responseId={0}&addendumId={1}", responseAddendum.Response.Id, responseAddendum.Id);
            fileInfo.FileName = responseAddendum.Filename;
            return fileInfo;
        }

        /// <summary>
        /// Saves the response addendum.
        /// </summary>
        /// <param name="responseAddendum">The response addendum.</param>
        /// <param name="uploadFileName">Name of the upload file.</param>
        /// <param name="uploadFileStream">The upload file stream.</param>
        /// <returns></returns>
        public UploadedFileInfo SaveResponseAddendum(ResponseAddendum responseAddendum, string uploadFileName, Stream uploadFileStream)
        {
            responseAddendum.Filename = uploadFileName;
            responseAddendum.Extension = Path.GetExtension(uploadFileName);
            responseAddendum.Type = MimeType(responseAddendum.Extension);
            responseAddendum.Data = ReadToEnd(uploadFileStream);
            responseAddendum.Size = responseAddendum.Data.Length;
            responseAddendum.CreatedAt = DateTime.Now;
            responseAddendum.UpdatedAt = DateTime.Now;

            return GetResponseAddendumFileInfo(responseAddendum);
        }

        /// <summary>
        /// Gets the curriculum vitae file info.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns></returns>
        public UploadedFileInfo GetCurriculumVitaeFileInfo(Response response)
        {
            UploadedFileInfo fileInfo = new UploadedFileInfo();
            fileInfo.Url = string.Format("~/CvFileDownload.ashx?responseId={0}", response.Id);
            fileInfo.FileName = response.CvFileName;
            return fileInfo;
        }

        /// <summary>
        /// Saves the curriculum vitae.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <param name="uploadFileName">Name of the upload file.</param>
        /// <param name="uploadFileStream">The upload file stream.</param>
        /// <returns></returns>
        public UploadedFileInfo SaveCurriculumVitae(Response response, string uploadFileName, Stream uploadFileStream)
        {
            UploadedFileInfo fileInfo = new UploadedFileInfo();
            // An existing CvFile is reused, so a re-upload replaces its contents in place; the
            // back-reference to the response is set only when the CvFile is first created.
            if (response.CvFile == null)
            {
                response.CvFile = new CvFile();
                response.CvFile.Response = response;
            }
            // For example, response 42 uploading "cv.pdf" gives "42-cv-<ticks>.pdf". The tick
            // count keeps repeated uploads of the same name distinct.
            string fileName = string.Format(
                "{0}-{1}-{2}{3}", 
                response.Id.ToString(),             
                uploadFileName.Replace(Path.GetExtension(uploadFileName), string.Empty),
                DateTime.Now.Ticks,
                Path.GetExtension(uploadFileName));
            // The generated name, not the uploaded one, is stored on both the response and the
            // CvFile and returned to the caller. The other Save methods keep the uploaded name
            // instead.
            response.CvFileName = fileName;
            response.CvStatus = CvStatus.Uploaded;
            response.CvFile.Filename = fileName;
            response.CvFile.Extension = Path.GetExtension(uploadFileName);
            response.CvFile.Type = MimeType(response.CvFile.Extension);
            response.CvFile.Data = ReadToEnd(uploadFileStream);
            response.CvFile.Size = response.CvFile.Data.Length;
            response.CvFile.CreatedAt = DateTime.Now;
            response.CvFile.UpdatedAt = DateTime.Now;

            fileInfo.Url = string.Format("~/CvFileDownload.ashx?responseId={0}", response.Id);
            fileInfo.FileName = fileName;
            return fileInfo;
        }

        /// <summary>
        /// Gets the attachment file info.
        /// </summary>
        /// <param name="responseValue">The response value.</param>
        /// <returns></returns>
        public UploadedFileInfo GetAttachmentFileInfo(ResponseValue responseValue)
        {
            UploadedFileInfo fileInfo = new UploadedFileInfo();
            fileInfo.Url = string.Format("~/ResponseAttachmentDownload.ashx?responseId={0}&fieldId={1}", responseValue.Response.Id, responseValue.Field.Id);
            fileInfo.FileName = responseValue.StringValue;
            return fileInfo;
        }

        /// <summary>
        /// Saves the attachment.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <param name="responseValue">The response value.</param>
        /// <param name="fieldId">The field id.</param>
        /// <param name="uploadFileName">Name of the upload file.</param>
        /// <param name="uploadFileStream">The upload file stream.</param>
        /// <returns></returns>
        public UploadedFileInfo SaveAttachment(Response response, ResponseValue responseValue, int fieldId, string uploadFileName, Stream uploadFileStream)
        {
            UploadedFileInfo fileInfo = new UploadedFileInfo();
            // As with the CV, an existing attachment is overwritten in place, and the
            // back-reference is set only on creation.
            if (responseValue.FileValue == null)
            {
                responseValue.FileValue = new ResponseAttachment();
                responseValue.FileValue.ResponseValue = responseValue;
            }
            responseValue.FileValue.Filename = uploadFileName;
            responseValue.FileValue.Extension = Path.GetExtension(uploadFileName);
            responseValue.FileValue.Type = MimeType(responseValue.FileValue.Extension);
            responseValue.FileValue.Data = ReadToEnd(uploadFileStream);
            responseValue.FileValue.Size = responseValue.FileValue.Data.Length;
            responseValue.FileValue.CreatedAt = DateTime.Now;
            responseValue.FileValue.UpdatedAt = DateTime.Now;

            // The link uses the response passed in, while GetAttachmentFileInfo uses
            // responseValue.Response; both must be the same response for the two links to agree.
            fileInfo.Url = string.Format("~/ResponseAttachmentDownload.ashx?responseId={0}&fieldId={1}", response.Id, responseValue.Field.Id);
            fileInfo.FileName = uploadFileName;
            return fileInfo;
        }

        /// <summary>
        /// Reads to end.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        private byte[] ReadToEnd(Stream input)
        {
            // Data is copied in 16 KB chunks. Read may return fewer bytes than requested, so only
            // `read` bytes are written, and a return of 0 ends the loop. The stream is read from
            // its current position and is neither rewound nor disposed here.
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Gets the MIME type for the specified extension.
        /// </summary>
        /// <param name="extension">The extension.</param>
        /// <returns></returns>
        private string MimeType(string extension)
        {
            // The extension is lowercased so ".PDF" and ".pdf" map alike; any other extension,
            // including an empty one, falls back to application/octet-stream.
            extension = extension.ToLower();
            if (extension == ".doc")
                return "application/msword";
            if (extension == ".docx")
                return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
            if (extension == ".pdf")
                return "application/pdf";
            if (extension == ".txt")
                return "text/plain";
            return "application/octet-stream";
        }
    }
}
