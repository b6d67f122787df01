/*
 * Maps FormObjectBase to the FormObjects table. The ObjectType column selects each row's subclass,
 * and EvaluationId references its evaluation.
 */
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Domain.Mappings
{
	public class FormObjectBaseMap : ClassMap<FormObjectBase>
	{
		public FormObjectBaseMap()
		{
			Table("FormObjects");

			DiscriminateSubClassesOnColumn("ObjectType");

			Id(x => x.Id);
			Map(x => x.ObjectKey);
			Map(x => x.Position);

			References(x => x.Evaluation).Column("EvaluationId");
		}
	}
}
