/*
 * An action that takes request parameters and returns a string.
 */
using System.Collections.Specialized;

namespace SelfEvaluation.HttpActions
{
    public interface IHttpAction
    {
        string Execute(NameValueCollection requestParams);
    }
}
