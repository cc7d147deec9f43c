using System.Net;

namespace WelreLia.AppData;

/// <summary>An API failure carrying an HTTP status code and message.</summary>
public sealed class ApiException : Exception
{
    /// <summary>
    /// The status is stored as given; any HttpStatusCode value is accepted, including success
    /// codes.
    /// </summary>
    public ApiException(string message, HttpStatusCode status) : base(message) => Status = status;

    /// <summary>
    /// SessionExpired is derived from this status alone.
    /// </summary>
    public HttpStatusCode Status { get; }

    /// <summary>True when the status is HTTP 401 (Unauthorized).</summary>
    public bool SessionExpired => Status == HttpStatusCode.Unauthorized;
}
