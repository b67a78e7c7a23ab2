/*
 * Defines an exception for onboarding failures, built from a message, a format string with
 * arguments, an inner exception, or serialized data.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace ElnoNia
{
    [Serializable]
    public class SdsOnboardingException : Exception
    {
        public SdsOnboardingException() { }

        public SdsOnboardingException(string message) : base(message) { }

        /// <summary>
        /// Formats with the invariant culture, so the message does not vary with the current
        /// culture; placeholders without matching args throw FormatException.
        /// </summary>
        public SdsOnboardingException(string format, params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, format, args)) { }

        public SdsOnboardingException(string message, Exception innerException)
            : base(message, innerException) { }

        public SdsOnboardingException(string format, Exception innerException, params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, format, args), innerException) { }

        /// <summary>
        /// Rebuilds the exception from serialized data, matching the Serializable attribute.
        /// </summary>
        protected SdsOnboardingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
