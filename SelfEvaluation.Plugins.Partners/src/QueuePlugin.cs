/*
 * Serves the queue screens of the Partners system by building a repository and an entity query for
 * each request and returning the resulting lists. The faculty, system and year-filter lists each
 * come straight from one query. The delegate queue view also chooses its page title, link
 * visibility and item query from the user's type. The class has no fields, so calls share no
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelfEvaluation.Plugins.Partners.Queries;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;

namespace SelfEvaluation.Plugins.Partners
{
    /// <summary>
    /// Implementation of queue plugin specific to Partners system.
    /// </summary>
    public class QueuePlugin : IQueuePlugin
    {
        /// <summary>
        /// Gets all queue items for the specified user.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns></returns>
        public List<FacultyQueueItem> GetFacultyQueueItems(User user)
        {
            EntityRepository<FacultyQueueItem> facultyQueueItemRepository = new EntityRepository<FacultyQueueItem>();
            return facultyQueueItemRepository.GetList(new FacultyQueueItemsEntityQuery(user));
        }

        /// <summary>
        /// Gets a view object of queue items for the specified user and filters.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="showFilter">The show filter.</param>
        /// <param name="yearFilter">The year filter.</param>
        /// <param name="nameFilter">The name filter.</param>
        /// <param name="config">The config.</param>
        /// <returns></returns>
        public DelegateQueueView GetDelegateQueueView(User user, QueueShowFilter showFilter, int? yearFilter, string nameFilter, PagedQueryConfiguration config)
        {
            EntityRepository<User> userRepository = new EntityRepository<User>();
            // The list holds the user and their superiors in the order the query returns them. The
            // search for toUser starts at the position right after the user.
            List<User> users = userRepository.GetList(new UserByIdAndSuperiorsQuery(user.Id));
            // If the user is missing from the list, index is -1 and toUserIndex becomes
            // users.Count, which leaves toUser null.
            int index = users.FindIndex(x => x.Id == user.Id);
            int toUserIndex = index >= 0 ? index + 1 : users.Count;
            User toUser = null;
            // Users flagged ExcludeFromWorkflow are skipped. For example, with users [self, B
            // excluded, C], the search starts at 1, skips B and stops at C. If every later user is
            // excluded, the index reaches Count and toUser stays null.
            while (toUserIndex < users.Count && users[toUserIndex].ExcludeFromWorkflow)
            {
                toUserIndex++;
            }
            if (toUserIndex < users.Count)
            {
                toUser = users[toUserIndex];
            }

            EntityRepository<DelegateQueueItem> delegateQueueItemRepository = new EntityRepository<DelegateQueueItem>();
            DelegateQueueView view = new DelegateQueueView();
            // These column titles and button captions are set for every user type, including types
            // that match no branch below.
            view.PrimaryDelegateColumnTitle = "Primary Delegate";
            view.SecondaryDelegateColumnTitle = "Secondary Delegate";
            view.MoveNextButtonText = "Submit";
            view.MovePreviousButtonText = "Return";
            // The exact user type string picks the page title, which links are shown and which
            // delegate query supplies the items. The show, year and name filters are passed
            // unchanged to that query.
            if (user.UserType == "Faculty")
            {
                view.PageTitle = "Reviewer Queue";
                view.ShowAdminHomeLink = false;
                view.ShowMyEvaluationsLink = true;
                view.QueueItems = QueryRunner.GetList<DelegateQueueItem>(new DelegateQueueItemsForDelegateQuery(user, showFilter, yearFilter, nameFilter));
            }
            else if (user.UserType == "Subdivision Chief")
            {
                view.PageTitle = "Subdivision Chief Queue";
                view.ShowAdminHomeLink = false;
                view.ShowMyEvaluationsLink = true;
                view.QueueItems = QueryRunner.GetList<DelegateQueueItem>(new DelegateQueueItemsForSubdivisionChiefQuery(user, showFilter, yearFilter, nameFilter));
            }
            else if (user.UserType == "Division Chief")
            {
                view.PageTitle = "Division Chief Queue";
                view.ShowAdminHomeLink = false;
                view.ShowMyEvaluationsLink = true;
                view.QueueItems = QueryRunner.GetList<DelegateQueueItem>(new DelegateQueueItemsForDivisionChiefQuery(user, showFilter, yearFilter, nameFilter));
            }
            else if (user.UserType == "Department Chair")
            {
                view.PageTitle = "Department Chair Queue";
                view.ShowAdminHomeLink = false;
                view.ShowMyEvaluationsLink = false;
                view.QueueItems = QueryRunner.GetList<DelegateQueueItem>(new DelegateQueueItemsForDepartmentChairQuery(user, showFilter, yearFilter, nameFilter));
            }
            else if (user.UserType == "Faculty Administrator")
            {
                // Only the administrator branch shows the admin home link. Department Chair hides
                // both links, and the faculty and chief types show only My Evaluations.
                view.PageTitle = "Administrator Queue";
                view.ShowMyEvaluationsLink = false;
                view.ShowAdminHomeLink = true;
                view.QueueItems = QueryRunner.GetList<DelegateQueueItem>(new DelegateQueueItemsForFacultyAdminQuery(user, showFilter, yearFilter, nameFilter));
            }
            // For any other user type, such as System Administrator, QueueItems is not set here,
            // and the view carries only the shared titles and captions.
            return view;
        }

        /// <summary>
        /// Gets all system queue items matching the specified filters.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="yearFilter">The year filter.</param>
        /// <param name="departmentFilter">The department filter.</param>
        /// <param name="divisionFilter">The division filter.</param>
        /// <param name="nameFilter">The name filter.</param>
        /// <param name="config">The config.</param>
        /// <returns></returns>
        public List<SystemQueueItem> GetSystemQueueItems(User user, int? yearFilter, int? departmentFilter, int? divisionFilter, string nameFilter, PagedQueryConfiguration config)
        {
            EntityRepository<SystemQueueItem> systemQueueItemRepository = new EntityRepository<SystemQueueItem>();
            // The year, department, division and name filters all go to one query object together
            // with the user.
            return systemQueueItemRepository.GetList(new SystemQueueItemsQuery(user, yearFilter, departmentFilter, divisionFilter, nameFilter));
        }

        /// <summary>
        /// Gets a select list of available filter year values.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns></returns>
        public List<LookupListItem<int>> GetDelegateQueueYearFilterValues(User user)
        {
            EntityRepository<LookupListItem<int>> delegateQueueYearFilterValueRepository = new EntityRepository<LookupListItem<int>>();
            // The year list query takes no arguments, so the user passed in does not change the
            // values returned.
            return delegateQueueYearFilterValueRepository.GetList(new YearsForDelegateQueueYearsFilterQuery());
        }
    }
}
