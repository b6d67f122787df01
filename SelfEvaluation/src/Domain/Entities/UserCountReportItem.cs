/*
 * One read-only row of a user-count report, placing a user under a department, division and
 * subdivision together with user and appointment types. Ids are nullable, so a row can lack any
 * level of the hierarchy or a user. Save and Delete throw NotSupportedException, so the rows can
 * only be loaded.
 */
using System;
using System.Data.SqlClient;

namespace SelfEvaluation.Domain.Entities
{
    public class UserCountReportItem : IEntity
    {
        /// <summary>
        /// Each Id is paired with a Name field. When an Id is null, the Name beside it is not set
        /// by anything in this class.
        /// </summary>
        private int? _departmentId;
        private string _departmentName;
        private int? _divisionId;
        private string _divisionName;
        private int? _subdivisionId;
        private string _subdivisionName;
        private int? _userId;
        private string _userDisplayName;
        private string _userType;
        private string _appointmentType;

        public int? DepartmentId
        {
            get { return _departmentId; }
            set { _departmentId = value; }
        }

        public string DepartmentName
        {
            get { return _departmentName; }
            set { _departmentName = value; }
        }

        public int? DivisionId
        {
            get { return _divisionId; }
            set { _divisionId = value; }
        }

        public string DivisionName
        {
            get { return _divisionName; }
            set { _divisionName = value; }
        }

        public int? SubdivisionId
        {
            get { return _subdivisionId; }
            set { _subdivisionId = value; }
        }

        public string SubdivisionName
        {
            get { return _subdivisionName; }
            set { _subdivisionName = value; }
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

        public string UserType
        {
            get { return _userType; }
            set { _userType = value; }
        }

        public string AppointmentType
        {
            get { return _appointmentType; }
            set { _appointmentType = value; }
        }

        /// <summary>
        /// Passing a report row to EntityRepository.Save or Delete throws here, before any SQL is
        /// run.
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
