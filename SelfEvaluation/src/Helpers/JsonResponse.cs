/*
 * Reply envelope with Status, To, Html, Data and Message members; Data takes any object, and unset
 * members stay null.
 */
using System.Web;
using System.Web.Script.Serialization;
using SelfEvaluation.Configuration;

namespace SelfEvaluation.Helpers
{
    public class JsonResponse
    {
        public string Status { get; set; }
        public string To { get; set; }
        public string Html { get; set; }
        public object Data { get; set; }
        public string Message { get; set; }
    }
}
