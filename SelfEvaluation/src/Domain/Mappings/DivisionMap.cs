/*
 * Maps divisions to the Divisions table with a department reference. Subdivisions are keyed by
 * DivisionId, loaded sorted by name, and receive every cascaded operation.
 */
using System.Linq;
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Mappings
{
    public class DivisionMap : ClassMap<Division>
    {
        public DivisionMap()
        {
            Table("Divisions");

            Id(x => x.Id);
            Map(x => x.Name);
            Map(x => x.Active);

            References(x => x.Department).Column("DepartmentId");
            HasMany<Subdivision>(x => x.Subdivisions)
                .OrderBy("Name")
                .KeyColumn("DivisionId")
                .Cascade.All();
        }
    }
}
