/*
 * Declares an internal, serializable exception whose constructors forward to System.Exception
 * unchanged. It also exposes a public text constant for a failure that follows the first one.
 */
namespace CrtImplementationDetails
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using System.Runtime.Serialization;
    using System.Security;

    [Serializable]
    internal class ModuleLoadException : System.Exception
    {
        /// <summary>
        /// Being public and const, this text is copied into any code that reads it, and it ends
        /// with a newline.
        /// </summary>
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public ModuleLoadException(string message, System.Exception innerException) : base(message, innerException)
        {
        }

        public ModuleLoadException(string message) : base(message)
        {
        }
    }
}
