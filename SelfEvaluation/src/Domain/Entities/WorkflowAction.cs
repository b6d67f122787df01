/*
 * Records one workflow step: an action string with optional timestamp, the Response it concerns,
 * and the acting and target users. Members are virtual for NHibernate proxies; Save and Delete do
 * nothing.
 */
using System;
using System.Web;
using System.Data.SqlClient;
using AutoMapper;
using SelfEvaluation.Helpers;
using SelfEvaluation.Domain.Repositories;

namespace SelfEvaluation.Domain.Entities
{
    public class WorkflowAction : IEntity
    {
        public virtual int Id { get; set; }
        public virtual string Action { get; set; }
        public virtual DateTime? Timestamp { get; set; }
        public virtual Response Response { get; set; }
        public virtual User ActingUser { get; set; }
        public virtual User TargetUser { get; set; }

        public virtual void Save(SqlCommand command) { }
        public virtual void Delete(SqlCommand command) { }
    }
}
