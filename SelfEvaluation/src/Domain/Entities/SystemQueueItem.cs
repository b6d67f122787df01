/*
 * A read-only row for a queue listing that carries department, division, user, response, CV and
 * status fields. Save and Delete throw NotSupportedException, so passing one to
 * EntityRepository.Save or Delete fails; items are only built by queries. UserId and ResponseId
 * are nullable, so a row can stand without a user or a response.
 */
using System;
using System.Data.SqlClient;

namespace SelfEvaluation.Domain.Entities
{
    public class SystemQueueItem : IEntity
    {
        private string _departmentName;
        private string _primaryDivisionName;
        private string _secondaryDivisionName;
        private int? _userId;
        private string _userDisplayName;
        private int? _responseId;
        private string _cvFileName;
        /// <summary>
        /// Holds the enum's default value until it is set.
        /// </summary>
        private CvStatus _cvStatus;
        private string _level;
        private string _reviewType;
        private string _status;
        /// <summary>
        /// Unlike CanDelete, this flag has an explicit backing field. Both default to false.
        /// </summary>
        private bool _canView;

        public bool CanDelete { get; set; }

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

        public string SecondaryDivisionName
        {
            get { return _secondaryDivisionName; }
            set { _secondaryDivisionName = value; }
        }

        public int? UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        public string UserDisplayName
        {
            get { return _userDisplayName; }
            set { _userDisplayName = value; }
        }

        public int? ResponseId
        {
            get { return _responseId; }
            set { _responseId = value; }
        }

        public string CvFileName
        {
            get { return _cvFileName; }
            set { _cvFileName = value; }
        }

        public CvStatus CvStatus
        {
            get { return _cvStatus; }
            set { _cvStatus = value; }
        }

        public string Level
        {
            get { return _level; }
            set { _level = value; }
        }

        public string ReviewType
        {
            get { return _reviewType; }
            set { _reviewType = value; }
        }

        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public bool CanView
        {
            get { return _canView; }
            set { _canView = value; }
        }

        /// <summary>
        /// Sets most text fields to empty so listings can show them without null checks.
        /// DepartmentName and CvFileName are not set here and stay null.
        /// </summary>
        public SystemQueueItem()
        {
            PrimaryDivisionName = string.Empty;
            SecondaryDivisionName = string.Empty;
            UserDisplayName = string.Empty;
            Level = string.Empty;
            ReviewType = string.Empty;
            Status = string.Empty;
        }

        /// <summary>
        /// Rows are built from query results and cannot be written back.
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
