using System.Diagnostics.Tracing;

namespace Ixvevo.Bridge.Logging
{
    /// <summary>
    /// What the Bridge client logs through: one message at a level, named by the method it comes
    /// from.
    /// </summary>
    public interface IHsaEventSource
    {
        void Message(EventLevel level, string methodName, string message);
    }

    /// <summary>
    /// Base of the Bridge's event sources; messages are written as self-describing events whose
    /// name is the method name.
    /// </summary>
    public abstract class HsaEventSource : EventSource, IHsaEventSource
    {
        protected HsaEventSource() : base(EventSourceSettings.EtwSelfDescribingEventFormat)
        {
        }

        [NonEvent]
        public void Message(EventLevel level, string methodName, string message)
        {
            Write(methodName, new EventSourceOptions { Level = level }, new { Message = message });
        }
    }

    /// <summary>
    /// Event source of the capability calls the helpers make.
    /// </summary>
    [EventSource(Name = "Ixvevo-Bridge-Diagnostics")]
    public sealed class DiagnosticsEventSource : HsaEventSource
    {
        public static readonly DiagnosticsEventSource Log = new DiagnosticsEventSource();
    }

    /// <summary>
    /// Event source of the request objects' validation.
    /// </summary>
    [EventSource(Name = "Ixvevo-Bridge-SystemInformation")]
    public sealed class SystemInformationEventSource : HsaEventSource
    {
        public static readonly SystemInformationEventSource Log = new SystemInformationEventSource();
    }
}
