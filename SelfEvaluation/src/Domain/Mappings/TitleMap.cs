/*
 * Maps the Title entity to the Titles table, persisting Id, Text and TitleType through Fluent
 * NHibernate.
 */
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Mappings
{
    public class TitleMap : ClassMap<Title>
    {
        public TitleMap()
        {
            Table("Titles");

            Id(x => x.Id);
            Map(x => x.Text);
            Map(x => x.TitleType);
        }
    }
}
