namespace SelfEvaluation.Domain.Entities
{
    public enum QueueShowFilter
    {
        All,
        Active,
        ActionRequired,
        ItemsThatRequireAction,
        AwaitingYourApproval,
        InMyQueue,
        MyQueue,
        ShowResponsesInMyQueue,
        ReadyForDelegate,
        Received,
        CurrentlyChecking,
        CanEdit,
        Minimal
    }
}
