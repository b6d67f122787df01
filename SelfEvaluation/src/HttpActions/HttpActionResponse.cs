/*
 * Generic envelope for an HTTP action's reply, holding a status string, a message and a typed data
 * payload, each a plain read-write property over its own private field, with no checks or
 * defaults.
 */
namespace SelfEvaluation.HttpActions
{
    public class HttpActionResponse<ResponseDataType>
    {
        public HttpActionResponse() { }
        private string status;
        public string Status
        {
            get { return status; }
            set { status = value; }
        }
        private string message;
        public string Message
        {
            get { return message; }
            set { message = value; }
        }
        private ResponseDataType data;
        public ResponseDataType Data
        {
            get { return data; }
            set { data = value; }
        }
    }
}
