/*
 * Types that give their audit values as a name-to-value dictionary.
 */
using System.Collections.Generic;

namespace SelfEvaluation.Domain
{
    public interface IAuditable
    {
        Dictionary<string, object> AuditData();
    }
}
