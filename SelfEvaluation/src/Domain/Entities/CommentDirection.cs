/*
 * Which way a comment goes: upward, downward, or from faculty to supervisor.
 */
namespace SelfEvaluation.Domain.Entities
{
    public enum CommentDirection
    {
        Up,
        Down,
        FacultyToSupervisor
    }
}
