/*
 * Represents one row of a user list for administration, carrying only the user's id and display
 * fields. It implements IEntity, but Save and Delete throw NotSupportedException, so this type can
 * be read but never written or removed through those methods.
 */
namespace SelfEvaluation.Domain.Entities
{
    using System;
    using System.Data.SqlClient;
    using NHibernate.Criterion;

    /// <summary>
    /// Every field starts null, including the nullable UserId, until a loader fills it.
    /// </summary>
    public class UserAdminListItem : IEntity
    {
        #region Private Properties
        int? _userId = null;
        string _displayName = null;
        string _userType = null;
        string _departmentName = null;
        string _primaryDivisionName = null;
        string _primaryDelegateDisplayName = null;
        #endregion

        #region Public Properties
        public int? UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public string UserType
        {
            get { return _userType; }
            set { _userType = value; }
        }

        public string DepartmentName
        {
            get { return _departmentName; }
            set { _departmentName = value; }
        }

        public string PrimaryDivisionName
        {
            get { return _primaryDivisionName; }
            set { _primaryDivisionName = value; }
        }

        public string PrimaryDelegateDisplayName
        {
            get { return _primaryDelegateDisplayName; }
            set { _primaryDelegateDisplayName = value; }
        }
        #endregion

        /// <summary>
        /// Any call fails with NotSupportedException. Persisting or deleting users has to go
        /// through another entity.
        /// </summary>
        public void Save(SqlCommand command)
        {
            throw new NotSupportedException();
        }

        public void Delete(SqlCommand command)
        {
            throw new NotSupportedException();
        }
    }
}
