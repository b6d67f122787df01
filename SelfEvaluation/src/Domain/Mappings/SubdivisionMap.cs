using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities;
namespace SelfEvaluation.Domain.Mappings
{
    /// <summary>
    /// Maps the Entity and Database together.
    /// </summary>
    public class SubdivisionMap : ClassMap<Subdivision>
    {
        /// <summary>
        /// Creates a new instance of SubdivisionMap and sets all mapping properties.
        /// </summary>
        public SubdivisionMap()
        {
            Table("Subdivisions");
            Id(x => x.Id);
            Map(x => x.Name);
            Map(x => x.Active);
            // Many-to-one link to the parent division through the DivisionId column.
            References<Division>(x => x.Division).Column("DivisionId");
        }
    }
}
