/*
 * Holds one evaluation row and the form objects that make up its form, and can copy or resync
 * them. An evaluation is built either empty or from a SqlDataReader row; both start with an empty
 * set of form objects. Clone makes a copy in two passes. The first pass clones every form object
 * and attaches it to the new evaluation. The second re-points each checkbox or drop-down details
 * link at the matching copy by ObjectKey. UpdateSubmissionData walks the same set and sends one
 * batched SQL command. It prunes and relabels stored response values so they match the current
 * checkbox fields, table fields and drop-down choices.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Iesi.Collections.Generic;
using Newtonsoft.Json;
using SelfEvaluation.Domain.Entities.FormObjects;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Domain.Entities
{
    public class Evaluation : IEntity
    {
        public virtual int Id { get; set; }
        public virtual int? Year { get; set; }
        public virtual string ReviewType { get; set; }
        public virtual string Status { get; set; }
        public virtual int LastFormScopeUniqueId { get; set; }
        
        /// <summary>
        /// Json.NET leaves the department out when an evaluation is serialized.
        /// </summary>
        [JsonIgnore()]
        public virtual Department Department { get; set; }

        /// <summary>
        /// Insertion-ordered set of this evaluation's form objects; display order comes from each
        /// object's Position, not from this set's order.
        /// </summary>
        public virtual ISet<FormObjectBase> FormObjects { get; set; }
        
        public Evaluation()
        {
            // LinkedHashSet keeps the order in which objects are added, so enumerating it is
            // repeatable.
            FormObjects = new LinkedHashSet<FormObjectBase>();
        }

        /// <summary>
        /// Id, DepartmentId and LastFormScopeUniqueId must convert to a value, since reading Value
        /// on an empty nullable throws InvalidOperationException; only Year may stay null.
        /// </summary>
        public Evaluation(SqlDataReader reader)
        {
            Id = reader["Id"].ToNullableInt().Value;
            // Only the department's Id is filled; every other Department member stays at its
            // default.
            Department = new Department() { Id = DBValue.ToNullableInt(reader["DepartmentId"]).Value };
            Year = reader["Year"].ToNullableInt();
            Status = reader["Status"].ToString();
            LastFormScopeUniqueId = reader["LastFormScopeUniqueId"].ToNullableInt().Value;
            // Form objects are not read from the row, so the set starts empty.
            FormObjects = new LinkedHashSet<FormObjectBase>();
        }

        /// <summary>
        /// The form objects in position order; unless all are asked for, the static ones (which hold no values) are trimmed.
        /// </summary>
        public virtual List<FormObjectBase> TrimmedFormObjects(bool includeAll)
        {
            // OrderBy is stable, so objects with the same Position keep the set's order.
            return FormObjects.Where(x => includeAll || x is ISingleFieldFormObject || x is IMultipleFieldFormObject).OrderBy(x => x.Position).ToList();
        }

        /// <summary>
        /// Returns a new evaluation holding a clone of every form object, each pointed back at the
        /// new evaluation.
        /// </summary>
        public virtual Evaluation Clone()
        {
            var evaluation = new Evaluation();
            // Copies this evaluation's members onto the new instance as the configured AutoMapper
            // map dictates.
            AutoMapper.Mapper.Map(this, evaluation);

            foreach (var formObject in FormObjects)
            {
                var currFormObject = formObject;
                var clonedObject = ((IFormObject)currFormObject).Clone();
                // Each copy must belong to the new evaluation, not to this one.
                clonedObject.Evaluation = evaluation;

                evaluation.FormObjects.Add((FormObjectBase)clonedObject);
            }

            // This pass runs only after every copy exists, because a details object may come later
            // in the set than the object that points to it.
            foreach (var formObject in FormObjects)
            {
                var currFormObject = formObject;

                if (currFormObject is CheckboxesObject && (currFormObject as CheckboxesObject).DetailsObject != null)
                {
                    var checkboxesObject = currFormObject as CheckboxesObject;
                    // Copies are found by ObjectKey, so keys must be unique within the evaluation.
                    // If the checkbox copy is not found, the assignment below throws; if the
                    // paragraph copy is missing, DetailsObject becomes null.
                    var cloneCheckboxesObject = evaluation.FormObjects.FirstOrDefault(x => x.ObjectKey == checkboxesObject.ObjectKey) as CheckboxesObject;
                    var cloneParagraphTextObject = evaluation.FormObjects.FirstOrDefault(x => x.ObjectKey == checkboxesObject.DetailsObject.ObjectKey) as ParagraphTextObject;

                    cloneCheckboxesObject.DetailsObject = cloneParagraphTextObject;
                }
                else if (currFormObject is DropDownObject && (currFormObject as DropDownObject).DetailsObject != null)
                {
                    var checkboxesObject = currFormObject as DropDownObject;
                    var cloneDropDownObject = evaluation.FormObjects.FirstOrDefault(x => x.ObjectKey == checkboxesObject.ObjectKey) as DropDownObject;
                    var cloneParagraphTextObject = evaluation.FormObjects.FirstOrDefault(x => x.ObjectKey == checkboxesObject.DetailsObject.ObjectKey) as ParagraphTextObject;

                    cloneDropDownObject.DetailsObject = cloneParagraphTextObject;
                }
            }

            return evaluation;
        }

        /// <summary>
        /// Uses the caller's command, whose connection must be open whenever there is SQL to run.
        /// Checkbox and drop-down objects lose rows for fields or choices that no longer exist, and
        /// their remaining rows are relabelled with the current text. Table objects only lose rows
        /// for removed fields, and other object types add nothing.
        /// </summary>
        public virtual void UpdateSubmissionData(SqlCommand command)
        {
            // One counter serves all objects so every parameter name in the batch is unique: two
            // checkbox fields followed by one drop-down choice give @stringValue1, @stringValue2
            // and @stringValue3.
            var parameterCounter = 1;
            var sql = new StringBuilder();

            foreach (var formObject in FormObjects)
            {
                var currFormObject = formObject;

                if (currFormObject is CheckboxesObject)
                {
                    var chkObject = (CheckboxesObject)currFormObject;
                    var chkFieldCSV = chkObject.Fields.Select(x => x.Id.ToString()).ToList();
                    sql.Append("DELETE FROM ");
                    sql.Append("    ResponseValues ");
                    sql.Append("WHERE ");
                    sql.Append("    FormObjectId = " + currFormObject.Id + " ");
                    // With field Ids 4 and 7 this keeps rows for those fields and deletes any
                    // other row with a FieldId; with no fields left, every row with a FieldId for
                    // this object is deleted.
                    sql.Append(chkFieldCSV.Count > 0 ? "    AND FieldId NOT IN (" + string.Join(",", chkFieldCSV.ToArray()) + ") " : "    AND FieldId IS NOT NULL ");

                    foreach (var field in chkObject.Fields)
                    {
                        sql.Append("UPDATE ");
                        sql.Append("    ResponseValues ");
                        sql.Append("SET ");
                        // Rewrites the stored text for each remaining field so existing responses
                        // carry the field's current label.
                        sql.Append("    StringValue = @stringValue" + parameterCounter.ToString() + " ");
                        sql.Append("WHERE ");
                        sql.Append("    FormObjectId = " + currFormObject.Id + " ");
                        sql.Append("    AND FieldId = " + field.Id + " ");
                        
                        command.Parameters.Add("@stringValue" + parameterCounter.ToString(), System.Data.SqlDbType.NText).Value = field.Properties.LabelText.ToDbString();
                        parameterCounter++;
                    }
                }
                else if (currFormObject is TableObject)
                {
                    var tblObject = (TableObject)currFormObject;
                    var tblFieldCSV = tblObject.Fields.Select(x => x.Id.ToString()).ToList();
                    sql.Append("DELETE FROM ");
                    sql.Append("    ResponseValues ");
                    sql.Append("WHERE ");
                    sql.Append("    FormObjectId = " + currFormObject.Id + " ");
                    sql.Append(tblFieldCSV.Count > 0 ? "    AND FieldId NOT IN (" + string.Join(",", tblFieldCSV.ToArray()) + ") " : "    AND FieldId IS NOT NULL ");
                }
                else if (currFormObject is DropDownObject)
                {
                    var dropDownObject = (DropDownObject)currFormObject;
                    var dropDownFieldCSV = dropDownObject.Field.Choices.Select(x => x.Id.ToString()).ToList();
                    sql.Append("DELETE FROM ");
                    sql.Append("    ResponseValues ");
                    sql.Append("WHERE ");
                    sql.Append("    FormObjectId = " + currFormObject.Id + " ");
                    // Drop-down rows are matched by IntValue against the current choice Ids rather
                    // than by FieldId, so rows whose IntValue is no longer a choice are removed.
                    sql.Append(dropDownFieldCSV.Count > 0 ? "    AND IntValue NOT IN (" + string.Join(",", dropDownFieldCSV.ToArray()) + ") " : "    AND IntValue IS NOT NULL ");

                    foreach (var choice in dropDownObject.Field.Choices)
                    {
                        sql.Append("UPDATE ");
                        sql.Append("    ResponseValues ");
                        sql.Append("SET ");
                        sql.Append("    StringValue = @stringValue" + parameterCounter.ToString() + " ");
                        sql.Append("WHERE ");
                        sql.Append("    FormObjectId = " + currFormObject.Id + " ");
                        sql.Append("    AND IntValue = " + choice.Id + " ");

                        command.Parameters.Add("@stringValue" + parameterCounter.ToString(), System.Data.SqlDbType.NText).Value = choice.Text.ToDbString();
                        parameterCounter++;
                    }
                }
            }

            // When no form object produced SQL the command is never executed, so an evaluation
            // without checkbox, table or drop-down objects touches no data.
            if (!string.IsNullOrEmpty(sql.ToString()))
            {
                command.CommandText = sql.ToString();
                command.ExecuteNonQuery();
            }
        }

        public virtual void Save(SqlCommand command)
        {
            throw new System.NotImplementedException();
        }

        public virtual void Delete(SqlCommand command)
        {
            throw new System.NotImplementedException();
        }
    }
}
