/*
 * Report row for one user's review: three optional yes/no answers with comments, plus meeting date
 * and user and response details. Save and Delete both throw NotSupportedException.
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
    public class OppeIndividualReportItem : IEntity
    {
        /// <summary>
        /// Nullable bools allow three states, so null keeps "no answer recorded" apart from false.
        /// </summary>
        public bool? OppeClinicalCredentials { get; set; }
        public bool? OppeQualityAssessed { get; set; }
        public bool? OppeIssuesDiscussed { get; set; }
        public string OppeComments { get; set; }

        public DateTime? MeetingDate { get; set; }
        public int? UserId { get; set; }
        public string UserDisplayName { get; set; }
        public string UserType { get; set; }
        public string ResponseType { get; set; }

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
