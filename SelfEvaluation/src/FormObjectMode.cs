/*
 * The modes a form object view works in: building, editing or viewing.
 */
namespace SelfEvaluation
{
    public enum FormObjectMode
    {
        Build,
        Edit,
        View
    }
}
