/*
 * Base for runtime errors whose text is built from an error code, a prefix each subclass supplies,
 * and optional parameters. It round-trips through serialization by storing the code and parameters
 * under fixed names.
 */
using System;
using System.Runtime.Serialization;

namespace VALRELIO.Runtime.Common
{
    /// <summary>
    /// Base of the runtime's errors. An error code has the form "number$NAME"; the message is the
    /// prefix and number, the name and the parameters. Serializable, so it can travel in a reply.
    /// </summary>
    [Serializable]
    public abstract class VALRELIOException : Exception
    {
        private readonly string _errorCode;
        private readonly object[] _parameters;

        protected abstract string ErrorCodePrefix { get; }

        protected VALRELIOException(string errorCode, params object[] parameters)
            : this(null, errorCode, parameters)
        {
        }

        /// <summary>
        /// The raw code goes to the base as its message, but Message is overridden and builds the
        /// text itself.
        /// </summary>
        protected VALRELIOException(Exception innerException, string errorCode, params object[] parameters)
            : base(errorCode, innerException)
        {
            _errorCode = errorCode;
            _parameters = parameters;
        }

        protected VALRELIOException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _errorCode = info.GetString("ErrorCode");
            _parameters = (object[])info.GetValue("Parameters", typeof(object[]));
        }

        public override string Message
        {
            get
            {
                // Example: the code "1001$NOT_FOUND" with parameters ("a", 5) gives the prefix
                // followed by "1001 NOT_FOUND: a, 5". A code without '$' gives prefix and code
                // only, and a null code gives the prefix alone. The split limit of 2 keeps any
                // further '$' in the name.
                string[] parts = (_errorCode ?? string.Empty).Split(new[] { '$' }, 2);
                string text = ErrorCodePrefix + parts[0] + (parts.Length > 1 ? " " + parts[1] : string.Empty);
                if (_parameters != null && _parameters.Length > 0)
                {
                    text += ": " + string.Join(", ", _parameters);
                }
                return text;
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // These keys must match the serialization constructor's. Every parameter must itself
            // be serializable for the exception to serialize.
            info.AddValue("ErrorCode", _errorCode);
            info.AddValue("Parameters", _parameters);
        }
    }
}
