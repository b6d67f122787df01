/*
 * Builds the faculty, delegate and system queues for a user. The delegate and system queues take
 * year and name filters and a paging configuration, and the delegate queue also takes a
 * QueueShowFilter.
 */
using System.Collections.Generic;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Plugins
{
    public interface IQueuePlugin
    {
        List<FacultyQueueItem> GetFacultyQueueItems(User user);
        DelegateQueueView GetDelegateQueueView(User user, QueueShowFilter showFilter, int? yearFilter, string nameFilter, PagedQueryConfiguration config);
        List<SystemQueueItem> GetSystemQueueItems(User user, int? yearFilter, int? departmentFilter, int? divisionFilter, string nameFilter, PagedQueryConfiguration config);
        /// <summary>
        /// SystemQueue also fills its year list from these delegate-queue values.
        /// </summary>
        List<LookupListItem<int>> GetDelegateQueueYearFilterValues(User user);
    }
}
