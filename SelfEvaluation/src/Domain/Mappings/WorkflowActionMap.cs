/*
 * Maps WorkflowAction to the WorkflowActions table. Id, Action and Timestamp map by property name.
 * Many-to-one links go to its Response and to two users, told apart by the ResponseId,
 * ActingUserId and TargetUserId columns.
 */
using System;
using System.Web;
using NHibernate.Mapping;
using FluentNHibernate;
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Mappings
{
    public class WorkflowActionMap : ClassMap<WorkflowAction>
    {
        public WorkflowActionMap()
        {
            Table("WorkflowActions");

            Id(x => x.Id);
            Map(x => x.Action);
            Map(x => x.Timestamp);

            References<Response>(x => x.Response, "ResponseId");
            References<User>(x => x.ActingUser, "ActingUserId");
            References<User>(x => x.TargetUser, "TargetUserId");
        }
    }
}
