/*
 * Exception type for update failures, with an optional message and inner cause.
 */
using System;

namespace update
{
    public class UpdateException : Exception
    {
        public UpdateException() { }
        public UpdateException(string message)
             : base(message) { }
        public UpdateException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
