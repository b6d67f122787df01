// STAND-IN for Telerik's grid columns (Telerik.Web.UI, a paid control suite that is not served here). Own code; only
// what this project's code calls (Columns[i].HeaderText in DelegateQueue.aspx.cs, item["UniqueName"] in
// Admin/Evaluations/List.aspx.cs) and what markup needs to declare the grids' columns (see MarkupGuide.cs).
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    /// <summary>Stand-in: the columns of a grid table (MasterTableView.Columns, RadGrid.Columns).</summary>
    public class GridColumnCollection : Collection<GridColumn>
    {
    }

    /// <summary>Stand-in: base of the grid columns.</summary>
    public abstract class GridColumn
    {
        private readonly TableItemStyle headerStyle = new TableItemStyle();
        private readonly TableItemStyle itemStyle = new TableItemStyle();
        private string uniqueName;
        private string sortExpression;

        protected GridColumn()
        {
            HeaderText = string.Empty;
            Visible = true;
        }

        public string HeaderText { get; set; }

        /// <summary>The name that item["..."] finds the column's cell by.</summary>
        public virtual string UniqueName
        {
            get { return uniqueName ?? string.Empty; }
            set { uniqueName = value; }
        }

        /// <summary>With AllowSorting, a header link sorts the rows by this data field.</summary>
        public virtual string SortExpression
        {
            get { return sortExpression ?? string.Empty; }
            set { sortExpression = value; }
        }

        public bool Visible { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TableItemStyle HeaderStyle
        {
            get { return headerStyle; }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TableItemStyle ItemStyle
        {
            get { return itemStyle; }
        }

        // Adds the cell's controls (on binding and on rebuilding the rows from ViewState).
        internal virtual void InitializeCell(TableCell cell)
        {
        }

        // Sets the cell's content from the data item (on binding only; ViewState keeps it).
        internal virtual void BindCell(TableCell cell, object dataItem)
        {
        }
    }

    /// <summary>Stand-in: a column showing a data field as text.</summary>
    public class GridBoundColumn : GridColumn
    {
        public GridBoundColumn()
        {
            DataField = string.Empty;
            DataFormatString = string.Empty;
            HtmlEncode = true;
        }

        public string DataField { get; set; }

        /// <summary>A composite format such as "{0:MM/dd/yyyy}".</summary>
        public string DataFormatString { get; set; }

        /// <summary>True unless set: the text is HTML-encoded.</summary>
        public bool HtmlEncode { get; set; }

        /// <summary>The DataField unless set.</summary>
        public override string UniqueName
        {
            get { return string.IsNullOrEmpty(base.UniqueName) ? DataField : base.UniqueName; }
            set { base.UniqueName = value; }
        }

        /// <summary>The DataField unless set.</summary>
        public override string SortExpression
        {
            get { return string.IsNullOrEmpty(base.SortExpression) ? DataField : base.SortExpression; }
            set { base.SortExpression = value; }
        }

        internal override void BindCell(TableCell cell, object dataItem)
        {
            string text = Format(Eval(dataItem, DataField), DataFormatString);
            if (HtmlEncode) text = HttpUtility.HtmlEncode(text);
            cell.Text = text.Length == 0 ? "&nbsp;" : text;
        }

        internal static object Eval(object dataItem, string field)
        {
            if (dataItem == null || string.IsNullOrEmpty(field)) return null;
            return DataBinder.Eval(dataItem, field);
        }

        internal static string Format(object value, string format)
        {
            if (value == null || value is DBNull) return string.Empty;
            if (string.IsNullOrEmpty(format)) return Convert.ToString(value, CultureInfo.CurrentCulture);
            return string.Format(CultureInfo.CurrentCulture, format, value);
        }
    }

    /// <summary>Stand-in: a column whose cells hold the ItemTemplate's controls (found with item.FindControl).</summary>
    public class GridTemplateColumn : GridColumn
    {
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [TemplateContainer(typeof(GridItem))]
        [Browsable(false)]
        public ITemplate ItemTemplate { get; set; }

        internal override void InitializeCell(TableCell cell)
        {
            if (ItemTemplate != null)
            {
                ItemTemplate.InstantiateIn(cell);
            }
        }
    }

    /// <summary>Stand-in: a column whose cells hold a link built from data fields.</summary>
    public class GridHyperLinkColumn : GridColumn
    {
        public GridHyperLinkColumn()
        {
            DataTextField = string.Empty;
            DataTextFormatString = string.Empty;
            DataNavigateUrlFormatString = string.Empty;
            Text = string.Empty;
            NavigateUrl = string.Empty;
            Target = string.Empty;
        }

        /// <summary>Fields put into DataNavigateUrlFormatString as {0}, {1}...</summary>
        [TypeConverter(typeof(StringArrayConverter))]
        public string[] DataNavigateUrlFields { get; set; }

        public string DataNavigateUrlFormatString { get; set; }

        public string DataTextField { get; set; }

        public string DataTextFormatString { get; set; }

        /// <summary>The link text when DataTextField is not set.</summary>
        public string Text { get; set; }

        /// <summary>The link address when DataNavigateUrlFields is not set.</summary>
        public string NavigateUrl { get; set; }

        public string Target { get; set; }

        internal override void InitializeCell(TableCell cell)
        {
            cell.Controls.Add(new HyperLink());
        }

        internal override void BindCell(TableCell cell, object dataItem)
        {
            HyperLink link = (HyperLink)cell.Controls[0];
            string text = string.IsNullOrEmpty(DataTextField)
                ? Text
                : GridBoundColumn.Format(GridBoundColumn.Eval(dataItem, DataTextField), DataTextFormatString);
            link.Text = HttpUtility.HtmlEncode(text);
            if (DataNavigateUrlFields != null && DataNavigateUrlFields.Length > 0)
            {
                object[] values = new object[DataNavigateUrlFields.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = GridBoundColumn.Eval(dataItem, DataNavigateUrlFields[i].Trim());
                }
                string format = string.IsNullOrEmpty(DataNavigateUrlFormatString) ? "{0}" : DataNavigateUrlFormatString;
                link.NavigateUrl = string.Format(CultureInfo.InvariantCulture, format, values);
            }
            else
            {
                link.NavigateUrl = NavigateUrl;
            }
            if (!string.IsNullOrEmpty(Target)) link.Target = Target;
        }
    }
}
