/*
 * Maps Department to the Departments table with Id, Name and Active columns; Divisions load
 * ordered by Name through DepartmentId, and every operation on a department cascades to them.
 */
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Mappings
{
    public class DepartmentMap : ClassMap<Department>
    {
        public DepartmentMap()
        {
            Table("Departments");
            Id(x => x.Id);
            Map(x => x.Name);
            Map(x => x.Active);
            HasMany(x => x.Divisions).OrderBy("Name").KeyColumn("DepartmentId").Cascade.All();
        }
    }
}
