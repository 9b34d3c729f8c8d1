/*
 * Extends IDeviceService with a single method that returns device information as a
 * DeviceInfoContainer.
 */
using Configurer.CommonObjects.CommunicationClasses;

namespace CommonMxCommunication.Services
{
	public interface IDeviceInfoContainerService : IDeviceService
	{
		DeviceInfoContainer GetInfo();
	}
}
