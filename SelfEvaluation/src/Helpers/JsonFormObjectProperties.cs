/*
 * Holds the display settings of one form object: label text, width and formatting, the required
 * and show-when-empty flags, margins, layout columns, table columns and rows, body text and an
 * optional form file id. Each property reads and writes its backing field unchanged, with no
 * checks or conversions.
 */
using System.Collections.Generic;
using System.Web;

using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Helpers
{
    /// <summary>
    /// Display properties of a form object as exchanged in JSON.
    /// </summary>
    public class JsonFormObjectProperties
    {
        // private variables

        private string _labelText;
        /// <summary>
        /// Numbers start at 0 and flags at false, while the strings and Columns start null, so code
        /// that enumerates Columns must handle a null list.
        /// </summary>
        private int _labelWidth = 0;
        /// <summary>
        /// Holds the enum's default value until it is set.
        /// </summary>
        private FormObjectLabelFormatting _labelFormatting;
        private bool _required = false;
        private bool _showWhenEmpty = false;
        private int _leftMargin = 0;
        private int _bottomMargin = 0;
        private int _layoutColumns = 0;
        /// <summary>
        /// The setter stores the caller's list itself rather than a copy, so later changes to that
        /// list show up here.
        /// </summary>
        private List<TableObjectColumn> _columns;
        private int _rows = 0;
        private string _bodyText;
        /// <summary>
        /// Stays null until a form file id is assigned, so a 0 here is a stored value, not an
        /// absent one.
        /// </summary>
        private int? _formFileId;

        // public properties

        public string LabelText
        {
            get { return _labelText; }
            set { _labelText = value; }
        }
        public int LabelWidth
        {
            get { return _labelWidth; }
            set { _labelWidth = value; }
        }
        public FormObjectLabelFormatting LabelFormatting
        {
            get { return _labelFormatting; }
            set { _labelFormatting = value; }
        }
        public bool Required
        {
            get { return _required; }
            set { _required = value; }
        }
        public bool ShowWhenEmpty
        {
            get { return _showWhenEmpty; }
            set { _showWhenEmpty = value; }
        }
        public int LeftMargin
        {
            get { return _leftMargin; }
            set { _leftMargin = value; }
        }
        public int BottomMargin
        {
            get { return _bottomMargin; }
            set { _bottomMargin = value; }
        }
        public int LayoutColumns
        {
            get { return _layoutColumns; }
            set { _layoutColumns = value; }
        }
        public List<TableObjectColumn> Columns
        {
            get { return _columns; }
            set { _columns = value; }
        }
        public int Rows
        {
            get { return _rows; }
            set { _rows = value; }
        }
        public string BodyText
        {
            get { return _bodyText; }
            set { _bodyText = value; }
        }
        public int? FormFileId
        {
            get { return _formFileId; }
            set { _formFileId = value; }
        }
    }
}
