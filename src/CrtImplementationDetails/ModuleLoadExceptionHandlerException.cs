/*
 * Carries two failures at once: the primary one in InnerException and a second one in
 * NestedException. The second one is kept across serialization under the key "NestedException".
 * ToString lays both out in one block, each section between start and end markers.
 */
namespace CrtImplementationDetails
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using System.Runtime.Serialization;
    using System.Security;

    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// Placeholders: {0} is the type, {1} the message, {2} the primary (inner) exception text
        /// and {3} the nested exception text.
        /// </summary>
        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";
        private System.Exception nestedException;

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // This key must match the one read in the serialization constructor, or the nested
            // exception is lost on a round trip.
            info.AddValue("NestedException", this.NestedException, typeof(System.Exception));
            GC.KeepAlive(this);
        }

        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            this.NestedException = (System.Exception) info.GetValue("NestedException", typeof(System.Exception));
            GC.KeepAlive(this);
        }

        public ModuleLoadExceptionHandlerException(string message, System.Exception innerException, System.Exception nestedException) : base(message, innerException)
        {
            this.NestedException = nestedException;
        }

        public System.Exception NestedException
        {
            get
            {
                return this.nestedException;
            }
            set
            {
                this.nestedException = value;
            }
        }

        public override string ToString()
        {
            // A missing inner or nested exception prints as an empty section between its markers
            // rather than failing.
            string inner = this.InnerException != null ? this.InnerException.ToString() : string.Empty;
            string nested = this.NestedException != null ? this.NestedException.ToString() : string.Empty;
            object[] args = new object[4];
            // This is the runtime type, so a subclass shows its own name.
            args[0] = this.GetType();
            args[1] = this.Message ?? string.Empty;
            args[2] = inner ?? string.Empty;
            args[3] = nested ?? string.Empty;
            string result = string.Format(formatString, args);
            GC.KeepAlive(this);
            return result;
        }
    }
}
