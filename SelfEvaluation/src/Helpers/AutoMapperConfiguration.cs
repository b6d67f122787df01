/*
 * Registers AutoMapper maps for the evaluation form model in one static configuration. Same-type
 * maps copy one entity's values onto another entity of that type, but leave the destination's key
 * and its links to parent or child entities as they were. The maps from the Json types build form
 * objects, fields and choices from JSON-shaped data. Those maps keep the incoming Id, but they
 * leave the owning entity, PropertiesJson and field values unset. Each Json properties map belongs
 * to the object or field map just above it. Configure must run before any Mapper.Map call that
 * relies on these maps.
 */
using System;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Entities.FormObjects;
using AutoMapper;

namespace SelfEvaluation.Helpers
{
    /// <summary>
    /// Holds no state; all its work is in the static Configure.
    /// </summary>
    public class AutoMapperConfiguration
    {
        /// <summary>
        /// Empty; Configure is static, so callers need no instance.
        /// </summary>
        public AutoMapperConfiguration() { }

        /// <summary>
        /// Each CreateMap only records a rule; nothing is mapped here. Inside the lambda, the name
        /// Mapper is the configuration being built, not the static class. Because of the Include
        /// list on the base map, mapping a FormObjectBase whose runtime type is TableObject uses
        /// the TableObject rules, so its Fields stay untouched.
        /// </summary>
        public static void Configure()
        {
            // AutoMapper's static API takes every map inside one Initialize call.
            Mapper.Initialize(Mapper =>
            {
            // With Id and FormObjects ignored, mapping one Evaluation onto an existing one
            // overwrites its plain properties while its key and form object collection stay as
            // they were. Any change to form objects must be applied separately.
            Mapper.CreateMap<Evaluation, Evaluation>()
            .ForMember(d => d.Id, o => o.Ignore())
            .ForMember(d => d.FormObjects, o => o.Ignore());


            //Form object base mapping
            Mapper.CreateMap<FormObjectBase, FormObjectBase>()
                .Include<CheckboxesObject, CheckboxesObject>()
                .Include<DropDownObject, DropDownObject>()
                .Include<EmailAddressObject, EmailAddressObject>()
                .Include<FileUploadObject, FileUploadObject>()
                .Include<LineBreakObject, LineBreakObject>()
                .Include<ParagraphTextObject, ParagraphTextObject>()
                .Include<PredefinedTextObject, PredefinedTextObject>()
                .Include<SeparatorObject, SeparatorObject>()
                .Include<SingleLineTextObject, SingleLineTextObject>()
                .Include<TableObject, TableObject>()
                .Include<CheckedParagraphObject, CheckedParagraphObject>();


            //SQL Form object mapping
            Mapper.CreateMap<CheckboxesObject, CheckboxesObject>()
            .ForMember(d => d.Id, o => o.Ignore())
            .ForMember(d => d.Evaluation, o => o.Ignore())
            .ForMember(d => d.Fields, o => o.Ignore())
            .ForMember(d => d.DetailsObject, o => o.Ignore());

            // Unlike the checkbox map, there is no Fields rule here; only Id, Evaluation and
            // DetailsObject are held back on the destination.
            Mapper.CreateMap<DropDownObject, DropDownObject>()
            .ForMember(d => d.Id, o => o.Ignore())
            .ForMember(d => d.Evaluation, o => o.Ignore())
            .ForMember(d => d.DetailsObject, o => o.Ignore());

            // Simple objects keep only Id and Evaluation on the destination; every other member
            // with a matching name is overwritten from the source.
            Mapper.CreateMap<EmailAddressObject, EmailAddressObject>()
            .ForMember(d => d.Id, o => o.Ignore())
            .ForMember(d => d.Evaluation, o => o.Ignore());

            // Same two ignores as the email map, so the upload object stays attached to its
            // current evaluation.
            Mapper.CreateMap<FileUploadObject, FileUploadObject>()
            .ForMember(d => d.Id, o => o.Ignore())
            .ForMember(d => d.Evaluation, o => o.Ignore());

            Mapper.CreateMap<LineBreakObject, LineBreakObject>()
            .ForMember(d => d.Id, o => o.Ignore())
            .ForMember(d => d.Evaluation, o => o.Ignore());

            // Same two ignores as the other simple objects.
            Mapper.CreateMap<ParagraphTextObject, ParagraphTextObject>()
            .ForMember(d => d.Id, o => o.Ignore())
            .ForMember(d => d.Evaluation, o => o.Ignore());

            Mapper.CreateMap<PredefinedTextObject, PredefinedTextObject>()
            .ForMember(d => d.Id, o => o.Ignore())
            .ForMember(d => d.Evaluation, o => o.Ignore());

            Mapper.CreateMap<SeparatorObject, SeparatorObject>()
            .ForMember(d => d.Id, o => o.Ignore())
            .ForMember(d => d.Evaluation, o => o.Ignore());

            Mapper.CreateMap<SingleLineTextObject, SingleLineTextObject>()
            .ForMember(d => d.Id, o => o.Ignore())
            .ForMember(d => d.Evaluation, o => o.Ignore());

            // As with CheckboxesObject, Fields is held back, so the destination's own field
            // collection is not replaced by the source's.
            Mapper.CreateMap<TableObject, TableObject>()
            .ForMember(d => d.Id, o => o.Ignore())
            .ForMember(d => d.Evaluation, o => o.Ignore())
            .ForMember(d => d.Fields, o => o.Ignore());

            // Holds back Fields as well as the usual Id and Evaluation.
            Mapper.CreateMap<CheckedParagraphObject, CheckedParagraphObject>()
            .ForMember(d => d.Id, o => o.Ignore())
            .ForMember(d => d.Evaluation, o => o.Ignore())
            .ForMember(d => d.Fields, o => o.Ignore());

            // Same two ignores as the other simple objects.
            Mapper.CreateMap<FileDownloadObject, FileDownloadObject>()
            .ForMember(d => d.Id, o => o.Ignore())
            .ForMember(d => d.Evaluation, o => o.Ignore());

            //SQL Object Field mapping
            Mapper.CreateMap<CheckboxField, CheckboxField>()
            .ForMember(d => d.Id, o => o.Ignore())
            .ForMember(d => d.FormObject, o => o.Ignore());

            // Field maps hold back Id and the FormObject back-reference, so a copied field stays
            // attached to the object it already belongs to.
            Mapper.CreateMap<DropDownField, DropDownField>()
            .ForMember(d => d.Id, o => o.Ignore())
            .ForMember(d => d.FormObject, o => o.Ignore());

            Mapper.CreateMap<FileUploadField, FileUploadField>()
            .ForMember(d => d.Id, o => o.Ignore())
            .ForMember(d => d.FormObject, o => o.Ignore());

            Mapper.CreateMap<TextAreaField, TextAreaField>()
            .ForMember(d => d.Id, o => o.Ignore())
            .ForMember(d => d.FormObject, o => o.Ignore());

            // Same rules as the other field maps.
            Mapper.CreateMap<TextBoxField, TextBoxField>()
            .ForMember(d => d.Id, o => o.Ignore())
            .ForMember(d => d.FormObject, o => o.Ignore());

            //SQL Choice mapping
            Mapper.CreateMap<Choice, Choice>()
            .ForMember(d => d.Id, o => o.Ignore())
            .ForMember(d => d.Field, o => o.Ignore());

            ////Json Form object mapping
            Mapper.CreateMap<JsonFormObject, CheckboxesObject>()
            .ForMember(d => d.Fields, o => o.Ignore())
            .ForMember(d => d.Evaluation, o => o.Ignore())
            .ForMember(d => d.PropertiesJson, o => o.Ignore());
            // Members of JsonFormObjectProperties are matched to CheckboxesObjectProperties by
            // name. No member is ignored, so if the configuration were validated, any unmatched
            // destination member would be reported.
            Mapper.CreateMap<JsonFormObjectProperties, CheckboxesObjectProperties>();

            // Fields is ignored, so this map builds no child fields; the JsonFormField maps below
            // handle fields.
            Mapper.CreateMap<JsonFormObject, CheckedParagraphObject>()
            .ForMember(d => d.Fields, o => o.Ignore())
            .ForMember(d => d.Evaluation, o => o.Ignore())
            .ForMember(d => d.PropertiesJson, o => o.Ignore());
            Mapper.CreateMap<JsonFormObjectProperties, CheckedParagraphObjectProperties>();

            // Only Evaluation and PropertiesJson are ignored here, so Id, like every other
            // name-matched member, comes from the JSON source.
            Mapper.CreateMap<JsonFormObject, DropDownObject>()
            .ForMember(d => d.Evaluation, o => o.Ignore())
            .ForMember(d => d.PropertiesJson, o => o.Ignore());
            Mapper.CreateMap<JsonFormObjectProperties, DropDownObjectProperties>();

            Mapper.CreateMap<JsonFormObject, EmailAddressObject>()
            .ForMember(d => d.Evaluation, o => o.Ignore())
            .ForMember(d => d.PropertiesJson, o => o.Ignore());
            // Properties are matched by member name, as with the other Json properties maps.
            Mapper.CreateMap<JsonFormObjectProperties, EmailAddressObjectProperties>();

            Mapper.CreateMap<JsonFormObject, FileUploadObject>()
            .ForMember(d => d.Evaluation, o => o.Ignore())
            .ForMember(d => d.PropertiesJson, o => o.Ignore());
            Mapper.CreateMap<JsonFormObjectProperties, FileUploadObjectProperties>();

            // Same rules as the other simple JSON object maps.
            Mapper.CreateMap<JsonFormObject, LineBreakObject>()
            .ForMember(d => d.Evaluation, o => o.Ignore())
            .ForMember(d => d.PropertiesJson, o => o.Ignore());
            Mapper.CreateMap<JsonFormObjectProperties, LineBreakObjectProperties>();

            Mapper.CreateMap<JsonFormObject, ParagraphTextObject>()
            .ForMember(d => d.Evaluation, o => o.Ignore())
            .ForMember(d => d.PropertiesJson, o => o.Ignore());
            Mapper.CreateMap<JsonFormObjectProperties, ParagraphTextObjectProperties>();

            Mapper.CreateMap<JsonFormObject, PredefinedTextObject>()
            .ForMember(d => d.Evaluation, o => o.Ignore())
            .ForMember(d => d.PropertiesJson, o => o.Ignore());
            Mapper.CreateMap<JsonFormObjectProperties, PredefinedTextObjectProperties>();

            Mapper.CreateMap<JsonFormObject, SeparatorObject>()
            .ForMember(d => d.Evaluation, o => o.Ignore())
            .ForMember(d => d.PropertiesJson, o => o.Ignore());
            Mapper.CreateMap<JsonFormObjectProperties, SeparatorObjectProperties>();

            Mapper.CreateMap<JsonFormObject, SingleLineTextObject>()
            .ForMember(d => d.Evaluation, o => o.Ignore())
            .ForMember(d => d.PropertiesJson, o => o.Ignore());
            Mapper.CreateMap<JsonFormObjectProperties, SingleLineTextObjectProperties>();

            // Fields is ignored here too, so a table built from JSON gets no fields from this map.
            Mapper.CreateMap<JsonFormObject, TableObject>()
            .ForMember(d => d.Fields, o => o.Ignore())
            .ForMember(d => d.Evaluation, o => o.Ignore())
            .ForMember(d => d.PropertiesJson, o => o.Ignore());
            Mapper.CreateMap<JsonFormObjectProperties, TableObjectProperties>();

            // FileDownloadObject gets a JSON map and a properties map like the other object types.
            Mapper.CreateMap<JsonFormObject, FileDownloadObject>()
            .ForMember(d => d.Evaluation, o => o.Ignore())
            .ForMember(d => d.PropertiesJson, o => o.Ignore());
            Mapper.CreateMap<JsonFormObjectProperties, FileDownloadObjectProperties>();

            //Json Object Field mapping

            Mapper.CreateMap<JsonFormField, CheckboxField>()
            .ForMember(d => d.FormObject, o => o.Ignore())
            .ForMember(d => d.PropertiesJson, o => o.Ignore())
            .ForMember(d => d.Value, o => o.Ignore());
            // Pairs with the checkbox field map above; properties are matched by name.
            Mapper.CreateMap<JsonFormFieldProperties, CheckboxFieldProperties>();

            // Value is ignored, so a field built from JSON keeps whatever Value the destination
            // instance already has.
            Mapper.CreateMap<JsonFormField, DropDownField>()
            .ForMember(d => d.FormObject, o => o.Ignore())
            .ForMember(d => d.PropertiesJson, o => o.Ignore())
            .ForMember(d => d.Value, o => o.Ignore());
            Mapper.CreateMap<JsonFormFieldProperties, DropDownFieldProperties>();

            Mapper.CreateMap<JsonFormField, FileUploadField>()
            .ForMember(d => d.FormObject, o => o.Ignore())
            .ForMember(d => d.PropertiesJson, o => o.Ignore())
            .ForMember(d => d.Value, o => o.Ignore());
            Mapper.CreateMap<JsonFormFieldProperties, FileUploadFieldProperties>();

            // Same three ignores as the other JSON field maps.
            Mapper.CreateMap<JsonFormField, TextAreaField>()
            .ForMember(d => d.FormObject, o => o.Ignore())
            .ForMember(d => d.PropertiesJson, o => o.Ignore())
            .ForMember(d => d.Value, o => o.Ignore());
            Mapper.CreateMap<JsonFormFieldProperties, TextAreaFieldProperties>();

            Mapper.CreateMap<JsonFormField, TextBoxField>()
            .ForMember(d => d.FormObject, o => o.Ignore())
            .ForMember(d => d.PropertiesJson, o => o.Ignore())
            .ForMember(d => d.Value, o => o.Ignore());
            // The choice map after this line ignores only Field, so a choice's Id, unlike the SQL
            // choice map, is taken from the JSON source.
            Mapper.CreateMap<JsonFormFieldProperties, TextBoxFieldProperties>();

            //JSON Choice mapping
            Mapper.CreateMap<JsonChoice, Choice>()
            .ForMember(d => d.Field, o => o.Ignore());
            });
        }
    }
}
