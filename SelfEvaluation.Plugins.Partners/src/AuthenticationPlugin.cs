using System;
using System.Web;
using System.Collections.Generic;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain;
using SelfEvaluation.Plugins.Partners.Helpers;
using SelfEvaluation.Helpers;
using SelfEvaluation.Domain.Queries;

namespace SelfEvaluation.Plugins.Partners
{
	/// <summary>
	/// Plugin for the Partners site that handles type of authentication and authorization for user login.
	/// </summary>
	public class AuthenticationPlugin : IAuthenticationPlugin
	{
		#region IAuthenticationPlugin Members

		/// <summary>
		/// Determines whether the user is authenticated or has an active session
		/// </summary>
		/// <see cref="IAuthenticationPlugin" />
		public bool IsAuthenticated()
		{
			// An existing session login takes precedence; the server variable is read only when
			// the session holds no login.
			if (HttpContext.Current.Session["UserLogin"] != null && HttpContext.Current.Session["UserLogin"].ToString() != string.Empty)
			{
				return true;
			}
			else if (HttpContext.Current.Request.ServerVariables["HTTP_CT_REMOTE_USER"] != null && HttpContext.Current.Request.ServerVariables["HTTP_CT_REMOTE_USER"] != String.Empty)
			{
				// The HTTP_ prefix means this value comes from a request header. Copying it into
				// the session lets later requests in the same session pass the first check without
				// it.
				HttpContext.Current.Session["UserLogin"] = HttpContext.Current.Request.ServerVariables["HTTP_CT_REMOTE_USER"];
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Determines whether a given user name and password is valid
		/// </summary>
		/// <param name="login">The user name</param>
		/// <param name="password">The password</param>
		/// <returns>True if the entered data is valid, false otherwise</returns>
		/// <see cref="IAuthenticationPlugin" />
		public bool IsValidUser(string login, string password)
		{
			// In the Development and Coverage environments any login and password is accepted.
			if (EnvironmentHelper.CurrentRuntimeEnvironment() == RuntimeEnvironment.Development ||
			EnvironmentHelper.CurrentRuntimeEnvironment() == RuntimeEnvironment.Coverage)
			{
				return true;
			}
			else
			{
				return SecurityHelpers.AuthenticateUser(login, password);
			}
		}

		/// <summary>
		/// Determines whether this user has a valid configuration in the main database.
		/// </summary>
		/// <param name="user">The user.</param>
		/// <returns>True if the configuration is ok; false otherwise</returns>
		public bool HasValidConfiguration(User user)
		{
			// Both administrator types skip the department and workflow checks. Department chairs
			// skip only the workflow check, which requires at least two workflow steps.
			if (user.UserType != "System Administrator" &&
				user.UserType != "Faculty Administrator" &&
				user.Department == null)
			{
				return false;
			}
			else if (user.UserType != "System Administrator" &&
				user.UserType != "Faculty Administrator" &&
				user.UserType != "Department Chair" &&
				user.WorkflowSteps.Count < 2)
			{
				return false;
			}
			else if (user.UserType != "System Administrator" &&
				user.UserType != "Faculty Administrator" &&
				user.UserType != "Department Chair" &&
				user.EvaluationRequired == "Yes" &&
				user.WorkflowSteps.Count < 2)
			{
				return false;
			}
			else if (user.PrimaryDelegate != null && user.Id == user.PrimaryDelegate.Id)
			{
				return false;
			}
			else if (user.SecondaryDelegate != null && user.Id == user.SecondaryDelegate.Id)
			{
				return false;
			}

			else
			{
				EntityRepository<User> rep = new EntityRepository<User>();

				try
				{
					// Only whether this query throws matters here; any exception marks the
					// configuration invalid.
					List<User> users = rep.GetList(new UserByIdAndSuperiorsQuery(user.Id));
				}
				catch (Exception)
				{
					return false;
				}

				return true;
			}
		}
		#endregion
	}
}
