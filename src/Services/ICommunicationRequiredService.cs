/*
 * Declares a contract for services whose MxDeviceCommunication can be both read and replaced
 * through one property.
 */
using CommonMxCommunication.Communications;

namespace CommonMxCommunication.Services
{
	public interface ICommunicationRequiredService
	{
		MxDeviceCommunication Communication { get; set; }
	}
}
