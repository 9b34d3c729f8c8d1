// Stand-in for the configurator's communication model (Configurer.CommonObjects.CommunicationClasses):
// the outcome of reading or writing a set of parameters: which succeeded, which failed, which
// were read but out of range, the overall status and a message for the user.
using System;
using System.Collections.Generic;
using System.Linq;
using Configurer.CommonObjects.ConfigurationClasses;

namespace Configurer.CommonObjects.CommunicationClasses
{
    public enum ReadWriteStatus
    {
        /// <summary>Every parameter was read or written.</summary>
        SuccessStatus,
        /// <summary>Some parameters were read or written, others failed.</summary>
        ReadPartialStatus,
        /// <summary>No parameter was read or written.</summary>
        ReadFailedStatus
    }

    public class ReadWriteResult
    {
        /// <summary>
        /// All parameters succeeded.
        /// </summary>
        public ReadWriteResult(IEnumerable<Parameter> successful)
            : this(successful, Enumerable.Empty<Parameter>(), Enumerable.Empty<Parameter>(), ReadWriteStatus.SuccessStatus, string.Empty)
        {
        }

        public ReadWriteResult(IEnumerable<Parameter> successful, IEnumerable<Parameter> failed, ReadWriteStatus status, string message)
            : this(successful, failed, Enumerable.Empty<Parameter>(), status, message)
        {
        }

        public ReadWriteResult(IEnumerable<Parameter> successful, IEnumerable<Parameter> failed,
            IEnumerable<Parameter> failedOutOfRange, ReadWriteStatus status, string message)
        {
            Successful = (successful ?? throw new ArgumentNullException(nameof(successful))).ToList();
            Failed = (failed ?? throw new ArgumentNullException(nameof(failed))).ToList();
            FailedOutOfRange = (failedOutOfRange ?? throw new ArgumentNullException(nameof(failedOutOfRange))).ToList();
            Status = status;
            Message = message ?? string.Empty;
        }

        public IReadOnlyList<Parameter> Successful { get; }

        public IReadOnlyList<Parameter> Failed { get; }

        /// <summary>
        /// Parameters whose value came from the device but lies outside their allowed range.
        /// </summary>
        public IReadOnlyList<Parameter> FailedOutOfRange { get; }

        public ReadWriteStatus Status { get; }

        /// <summary>
        /// Empty when everything succeeded.
        /// </summary>
        public string Message { get; }
    }
}
