using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using MS.Internal.Mita.Foundation;

namespace MS.Internal.Mita.MitaSpy
{
    /// <summary>
    ///     The specific exception type used to indicate known error conditions
    /// which should be reported to the user.
    /// </summary>
    [Serializable]
    public class MitaSpyException : Exception {
        public MitaSpyException() : base() {}
        public MitaSpyException(string message) : base(message) {}
        public MitaSpyException(string message, Exception innerException) : base(message, innerException) {}

        /// <summary>
        /// Serialization constructor; needed so the exception can cross an application domain or be
        /// deserialized, as the Serializable attribute requires.
        /// </summary>
        protected MitaSpyException(
                System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context)
                : base(info, context) {}
    }
}
