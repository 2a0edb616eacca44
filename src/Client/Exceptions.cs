/*
 * Helpers that build, but do not throw, the client's exceptions: an InvalidOperationException from
 * a message, or an HttpRequestStatusException that carries a failed response's status code.
 */
using System;
using System.Net;
using Autodesk.Bcg.Http;

namespace Autodesk.RevitServer.Versioning.Client
{
    internal static class Exceptions
    {
        public static Exception InvalidOperation(string msg)
        {
            return new InvalidOperationException(msg);
        }

        // Create an exception based off an HTTP status code
        public static Exception HttpRequestStatus(HttpStatusCode statusCode)
        {
            return new HttpRequestStatusException(statusCode);
        }
    }
}
