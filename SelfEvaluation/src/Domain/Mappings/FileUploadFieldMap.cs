/*
 * Maps FileUploadField as an NHibernate subclass, storing PropertiesJson in the Properties column.
 */
using FluentNHibernate.Mapping;
using SelfEvaluation.Domain.Entities.FormObjects;

namespace SelfEvaluation.Domain.Mappings
{
	public class FileUploadFieldMap : SubclassMap<FileUploadField>
	{
		public FileUploadFieldMap()
			: base()
		{
			Map(x => x.PropertiesJson).Column("Properties");
		}
	}
}
