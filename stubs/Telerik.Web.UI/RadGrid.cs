// STAND-IN for Telerik's RadGrid (Telerik.Web.UI, a paid control suite that is not served here). Own code, written
// from this project's callers; it holds only what the project calls and what its markup needs to declare the grids.
// MARKUP: see the comment at the top of MarkupGuide.cs for the tags and attributes that .aspx/.ascx files may use.
//
// Callers: Admin/Evaluations/List, Admin/FormFiles/List, Admin/Reminders/Reminders, Admin/ReminderTemplates/List,
// Admin/Users/List, DelegateQueue, FacultyProfile (.aspx.cs and designer files),
// Controls/ResponseAddenda.ascx.cs, Controls/Comments.ascx.designer.cs (all under SelfEvaluation/src).
// Used: RadGrid.DataSource, DataBind(), Rebind(), Items, Columns[i].HeaderText, MasterTableView (.PageSize, .ClientID),
// Visible; events NeedDataSource, ItemDataBound, PageSizeChanged; GridItemEventArgs.Item; GridItem (DataItem,
// FindControl, Attributes, Cells, OwnerTableView); GridDataItem (indexer by column UniqueName); GridPagerItem with its
// "PageSizeComboBox" (a RadComboBox); GridNeedDataSourceEventArgs; GridPageSizeChangedEventArgs.NewPageSize.
//
// How it behaves (built on System.Web's Table/TableRow/TableCell, so it works with Mono's ViewState and postbacks):
// - Renders <div id="{grid}" class="RadGrid ..."><table id="{grid}_ctl00" class="rgMasterTable"> with a <thead> header
//   row (<th> per column), one <tr class="rgRow"|"rgAltRow"> per data item of the current page (a
//   <tr class="rgNoRecords"> when there is none), and, with AllowPaging, a <tfoot><tr class="rgPager"> pager row.
// - NeedDataSource is raised when the grid needs data: on its Load when it has never been bound (first request),
//   and by Rebind(), by paging, by sorting and by a page size change (each then binds the grid). DataBind() binds
//   the DataSource set (raising NeedDataSource first only when DataSource is null).
// - ItemDataBound is raised for the header item, each data item and the pager item while binding.
// - On a postback that does not rebind, the rows are rebuilt from ViewState (template controls keep their values
//   and posted data; Items lists them).
// - Data item cells: Cells[0] and Cells[1] are empty, invisible cells (Telerik's expand and row-indicator
//   columns, which are not rendered); Cells[2 + i] is the cell of the i-th column; item["UniqueName"] finds it.
// - Pager: links (javascript:__doPostBack, as LinkButtons post back) "<" (title "Previous Page"), page numbers (the
//   current page is a <span class="rgCurrentPage">), ">" (title "Next Page"), then "Page size:" and the
//   PageSizeComboBox (a <select> posting back on change), then "{n} items in {m} pages".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public delegate void GridNeedDataSourceEventHandler(object sender, GridNeedDataSourceEventArgs e);

    public delegate void GridItemEventHandler(object sender, GridItemEventArgs e);

    public delegate void GridPageSizeChangedEventHandler(object sender, GridPageSizeChangedEventArgs e);

    /// <summary>Stand-in: raised when the grid needs its DataSource set.</summary>
    public class GridNeedDataSourceEventArgs : EventArgs
    {
    }

    /// <summary>Stand-in: the item being data-bound.</summary>
    public class GridItemEventArgs : EventArgs
    {
        public GridItemEventArgs(GridItem item)
        {
            Item = item;
        }

        public GridItem Item { get; private set; }
    }

    /// <summary>Stand-in: the page size chosen in the pager.</summary>
    public class GridPageSizeChangedEventArgs : EventArgs
    {
        public GridPageSizeChangedEventArgs(int newPageSize)
        {
            NewPageSize = newPageSize;
        }

        public int NewPageSize { get; private set; }
    }

    /// <summary>Stand-in for Telerik's RadGrid: a data grid with paging and sorting, see the top of this file.</summary>
    [ParseChildren(true)]
    [PersistChildren(false)]
    public class RadGrid : WebControl, INamingContainer
    {
        private readonly GridTableView masterTableView;
        private readonly List<GridDataItem> items = new List<GridDataItem>();
        private bool boundThisRequest;

        public RadGrid()
        {
            masterTableView = new GridTableView(this);
            masterTableView.ID = "ctl00";
        }

        public event GridNeedDataSourceEventHandler NeedDataSource;

        public event GridItemEventHandler ItemDataBound;

        public event GridPageSizeChangedEventHandler PageSizeChanged;

        /// <summary>The grid's table: Columns, DataKeyNames, PageSize... are set on it in markup.</summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridTableView MasterTableView
        {
            get { return masterTableView; }
        }

        [Browsable(false)]
        public GridColumnCollection Columns
        {
            get { return masterTableView.Columns; }
        }

        /// <summary>The data items of the current page.</summary>
        [Browsable(false)]
        public GridDataItemCollection Items
        {
            get
            {
                EnsureChildControls();
                return new GridDataItemCollection(items);
            }
        }

        [Browsable(false)]
        public object DataSource { get; set; }

        public bool AllowPaging
        {
            get { return (bool)(ViewState["AllowPaging"] ?? false); }
            set { ViewState["AllowPaging"] = value; }
        }

        public bool AllowSorting
        {
            get { return (bool)(ViewState["AllowSorting"] ?? false); }
            set { ViewState["AllowSorting"] = value; }
        }

        /// <summary>As Telerik's: true unless set, adding a column per simple property of the data items.</summary>
        public bool AutoGenerateColumns
        {
            get { return (bool)(ViewState["AutoGenerateColumns"] ?? true); }
            set { ViewState["AutoGenerateColumns"] = value; }
        }

        public int PageSize
        {
            get { return (int)(ViewState["PageSize"] ?? 10); }
            set { ViewState["PageSize"] = value; }
        }

        public int CurrentPageIndex
        {
            get { return (int)(ViewState["CurrentPageIndex"] ?? 0); }
            set { ViewState["CurrentPageIndex"] = value; }
        }

        private string SortExpression
        {
            get { return (string)ViewState["SortExpression"]; }
            set { ViewState["SortExpression"] = value; }
        }

        private bool SortDescending
        {
            get { return (bool)(ViewState["SortDescending"] ?? false); }
            set { ViewState["SortDescending"] = value; }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        /// <summary>Raises NeedDataSource, then binds the grid to the DataSource the handler set.</summary>
        public void Rebind()
        {
            OnNeedDataSource(new GridNeedDataSourceEventArgs());
            PerformBinding();
        }

        public override void DataBind()
        {
            if (DataSource == null)
            {
                OnNeedDataSource(new GridNeedDataSourceEventArgs());
            }
            PerformBinding();
        }

        protected virtual void OnNeedDataSource(GridNeedDataSourceEventArgs e)
        {
            if (NeedDataSource != null) NeedDataSource(this, e);
        }

        protected virtual void OnItemDataBound(GridItemEventArgs e)
        {
            if (ItemDataBound != null) ItemDataBound(this, e);
        }

        protected virtual void OnPageSizeChanged(GridPageSizeChangedEventArgs e)
        {
            if (PageSizeChanged != null) PageSizeChanged(this, e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!boundThisRequest && ViewState["ItemCount"] == null)
            {
                Rebind();
            }
        }

        protected override void LoadViewState(object savedState)
        {
            base.LoadViewState(savedState);
            if (ViewState["ItemCount"] != null)
            {
                ChildControlsCreated = false;
            }
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            object count = ViewState["ItemCount"];
            if (count != null)
            {
                BuildTable(new object[(int)count], false);
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            string cssClass = CssClass;
            // Writes only "RadGrid" plus CssClass. Telerik's grid also adds a skin class such as
            // RadGrid_Default.
            CssClass = string.IsNullOrEmpty(cssClass) ? "RadGrid" : "RadGrid " + cssClass;
            base.AddAttributesToRender(writer);
            CssClass = cssClass;
        }

        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            CommandEventArgs command = args as CommandEventArgs;
            if (command == null)
            {
                return false;
            }
            if (command.CommandName == "Page")
            {
                int page;
                if (int.TryParse(Convert.ToString(command.CommandArgument, CultureInfo.InvariantCulture), out page))
                {
                    CurrentPageIndex = Math.Max(0, page - 1);
                    Rebind();
                }
                return true;
            }
            if (command.CommandName == "Sort")
            {
                string expression = Convert.ToString(command.CommandArgument, CultureInfo.InvariantCulture);
                // A repeated click on the same column only toggles between ascending and
                // descending here. Telerik's grid has AllowNaturalSort on by default, so a third
                // click there also returns to the unsorted order.
                SortDescending = expression == SortExpression && !SortDescending;
                SortExpression = expression;
                Rebind();
                return true;
            }
            return false;
        }

        private void PageSizeComboBoxChanged(object sender, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            int newPageSize;
            if (int.TryParse(e.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out newPageSize) && newPageSize > 0)
            {
                OnPageSizeChanged(new GridPageSizeChangedEventArgs(newPageSize));
                PageSize = newPageSize;
                CurrentPageIndex = 0;
                Rebind();
            }
        }

        private void PerformBinding()
        {
            boundThisRequest = true;
            OnDataBinding(EventArgs.Empty);

            List<object> all = new List<object>();
            object source = DataSource;
            IListSource listSource = source as IListSource;
            if (listSource != null)
            {
                source = listSource.GetList();
            }
            IEnumerable enumerable = source as IEnumerable;
            if (enumerable != null && !(source is string))
            {
                foreach (object dataItem in enumerable)
                {
                    all.Add(dataItem);
                }
            }

            if (AllowSorting && !string.IsNullOrEmpty(SortExpression))
            {
                Sort(all, SortExpression, SortDescending);
            }

            List<object> page = all;
            int pageCount = 1;
            if (AllowPaging)
            {
                int pageSize = PageSize > 0 ? PageSize : 10;
                pageCount = Math.Max(1, (all.Count + pageSize - 1) / pageSize);
                if (CurrentPageIndex >= pageCount) CurrentPageIndex = pageCount - 1;
                if (CurrentPageIndex < 0) CurrentPageIndex = 0;
                page = all.GetRange(CurrentPageIndex * pageSize, Math.Min(pageSize, all.Count - CurrentPageIndex * pageSize));
            }

            ViewState["ItemCount"] = page.Count;
            ViewState["PageCount"] = pageCount;
            ViewState["TotalCount"] = all.Count;
            ViewState["AutoColumns"] = AutoGenerateColumns && all.Count > 0 ? AutoColumnNames(all[0]) : null;

            Controls.Clear();
            ClearChildViewState();
            BuildTable(page, true);
            ChildControlsCreated = true;
        }

        // Builds the table's rows: with the data items when binding, or empty ones (filled from ViewState) otherwise.
        private void BuildTable(IList data, bool binding)
        {
            GridTableView table = masterTableView;
            Controls.Add(table);
            table.Rows.Clear();
            items.Clear();

            List<GridColumn> columns = new List<GridColumn>(table.Columns);
            string[] autoColumns = ViewState["AutoColumns"] as string[];
            if (autoColumns != null)
            {
                foreach (string name in autoColumns)
                {
                    columns.Add(new GridBoundColumn { DataField = name, HeaderText = name });
                }
            }
            table.RenderColumns = columns;
            int span = 0;
            foreach (GridColumn column in columns)
            {
                if (column.Visible) span++;
            }

            GridHeaderItem header = new GridHeaderItem(table);
            header.ID = "h";
            header.TableSection = TableRowSection.TableHeader;
            table.Rows.Add(header);
            AddLeadingCells(header, true);
            foreach (GridColumn column in columns)
            {
                TableHeaderCell cell = new TableHeaderCell();
                cell.Visible = column.Visible;
                cell.ApplyStyle(column.HeaderStyle);
                header.Cells.Add(cell);
                string sortExpression = AllowSorting ? column.SortExpression : null;
                if (!string.IsNullOrEmpty(sortExpression))
                {
                    LinkButton sortLink = new LinkButton();
                    sortLink.CommandName = "Sort";
                    sortLink.CausesValidation = false;
                    cell.Controls.Add(sortLink);
                    if (binding)
                    {
                        sortLink.Text = column.HeaderText;
                        sortLink.CommandArgument = sortExpression;
                        sortLink.ToolTip = "Click here to sort";
                    }
                }
                else if (binding)
                {
                    cell.Text = string.IsNullOrEmpty(column.HeaderText) ? "&nbsp;" : column.HeaderText;
                }
            }
            if (binding)
            {
                OnItemDataBound(new GridItemEventArgs(header));
            }

            for (int i = 0; i < data.Count; i++)
            {
                GridDataItem item = new GridDataItem(table, i);
                item.ID = "r" + i.ToString(CultureInfo.InvariantCulture);
                item.CssClass = i % 2 == 0 ? "rgRow" : "rgAltRow";
                table.Rows.Add(item);
                AddLeadingCells(item, false);
                foreach (GridColumn column in columns)
                {
                    TableCell cell = new TableCell();
                    cell.Visible = column.Visible;
                    cell.ApplyStyle(column.ItemStyle);
                    item.Cells.Add(cell);
                    column.InitializeCell(cell);
                }
                if (binding)
                {
                    item.DataItem = data[i];
                    for (int c = 0; c < columns.Count; c++)
                    {
                        columns[c].BindCell(item.Cells[GridDataItem.LeadingCells + c], data[i]);
                    }
                    item.DataBind();
                    OnItemDataBound(new GridItemEventArgs(item));
                }
                items.Add(item);
            }

            if (data.Count == 0)
            {
                TableRow noRecords = new TableRow();
                noRecords.ID = "nr";
                noRecords.CssClass = "rgNoRecords";
                TableCell cell = new TableCell();
                cell.ColumnSpan = Math.Max(1, span);
                cell.Text = HttpUtilityEncode(table.NoMasterRecordsText);
                noRecords.Cells.Add(cell);
                table.Rows.Add(noRecords);
            }

            if (AllowPaging)
            {
                GridPagerItem pager = BuildPager(table, span);
                if (binding)
                {
                    OnItemDataBound(new GridItemEventArgs(pager));
                }
            }
        }

        private GridPagerItem BuildPager(GridTableView table, int span)
        {
            int pageCount = (int)(ViewState["PageCount"] ?? 1);
            int totalCount = (int)(ViewState["TotalCount"] ?? 0);
            int current = CurrentPageIndex;

            GridPagerItem pager = new GridPagerItem(table);
            pager.ID = "p";
            pager.CssClass = "rgPager";
            pager.TableSection = TableRowSection.TableFooter;
            TableCell cell = new TableCell();
            cell.ColumnSpan = Math.Max(1, span);
            pager.Cells.Add(cell);

            if (current > 0)
            {
                cell.Controls.Add(PagerLink("prev", "&lt;", current, "Previous Page"));
            }
            for (int page = 1; page <= pageCount; page++)
            {
                cell.Controls.Add(new LiteralControl(" "));
                if (page - 1 == current)
                {
                    cell.Controls.Add(new LiteralControl("<span class=\"rgCurrentPage\">" + page.ToString(CultureInfo.InvariantCulture) + "</span>"));
                }
                else
                {
                    cell.Controls.Add(PagerLink("page" + page.ToString(CultureInfo.InvariantCulture), page.ToString(CultureInfo.InvariantCulture), page, "Page " + page.ToString(CultureInfo.InvariantCulture)));
                }
            }
            if (current < pageCount - 1)
            {
                cell.Controls.Add(new LiteralControl(" "));
                cell.Controls.Add(PagerLink("next", "&gt;", current + 2, "Next Page"));
            }

            cell.Controls.Add(new LiteralControl(" <span class=\"rgPageSize\">Page size: </span>"));
            RadComboBox pageSizeComboBox = new RadComboBox();
            pageSizeComboBox.ID = "PageSizeComboBox";
            pageSizeComboBox.AutoPostBack = true;
            List<int> sizes = new List<int> { 10, 20, 50 };
            if (!sizes.Contains(PageSize)) sizes.Add(PageSize);
            sizes.Sort();
            foreach (int size in sizes)
            {
                RadComboBoxItem sizeItem = new RadComboBoxItem(size.ToString(CultureInfo.InvariantCulture));
                sizeItem.Selected = size == PageSize;
                pageSizeComboBox.Items.Add(sizeItem);
            }
            pageSizeComboBox.SelectedIndexChanged += PageSizeComboBoxChanged;
            cell.Controls.Add(pageSizeComboBox);
            cell.Controls.Add(new LiteralControl(string.Format(CultureInfo.InvariantCulture,
                " <span class=\"rgInfoPart\">{0} items in {1} pages</span>", totalCount, pageCount)));

            table.Rows.Add(pager);
            return pager;
        }

        private static LinkButton PagerLink(string id, string text, int page, string title)
        {
            LinkButton link = new LinkButton();
            link.ID = id;
            link.Text = text;
            link.ToolTip = title;
            link.CommandName = "Page";
            link.CommandArgument = page.ToString(CultureInfo.InvariantCulture);
            link.CausesValidation = false;
            return link;
        }

        private static void AddLeadingCells(TableRow row, bool header)
        {
            for (int i = 0; i < GridDataItem.LeadingCells; i++)
            {
                TableCell cell = header ? new TableHeaderCell() : new TableCell();
                cell.Visible = false;
                row.Cells.Add(cell);
            }
        }

        private static string HttpUtilityEncode(string text)
        {
            return System.Web.HttpUtility.HtmlEncode(text ?? string.Empty);
        }

        private static string[] AutoColumnNames(object dataItem)
        {
            List<string> names = new List<string>();
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(dataItem))
            {
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                    || type == typeof(DateTime) || type == typeof(Guid))
                {
                    names.Add(property.Name);
                }
            }
            return names.ToArray();
        }

        private static void Sort(List<object> list, string expression, bool descending)
        {
            List<KeyValuePair<object, object>> keyed = new List<KeyValuePair<object, object>>();
            foreach (object dataItem in list)
            {
                keyed.Add(new KeyValuePair<object, object>(GridBoundColumn.Eval(dataItem, expression), dataItem));
            }
            // A stable sort: equal keys keep their order.
            List<int> order = new List<int>();
            for (int i = 0; i < keyed.Count; i++) order.Add(i);
            order.Sort((a, b) =>
            {
                int result = CompareKeys(keyed[a].Key, keyed[b].Key);
                if (descending) result = -result;
                return result != 0 ? result : a.CompareTo(b);
            });
            list.Clear();
            foreach (int i in order) list.Add(keyed[i].Value);
        }

        private static int CompareKeys(object a, object b)
        {
            bool aNull = a == null || a is DBNull;
            bool bNull = b == null || b is DBNull;
            if (aNull || bNull) return aNull == bNull ? 0 : (aNull ? -1 : 1);
            if (a is string || b is string) return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCultureIgnoreCase);
            try
            {
                return Comparer.Default.Compare(a, b);
            }
            catch (ArgumentException)
            {
                return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCultureIgnoreCase);
            }
        }
    }

    /// <summary>Stand-in for Telerik's GridTableView: the grid's &lt;table&gt; (RadGrid.MasterTableView).</summary>
    [ParseChildren(true)]
    [PersistChildren(false)]
    public class GridTableView : Table
    {
        private readonly RadGrid owner;
        private readonly GridColumnCollection columns = new GridColumnCollection();

        internal GridTableView(RadGrid owner)
        {
            this.owner = owner;
            CssClass = "rgMasterTable";
            NoMasterRecordsText = "No records to display.";
            RenderColumns = new List<GridColumn>();
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridColumnCollection Columns
        {
            get { return columns; }
        }

        /// <summary>Accepted from markup (the project's code reads no data key).</summary>
        [TypeConverter(typeof(StringArrayConverter))]
        public string[] DataKeyNames { get; set; }

        public string NoMasterRecordsText { get; set; }

        public int PageSize
        {
            get { return owner.PageSize; }
            set { owner.PageSize = value; }
        }

        public int CurrentPageIndex
        {
            get { return owner.CurrentPageIndex; }
            set { owner.CurrentPageIndex = value; }
        }

        public bool AllowPaging
        {
            get { return owner.AllowPaging; }
            set { owner.AllowPaging = value; }
        }

        public bool AllowSorting
        {
            get { return owner.AllowSorting; }
            set { owner.AllowSorting = value; }
        }

        public bool AutoGenerateColumns
        {
            get { return owner.AutoGenerateColumns; }
            set { owner.AutoGenerateColumns = value; }
        }

        // The columns of the rows built last (declared, then generated), in cell order after the leading cells.
        internal IList<GridColumn> RenderColumns { get; set; }
    }

    /// <summary>Stand-in: a row of the grid.</summary>
    public abstract class GridItem : TableRow, INamingContainer, IDataItemContainer
    {
        private readonly GridTableView ownerTableView;
        private readonly int itemIndex;

        internal GridItem(GridTableView ownerTableView, int itemIndex)
        {
            this.ownerTableView = ownerTableView;
            this.itemIndex = itemIndex;
        }

        public GridTableView OwnerTableView
        {
            get { return ownerTableView; }
        }

        /// <summary>The data item while binding (null on postbacks that rebuild the rows from ViewState).</summary>
        public object DataItem { get; set; }

        public int ItemIndex
        {
            get { return itemIndex; }
        }

        int IDataItemContainer.DataItemIndex
        {
            get { return itemIndex; }
        }

        int IDataItemContainer.DisplayIndex
        {
            get { return itemIndex; }
        }
    }

    /// <summary>Stand-in: the header row.</summary>
    public class GridHeaderItem : GridItem
    {
        internal GridHeaderItem(GridTableView ownerTableView)
            : base(ownerTableView, -1)
        {
        }
    }

    /// <summary>Stand-in: the pager row; FindControl("PageSizeComboBox") gives its page size RadComboBox.</summary>
    public class GridPagerItem : GridItem
    {
        internal GridPagerItem(GridTableView ownerTableView)
            : base(ownerTableView, -1)
        {
        }
    }

    /// <summary>Stand-in: a data row; item["UniqueName"] is the cell of that column.</summary>
    public class GridDataItem : GridItem
    {
        // Telerik's rows start with an expand cell and a row-indicator cell; here they are empty and not rendered.
        internal const int LeadingCells = 2;

        internal GridDataItem(GridTableView ownerTableView, int itemIndex)
            : base(ownerTableView, itemIndex)
        {
        }

        public TableCell this[string columnUniqueName]
        {
            get
            {
                IList<GridColumn> columns = OwnerTableView.RenderColumns;
                for (int i = 0; i < columns.Count; i++)
                {
                    if (string.Equals(columns[i].UniqueName, columnUniqueName, StringComparison.Ordinal))
                    {
                        return Cells[LeadingCells + i];
                    }
                }
                throw new ArgumentException("No grid column has the UniqueName '" + columnUniqueName + "'.", "columnUniqueName");
            }
        }
    }

    /// <summary>Stand-in: the data items of the grid's current page.</summary>
    public class GridDataItemCollection : ReadOnlyCollection<GridDataItem>
    {
        internal GridDataItemCollection(IList<GridDataItem> items)
            : base(items)
        {
        }
    }
}
