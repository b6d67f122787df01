/*
 * Holds paging and sorting settings for a query: starting row, page size, sort column name and the
 * Web Forms SortDirection.
 */
using System.Web.UI.WebControls;

namespace SelfEvaluation.Domain
{
	public class PagedQueryConfiguration
	{
		private int _startRow;
		private int _pageSize;
		private string _sortColumn;
		private SortDirection _sortDirection;

		public int StartRow
		{
			get { return _startRow; }
			set { _startRow = value; }
		}

		public int PageSize
		{
			get { return _pageSize; }
			set { _pageSize = value; }
		}

		public string SortColumn
		{
			get { return _sortColumn; }
			set { _sortColumn = value; }
		}

		public SortDirection SortDirection
		{
			get { return _sortDirection; }
			set { _sortDirection = value; }
		}
	}
}
