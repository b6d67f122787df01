/*
 * Plain carrier for a choice's id, text, position and active flag.
 */
namespace SelfEvaluation.Helpers
{
    public class JsonChoice
    {
        public int Id { get; set; }
        public string Text { get; set; }
        public int Position { get; set; }
        public bool Active { get; set; }
    }
}
