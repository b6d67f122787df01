/*
 * Takes uploaded files for form files, curriculum vitae, response addenda and response
 * attachments, and writes the bytes, name, extension, MIME type, size and timestamps onto the
 * entity passed in. Each Save method drains the stream through ReadToEnd and maps the extension
 * through MimeType. Each Save method returns an UploadedFileInfo whose download-handler URL has
 * the same format as the matching Get…FileInfo method. The methods only set properties here and
 * write nothing to a database or disk, so persisting the changed entity is up to the caller.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Plugins.Galrovia
{
	public class FileStore : IFileStore
	{
		/// <summary>
		/// Only the file name decides the result: a null or empty FileName gives false, and the URL
		/// and stored bytes are not looked at.
		/// </summary>
		public bool FileExists(UploadedFileInfo fileInfo)
		{
			return !string.IsNullOrEmpty(fileInfo.FileName);
		}

		public UploadedFileInfo GetFormFileFileInfo(FormFile formFile)
		{
			return new UploadedFileInfo()
			{
				Url = string.Format("~/FormFileDownload.ashx?id={0}", formFile.Id),
				FileName = formFile.Filename
			};
		}

		/// <summary>
		/// Overwrites every file property from the upload. CreatedAt is reset along with UpdatedAt,
		/// so a re-upload looks newly created.
		/// </summary>
		public UploadedFileInfo SaveFormFile(FormFile formFile, string uploadFileName, Stream uploadFileStream)
		{
			UploadedFileInfo info = new UploadedFileInfo();
			formFile.Filename = uploadFileName;
			// Path.GetExtension keeps the leading dot and the case, e.g. "plan.DOCX" gives
			// ".DOCX", which MimeType then lowercases.
			formFile.Extension = Path.GetExtension(uploadFileName);
			formFile.Type = MimeType(formFile.Extension);
			formFile.Data = ReadToEnd(uploadFileStream);
			formFile.Size = formFile.Data.Length;
			formFile.CreatedAt = DateTime.Now;
			formFile.UpdatedAt = DateTime.Now;

			info.Url = string.Format("~/FormFileDownload.ashx?id={0}", formFile.Id);
			info.FileName = uploadFileName;
			return info;
		}

        /// <summary>
        /// The file name comes from Response.CvFileName, which SaveCurriculumVitae sets to the
        /// generated name rather than the uploaded one.
        /// </summary>
        public UploadedFileInfo GetCurriculumVitaeFileInfo(Response response)
        {
            return new UploadedFileInfo()
            {
                Url = string.Format("~/CvFileDownload.ashx?responseId={0}", response.Id),
                FileName = response.CvFileName
            };
        }

		/// <summary>
		/// On the first upload this creates a CvFile with a back-reference to the response. Later
		/// uploads reuse that CvFile and overwrite it.
		/// </summary>
		public UploadedFileInfo SaveCurriculumVitae(Response response, string uploadFileName, Stream uploadFileStream)
        {
			UploadedFileInfo info = new UploadedFileInfo();
			if (null == response.CvFile)
			{
				response.CvFile = new CvFile();
				response.CvFile.Response = response;
			}
			// Builds "<responseId>-<name without extension>-<ticks><extension>", e.g. response 42
			// with "cv.pdf" gives "42-cv-<ticks>.pdf". Replace removes every occurrence of the
			// extension text, not only the trailing one. A name with no extension is kept whole.
			string name = response.Id.ToString() + "-" +
				(Path.GetExtension(uploadFileName).Length > 0 ? uploadFileName.Replace(Path.GetExtension(uploadFileName), string.Empty) : uploadFileName) + "-" +
				DateTime.Now.Ticks.ToString() + Path.GetExtension(uploadFileName);
			response.CvFileName = name;
			// Every upload puts the CV status back to UploadedIncomplete, whatever it was before.
			response.CvStatus = CvStatus.UploadedIncomplete;
			response.CvFile.Filename = name;
			response.CvFile.Extension = Path.GetExtension(uploadFileName);
			response.CvFile.Type = MimeType(response.CvFile.Extension);
			response.CvFile.Data = ReadToEnd(uploadFileStream);
			response.CvFile.Size = response.CvFile.Data.Length;
			response.CvFile.CreatedAt = DateTime.Now;
			response.CvFile.UpdatedAt = DateTime.Now;

			info.Url = string.Format("~/CvFileDownload.ashx?responseId={0}", response.Id);
			info.FileName = name;
			return info;
		}

		/// <summary>
		/// responseAddendum.Response must be set, since its Id goes into the link beside the
		/// addendum's own Id.
		/// </summary>
		public UploadedFileInfo GetResponseAddendumFileInfo(ResponseAddendum responseAddendum)
		{
			return new UploadedFileInfo()
			{
				Url = string.Format("~/ResponseAddendumDownload.ashx?responseId={0}&addendumId={1}", responseAddendum.Response.Id, responseAddendum.Id),
				FileName = responseAddendum.Filename
			};
		}

		public UploadedFileInfo SaveResponseAddendum(ResponseAddendum responseAddendum, string uploadFileName, Stream uploadFileStream)
		{
			UploadedFileInfo info = new UploadedFileInfo();
			responseAddendum.Filename = uploadFileName;
			responseAddendum.Extension = Path.GetExtension(uploadFileName);
			responseAddendum.Type = MimeType(responseAddendum.Extension);
			responseAddendum.Data = ReadToEnd(uploadFileStream);
			responseAddendum.Size = responseAddendum.Data.Length;
			responseAddendum.CreatedAt = DateTime.Now;
			responseAddendum.UpdatedAt = DateTime.Now;

			info.Url = string.Format("~/ResponseAddendumDownload.ashx?responseId={0}&addendumId={1}", responseAddendum.Response.Id, responseAddendum.Id);
			info.FileName = responseAddendum.Filename;
			return info;
		}

		/// <summary>
		/// The file name is read from the value's StringValue, not from its FileValue attachment.
		/// </summary>
		public UploadedFileInfo GetAttachmentFileInfo(ResponseValue responseValue)
        {
			return new UploadedFileInfo()
			{
				Url = string.Format("~/ResponseAttachmentDownload.ashx?responseId={0}&fieldId={1}", responseValue.Response.Id, responseValue.Field.Id),
				FileName = responseValue.StringValue
			};
		}

        /// <summary>
        /// Adds a ResponseAttachment with a back-reference when the value has none, then overwrites
        /// it. The link uses the response argument's Id and responseValue.Field.Id, in the format
        /// GetAttachmentFileInfo rebuilds from responseValue.Response.
        /// </summary>
        public UploadedFileInfo SaveAttachment(Response response, ResponseValue responseValue, int fieldId, string uploadFileName, Stream uploadFileStream)
        {
			UploadedFileInfo info = new UploadedFileInfo();
			if (null == responseValue.FileValue)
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

			info.Url = string.Format("~/ResponseAttachmentDownload.ashx?responseId={0}&fieldId={1}", response.Id, responseValue.Field.Id);
			info.FileName = uploadFileName;
			return info;
		}

		/// <summary>
		/// Reads from the stream's current position in 16 KB chunks until Read returns 0, so short
		/// reads are still drained fully. ToArray returns exactly the bytes written, and an empty
		/// stream gives a zero-length array and Size 0.
		/// </summary>
		private byte[] ReadToEnd(Stream input)
		{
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
        /// Lowercases first, so ".PDF" maps like ".pdf". Only .doc, .docx, .pdf and .txt get
        /// specific types; anything else, including the empty extension of a name without a dot,
        /// becomes application/octet-stream.
        /// </summary>
        private string MimeType(string extension)
        {
            extension = extension.ToLower();
            if (extension == ".doc")
                return "application/msword";
            else if (extension == ".docx")
                return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
			else if (extension == ".pdf")
				return "application/pdf";
			else if (extension == ".txt")
				return "text/plain";
            else
                return "application/octet-stream";
        }
	}
}
