/*
 * Maps EmailTemplate to the EmailTemplates table. The Key column is bracketed because KEY is a
 * reserved word in SQL Server.
 */
using System.Web;
using SelfEvaluation.Domain.Entities;
using FluentNHibernate.Mapping;

namespace SelfEvaluation.Domain.Mappings
{
    public class EmailTemplateMape : ClassMap<EmailTemplate>
    {
        public EmailTemplateMape()
        {
            Table("EmailTemplates");
            Id(x => x.Id);
            Map(x => x.Key).Column("[Key]");
            Map(x => x.Text);
        }
    }
}
