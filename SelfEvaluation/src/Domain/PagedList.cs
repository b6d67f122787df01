/*
 * List of one page's items, plus the total row count and the page's row bounds.
 */
using System.Collections.Generic;
using NHibernate;

namespace SelfEvaluation.Domain
{
    public class PagedList<T> : List<T>
    {
        public int TotalRows { get; set; }

        public int StartRow { get; set; }
        
        public int EndRow { get; set; }
    }
}
