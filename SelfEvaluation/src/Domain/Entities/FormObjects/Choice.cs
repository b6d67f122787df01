using Newtonsoft.Json;

namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public class Choice
    {
        public virtual int Id { get; set; }

        /// <summary>
        /// Field is left out of JSON output, so a serialized choice does not carry its parent
        /// field.
        /// </summary>
        [JsonIgnore]
        public virtual FormFieldBase Field { get; set; }

        public virtual string Text { get; set; }

        public virtual int Position { get; set; }

        public virtual bool Active { get; set; }

        /// <summary>
        /// Fills a new Choice from this one through AutoMapper's Choice-to-Choice map, so the
        /// copied members depend on that map's setup.
        /// </summary>
        public virtual Choice Clone()
        {
            Choice choice = new Choice();
            AutoMapper.Mapper.Map<Choice, Choice>(this, choice);
            return choice;
        }
    }
}
