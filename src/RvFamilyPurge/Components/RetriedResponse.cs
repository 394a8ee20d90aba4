using System.Net;

namespace RvFamilyPurge.Components
{
    /// <summary>
    /// What Utils.RequestWithRetries got from the server: the body and the status code.
    /// </summary>
    public class RetriedResponse
    {
        public RetriedResponse(string stringResponse, HttpStatusCode statusCode)
        {
            StringResponse = stringResponse;
            StatusCode = statusCode;
        }

        public string StringResponse { get; }
        public HttpStatusCode StatusCode { get; }
    }
}
