/*
 * Resolves the integer interface value for a UART or Ethernet master route type. A nonzero mask
 * held by the gateway service wins. A zero mask is looked up in the gateway properties for the
 * device type, matched by route type name. Any other route type yields 0.
 */
using System;
using System.Linq;
using CommonMxCommunication.DeviceStructs.Gateway;
using Configurer.CommonObjects.Services;

namespace CommonMxCommunication.Factories.Gateway
{
    public static class RouteInterfaceInFactory
    {
        public static int Create(IUniversalGatewayService service, string deviceType, Type routeType)
        {
            // Types are matched by their simple Name, so any type sharing one of these names takes
            // the same branch.
            switch (routeType.Name)
            {
                case nameof(UARTMasterRoute):
                    if (service.UartMasterMask == 0)
                    {
                        return GetFromResourcesFile(deviceType, routeType);
                    }
                    return service.UartMasterMask;
                case nameof(EthernetMasterRoute):
                    if (service.EthernetMasterMask == 0)
                    {
                        return GetFromResourcesFile(deviceType, routeType);
                    }
                    return service.EthernetMasterMask;
            }
			return 0;
        }

        private static int GetFromResourcesFile(string deviceType, Type routeType)
        {
            try
            {
                // Any exception raised during this two-step lookup is reported as 0, the same
                // value an unknown route type gives.
                return UniversalGatewayPropertiesManager.GatewayProperties.FirstOrDefault(property => property.DeviceName == deviceType).Interfaces
                    .FirstOrDefault(gatewayInterface => gatewayInterface.RouteType == routeType.Name).Value;
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
