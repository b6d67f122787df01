/*
 * Report row combining department, division and subdivision, a selected answer, user and response
 * details, a meeting date and primary and secondary delegates; every id and the date are nullable
 * so rows can lack any of them. It implements IEntity but cannot be persisted through it.
 */
using System;
using System.Web;
using System.Data.SqlClient;
using AutoMapper;
using Newtonsoft.Json;
using SelfEvaluation.Helpers;
using SelfEvaluation.Domain.Repositories;

namespace SelfEvaluation.Domain.Entities
{
    public class OppeGroupedReportItem : IEntity
    {
        public int? DepartmentId { get; set; }
        public string DepartmentName { get; set; }
        public int? DivisionId { get; set; }
        public string DivisionName { get; set; }
        public int? SubdivisionId { get; set; }
        public string SubdivisionName { get; set; }
        public string SelectedAnswer { get; set; }
        public int? UserId { get; set; }
        public string UserDisplayName { get; set; }
        public string UserType { get; set; }
        public string ResponseType { get; set; }
        public DateTime? MeetingDate { get; set; }
        public int? PrimaryDelegateId { get; set; }
        public string PrimaryDelegateDisplayName { get; set; }
        public int? SecondaryDelegateId { get; set; }
        public string SecondaryDelegateDisplayName { get; set; }


        /// <summary>
        /// Save and Delete both throw NotSupportedException, so any caller that tries to write or
        /// remove a row through IEntity fails.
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
