/*
 * Moves a response between workflow steps and supplies the step buttons' text and the users each
 * step could go to. MoveToStep and MoveToPreviousStep name the receiving user; MoveToNextStep and
 * Recall take only the acting one.
 */
using System.Collections.Generic;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Plugins
{
    public interface IWorkflowPlugin
    {
        void Recall(Response response, User user);
        void MoveToStep(Response response, User fromUser, User toUser);
        void MoveToNextStep(Response response, User user);
        void MoveToPreviousStep(Response response, User fromUser, User toUser);
        string GetNextStepButtonText(Response response, User user);
        string GetPreviousStepButtonText(Response response, User user);
        List<LookupListItem<User>> GetNextStepUsers(Response response, User user);
        List<LookupListItem<User>> GetPreviousStepUsers(Response response, User user);
    }
}
