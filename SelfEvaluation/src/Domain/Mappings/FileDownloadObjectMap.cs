/*
 * Maps the FileDownloadObject subclass onto its parent's mapping, adding only its PropertiesJson
 * column.
 */
using SelfEvaluation.Domain.Entities.FormObjects;
using FluentNHibernate.Mapping;

namespace SelfEvaluation.Domain.Mappings
{
    public class FileDownloadObjectMap : SubclassMap<FileDownloadObject>
    {
        public FileDownloadObjectMap()
        {
            Map(x => x.PropertiesJson).Column("PropertiesJson");
        }
    }
}
