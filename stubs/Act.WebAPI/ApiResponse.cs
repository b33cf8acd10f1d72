// Stand-in for the CRM web API client library's request and response types (Act.WebAPI).
using System.IO;
using System.Net;

namespace Act.WebAPI
{
    public class ApiResponse<T>
    {
        public ApiResponse(HttpStatusCode statusCode, T result)
        {
            StatusCode = statusCode;
            Result = result;
        }

        public HttpStatusCode StatusCode { get; }
        public T Result { get; }
    }

    public class FileParameter
    {
        public FileParameter(Stream data, string fileName, string contentType)
        {
            Data = data;
            FileName = fileName;
            ContentType = contentType;
        }

        public Stream Data { get; }
        public string FileName { get; }
        public string ContentType { get; }
    }

    public class QueryOptions
    {
        /// <summary>Clauses "field eq 'value'" joined by " or ".</summary>
        public string Filter { get; set; }
    }
}

namespace Act.WebAPI.Exceptions
{
    public class WebApiException : System.Exception
    {
        public WebApiException(HttpStatusCode statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }
}
