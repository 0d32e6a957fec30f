/*
 * Exception type for a pass that cannot be found; every constructor just forwards its arguments to
 * Exception.
 */
using System;

namespace AppleWallet.Abstractions.Exceptions
{
    [Serializable]
    public class PKPassNotFoundException : Exception
    {
        public PKPassNotFoundException() { }
        public PKPassNotFoundException(string message) : base(message) { }
        public PKPassNotFoundException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Used by binary deserialization of this serializable type to restore its state.
        /// </summary>
        protected PKPassNotFoundException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
