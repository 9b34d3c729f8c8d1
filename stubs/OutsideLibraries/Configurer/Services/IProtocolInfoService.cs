// Stand-in for the configurator's device services (Configurer.CommonObjects.Services):
// what the configurator shows about the device's protocol: a list of (title, value) rows and the
// table of the parameters' registers.
using System;
using System.Collections.Generic;
using System.Data;
using Configurer.CommonObjects.CommunicationClasses;
using Configurer.CommonObjects.ConfigurationClasses;

namespace Configurer.CommonObjects.Services
{
    public interface IProtocolInfoService : IDeviceService
    {
        IReadOnlyList<Tuple<string, string>> ProtocolInformation { get; }

        DataTable CreateCommunicationTable(IEnumerable<Parameter> parameters);
    }
}
