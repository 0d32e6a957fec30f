/*
 * Exception type for a pass that already exists; each constructor only forwards its arguments to
 * Exception.
 */
using System;

namespace AppleWallet.Abstractions.Exceptions
{
    [Serializable]
    public class PKPassAlreadyExistsException : Exception
    {
        public PKPassAlreadyExistsException() { }
        public PKPassAlreadyExistsException(string message) : base(message) { }
        public PKPassAlreadyExistsException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Called by binary deserialization to restore the message and inner exception.
        /// </summary>
        protected PKPassAlreadyExistsException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
