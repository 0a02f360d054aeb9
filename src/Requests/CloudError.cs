/*
 * Carries an error message, plus a status code and an error category that callers set after
 * construction.
 */
using System;

namespace Infragistics
{
    public class CloudError
    {
        public CloudError(string message, Exception exception)
        {
            ErrorMessage = message;
        }

        public string ErrorMessage { get; }

        public int ErrorCode { get; set; }

        public CloudErrorType ErrorType { get; set; }
    }
}
