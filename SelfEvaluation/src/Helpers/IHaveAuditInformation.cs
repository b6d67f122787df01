/*
 * Who created and last updated an object, and when each of these happened.
 */
using System;

namespace SelfEvaluation.Helpers
{
    public interface IHaveAuditInformation
    {
        DateTime CreatedAt { get; set; }
        string CreatedBy { get; set; }
        DateTime UpdatedAt { get; set; }
        string UpdatedBy { get; set; }
    }
}
