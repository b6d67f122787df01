/*
 * Carries the display settings for a file-upload form object: label text, label formatting, a
 * required flag, label width and margins. It has no logic of its own.
 */
using SelfEvaluation.Helpers;
using System.Data.SqlClient;
using Newtonsoft.Json;

namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public class FileUploadObjectProperties : IFormObjectProperties
    {
        public string LabelText { get; set; }
        public FormObjectLabelFormatting LabelFormatting { get; set; }
        public bool Required { get; set; }
        public int LabelWidth { get; set; }
        public int LeftMargin { get; set; }
        public int BottomMargin { get; set; }
    }
}
