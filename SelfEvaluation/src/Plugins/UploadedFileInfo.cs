/*
 * Holds an uploaded file's URL and file name as plain settable properties, with no validation and
 * both null until assigned.
 */
namespace SelfEvaluation.Plugins
{
    public class UploadedFileInfo
    {
        public UploadedFileInfo() { }
        private string url;
        public string Url
        {
            get { return url; }
            set { url = value; }
        }
        private string fileName;
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }
    }
}
