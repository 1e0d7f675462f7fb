/*
 * Immutable result values, built only through the shared success instance or the failure factory
 * because the constructor is private.
 */
using System;
using System.Net;

namespace Ixdalin.Map.Domain.Common
{
    /// <summary>
    /// Outcome of a save: success, or the status code and exception of its failure.
    /// </summary>
    public class OperationResult
    {
        private OperationResult(bool succeeded, HttpStatusCode statusCode, Exception exception)
        {
            Succeeded = succeeded;
            StatusCode = statusCode;
            Exception = exception;
        }

        /// <summary>
        /// One instance is reused for every success, with status OK and a null Exception.
        /// </summary>
        public static OperationResult SuccessResult { get; } = new OperationResult(true, HttpStatusCode.OK, null);

        public bool Succeeded { get; }

        public HttpStatusCode StatusCode { get; }

        public Exception Exception { get; }

        /// <summary>
        /// Stores the status code and exception as given, without checking them, and sets Succeeded
        /// to false.
        /// </summary>
        public static OperationResult FailureResult(HttpStatusCode statusCode, Exception exception)
        {
            return new OperationResult(false, statusCode, exception);
        }
    }
}
