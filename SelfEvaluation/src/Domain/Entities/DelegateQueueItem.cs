/*
 * Carries one response as it appears in a delegate's queue: the owning user and both delegate
 * names, the response type, CV file and status, level, review type and status text, plus four
 * flags telling which queue actions are offered. Values arrive only through the public setters,
 * and the type holds no logic of its own. Both IEntity persistence methods throw
 * NotSupportedException, so an instance must never be handed to code that calls Save or Delete.
 */
using System;
using System.Web;
using System.Data.SqlClient;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Domain.Entities
{
    /// <summary>
    /// A response shown in a delegate's queue, with the actions the delegate may take on it.
    /// </summary>
    public class DelegateQueueItem : IEntity
    {
        // private variables

        private int? _userId = null;
        /// <summary>
        /// The constructor sets the three display names and Level, ReviewType and Status to empty
        /// strings, but ResponseType and CvFileName stay null until assigned, so code reading those
        /// two must allow null.
        /// </summary>
        private string _userDisplayName;
        private string _primaryDelegateDisplayName;
        private string _secondaryDelegateDisplayName;
        /// <summary>
        /// Null on either id means the value was never set, and the constructor leaves both unset.
        /// </summary>
        private int? _responseId = null;
        private string _responseType;
        private string _cvFileName;
        /// <summary>
        /// Holds the enum's default value until a caller assigns one.
        /// </summary>
        private CvStatus _cvStatus;
        private string _level;
        private string _reviewType;
        private string _status;
        /// <summary>
        /// All four action flags start false, so a new item offers no view, move or recall action
        /// until a caller grants it.
        /// </summary>
        private bool _canView = false;
        private bool _canMoveToNext = false;
        private bool _canMoveToPrevious = false;
        private bool _canRecall = false;

        // public properties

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
        public string PrimaryDelegateDisplayName
        {
            get { return _primaryDelegateDisplayName; }
            set { _primaryDelegateDisplayName = value; }
        }
        public string SecondaryDelegateDisplayName
        {
            get { return _secondaryDelegateDisplayName; }
            set { _secondaryDelegateDisplayName = value; }
        }
        public int? ResponseId
        {
            get { return _responseId; }
            set { _responseId = value; }
        }
        public string ResponseType
        {
            get { return _responseType; }
            set { _responseType = value; }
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
        public bool CanMoveToNext
        {
            get { return _canMoveToNext; }
            set { _canMoveToNext = value; }
        }
        public bool CanMoveToPrevious
        {
            get { return _canMoveToPrevious; }
            set { _canMoveToPrevious = value; }
        }
        public bool CanRecall
        {
            get { return _canRecall; }
            set { _canRecall = value; }
        }

        // constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DelegateQueueItem()
        {
            // Empty strings keep these six properties from being null on a freshly built item; for
            // example, a queue row with no secondary delegate shows an empty name rather than
            // null.
            UserDisplayName = string.Empty;
            PrimaryDelegateDisplayName = string.Empty;
            SecondaryDelegateDisplayName = string.Empty;
            Level = string.Empty;
            ReviewType = string.Empty;
            Status = string.Empty;
        }

        // public methods

        /// <summary>
        /// Save this entity.
        /// </summary>
        /// <param name="command">Microsoft SQL Server command to execute.</param>
        public void Save(SqlCommand command)
        {
            // not used as this is just a view
            throw new NotSupportedException();
        }

        /// <summary>
        /// Delete this entity.
        /// </summary>
        /// <param name="command">Microsoft SQL Server command to execute.</param>
        public void Delete(SqlCommand command)
        {
            // not used as this is just a view
            throw new NotSupportedException();
        }
    }
}
