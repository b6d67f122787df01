// STAND-IN for Telerik's RadScriptManager (Telerik.Web.UI, a paid control suite that is not served here). Own code;
// declared by the designer files and code-behind of FacultyProfile, Admin/Evaluations/List, Admin/FormFiles/List,
// Admin/Reminders/Reminders, Admin/ReminderTemplates/List, Admin/Users/List, DelegateQueue,
// EditResponse and ViewResponse (SelfEvaluation/src); the code calls none of its members. It is System.Web's
// ScriptManager, adding nothing. See MarkupGuide.cs for markup.
using System.Web.UI;

namespace Telerik.Web.UI
{
    /// <summary>Stand-in for Telerik's RadScriptManager: System.Web's ScriptManager.</summary>
    public class RadScriptManager : ScriptManager
    {
    }
}
