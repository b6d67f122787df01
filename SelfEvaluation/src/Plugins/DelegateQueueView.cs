/*
 * View model for a delegate queue page: page title, column headings, move button texts, flags for
 * two navigation links, and the queue items. The queue starts as an empty list, so callers can add
 * items without a null check.
 */
using System.Collections.Generic;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Plugins
{
    public class DelegateQueueView
    {
        public string PageTitle { get; set; }
        public string PrimaryDelegateColumnTitle { get; set; }
        public string SecondaryDelegateColumnTitle { get; set; }
        public string MoveNextButtonText { get; set; }
        public string MovePreviousButtonText { get; set; }
        public bool ShowMyEvaluationsLink { get; set; }
        public bool ShowAdminHomeLink { get; set; }
        public List<DelegateQueueItem> QueueItems { get; set; }

        public DelegateQueueView()
        {
            QueueItems = new List<DelegateQueueItem>();
        }
    }
}
