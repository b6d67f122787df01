/*
 * Serves the queue screens by pairing each request with a query object and running it. The faculty
 * queue, system queue and year-filter lists go straight through an EntityRepository. The delegate
 * queue view first loads the user and their superiors. It then chooses a page title, navigation
 * links and queue query by exact matches on the user's UserType string. Button and column captions
 * are the same for every user type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Queries;

namespace SelfEvaluation.Plugins.Galrovia
{
	public class QueuePlugin : IQueuePlugin
	{
		public List<FacultyQueueItem> GetFacultyQueueItems(User user)
		{
			EntityRepository<FacultyQueueItem> repository = new EntityRepository<FacultyQueueItem>();
			List<FacultyQueueItem> items = repository.GetList(new Queries.FacultyQueueItemsEntityQuery(user));
			return items;
		}

		public DelegateQueueView GetDelegateQueueView(User user, 
			QueueShowFilter showFilter, int? yearFilter, string nameFilter,
			PagedQueryConfiguration config)
		{
			// Retrieve the supervisory users for this user in order, starting
			// with the person
			EntityRepository<User> userRepo = new EntityRepository<User>();
			// Returns the user followed by their chain of superiors in order. The loop below skips
			// superiors marked ExcludeFromWorkflow to reach the first one who takes part in
			// workflow.
			List<User> supervisoryUsers = userRepo.GetList(new UserByIdAndSuperiorsQuery(user.Id));

			int userIndex = supervisoryUsers.FindIndex(x => x.Id == user.Id);
			// If the user is missing from the list, the search starts past the end and no
			// supervisor is chosen. Example: with [user, A, B] and A excluded, the index moves
			// from 1 to 2, giving B.
			int startingSupervisor = userIndex >= 0 ? userIndex + 1 : supervisoryUsers.Count;
			User nextSupervisor = null;
			while (startingSupervisor < supervisoryUsers.Count &&
				supervisoryUsers[startingSupervisor].ExcludeFromWorkflow)
			{
				startingSupervisor++;
			}
			if (startingSupervisor < supervisoryUsers.Count)
			{
				nextSupervisor = supervisoryUsers[startingSupervisor];
			}

			EntityRepository<DelegateQueueItem> repository = new EntityRepository<DelegateQueueItem>();
			DelegateQueueView view = new DelegateQueueView();
			view.PrimaryDelegateColumnTitle = "Primary Delegate";
			view.SecondaryDelegateColumnTitle = "Secondary Delegate";
			view.MoveNextButtonText = "Submit";
			view.MovePreviousButtonText = "Return";

			// These are exact, case-sensitive string comparisons. A type not listed here, such as
			// 'System Administrator', gets a view that has only the captions set above, with no
			// page title or queue items.
			if (user.UserType == "Faculty")
			{
				view.PageTitle = "Delegate Queue";
				view.ShowAdminHomeLink = false;
				view.ShowMyEvaluationsLink = true;
				view.QueueItems = QueryRunner.GetList<DelegateQueueItem>(new Queries.DelegateQueueItemsForDelegateQuery(user,
					showFilter, yearFilter, nameFilter));
			}
			else if (user.UserType == "Subdivision Chief")
			{
				view.PageTitle = "Subdivision Chief Queue";
				view.ShowAdminHomeLink = false;
				view.ShowMyEvaluationsLink = true;
				view.QueueItems = QueryRunner.GetList<DelegateQueueItem>(new Queries.DelegateQueueItemsForSubdivisionChiefQuery(user, showFilter, yearFilter, nameFilter));
			}
			else if (user.UserType == "Division Chief")
			{
				view.PageTitle = "Division Chief Queue";
				view.ShowAdminHomeLink = false;
				view.ShowMyEvaluationsLink = true;
				view.QueueItems = QueryRunner.GetList<DelegateQueueItem>(new Queries.DelegateQueueItemsForDivisionChiefQuery(user, 
					showFilter, yearFilter, nameFilter));
			}
			else if (user.UserType == "Department Chair")
			{
				view.PageTitle = "Department Chair Queue";
				view.ShowAdminHomeLink = false;
				// Department chairs and administrators do not get the My Evaluations link; only
				// administrators get the admin home link.
				view.ShowMyEvaluationsLink = false;
				view.QueueItems = QueryRunner.GetList<DelegateQueueItem>(
					new Queries.DelegateQueueItemsForDepartmentChairQuery(user,
					showFilter, yearFilter, nameFilter));
			}
			else if (user.UserType == "Faculty Administrator")
			{
				view.PageTitle = "Administrator Queue";
				view.ShowMyEvaluationsLink = false;
				view.ShowAdminHomeLink = true;
				view.QueueItems = QueryRunner.GetList<DelegateQueueItem>(
					new Queries.DelegateQueueItemsForFacultyAdminQuery(user, showFilter, yearFilter, nameFilter));
			}
			
			return view;
		}

		public List<SystemQueueItem> GetSystemQueueItems(User user, int? yearFilter, int? departmentFilter, 
			int? divisionFilter, string nameFilter, PagedQueryConfiguration config)
		{
			EntityRepository<SystemQueueItem> repository = new EntityRepository<SystemQueueItem>();
			// Forwards the viewer and all four filters to SystemQueueItemsQuery, which decides
			// which rows qualify.
			List<SystemQueueItem> items = repository.GetList(new Queries.SystemQueueItemsQuery(user, yearFilter,
				departmentFilter, divisionFilter, nameFilter));
			return items;
		}

		public List<LookupListItem<int>> GetDelegateQueueYearFilterValues(User user)
		{
			EntityRepository<LookupListItem<int>> repository = new EntityRepository<LookupListItem<int>>();
			// The year options come from a query built without arguments, so they do not vary with
			// the user.
			List<LookupListItem<int>> years = repository.GetList(new Queries.YearsForDelegateQueueYearsFilterQuery());
			return years;
		}
	}
}
