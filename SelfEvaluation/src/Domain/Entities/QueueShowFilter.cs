namespace SelfEvaluation.Domain.Entities
{
    // The queue pages offer two filters: All and ActionRequired. The plugins' queries name the second one
    // each in their own words; those names are the same member.
    public enum QueueShowFilter
    {
        All,
        ActionRequired,
        /// <summary>
        /// The aliases share one value, so a switch cannot list two of them, and ToString may give
        /// any of their names.
        /// </summary>
        Active = ActionRequired,
        ItemsThatRequireAction = ActionRequired,
        AwaitingYourApproval = ActionRequired,
        InMyQueue = ActionRequired,
        MyQueue = ActionRequired,
        ShowResponsesInMyQueue = ActionRequired,
        ReadyForDelegate = ActionRequired,
        Received = ActionRequired,
        CurrentlyChecking = ActionRequired,
        CanEdit = ActionRequired,
        Minimal = ActionRequired
    }
}
