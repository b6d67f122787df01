namespace SelfEvaluation.Domain.Entities
{
    public enum ResponsePrivilege
    {
        /// <summary>
        /// All is the zero member, so an unset privilege reads as All.
        /// </summary>
        All,
        View,
        Edit,
        Print,
        Submit,
        Approve,
        Reject,
        Revise,
        Reopen,
        Unlock,
        Certify,
        Assess,
        CommentDownward,
        CommentUpward,
        ViewDownwardComments,
        ViewUpwardComments,
        ViewAssessments,
        ManageAddenda,
        ManageCurriculumVitae,
        DocumentCompliance,
        ViewCompliance,
        DocumentMeetingDate,
        ViewMeetingDate,
        PublicPortfolio,
        CanViewIndexed,
        CanPrintIndexed,
        CanApproveIndexed,
        CanDenyIndexed,
        CanRouteIndexed,
        CanAssignMeetingIndexed,
        CanBreakOrIgnoreStep,
        CanMapToPrimary,
        // The pages' MoveNext and MovePrevious are the Partners privilege manager's Submit (given to the
        // current step's user and to administrators) and Revise (given to the current step's reviewer only).
        MoveNext = Submit,
        MovePrevious = Revise,
        // The Galrovia privilege manager's names for the same privileges: its reviewer at the current step
        // approves (assesses), routes the response on, or denies it (returns it).
        CanView = View,
        CanEdit = Edit,
        CanPrint = Print,
        CanApprove = Assess,
        /// <summary>
        /// CanRoute and CanDeny resolve through MoveNext and MovePrevious to Submit and Revise.
        /// Since aliases share one value, a switch cannot list two of them as separate cases.
        /// </summary>
        CanRoute = MoveNext,
        CanDeny = MovePrevious,
        CanReopen = Reopen,
        CanAssignMeeting = DocumentMeetingDate
    }
}
