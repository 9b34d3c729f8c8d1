// Stand-in for an MX-series controller (the configurator's side): a hook on register reads, so a
// test can make the device change between two reads of the configurator (e.g. stop answering
// after a given parameter was read).
using System;

namespace ConfiguratorSide.DeviceStandIn
{
    public partial class StandInDevice
    {
        /// <summary>
        /// Called (under the lock) when held registers are read, before the answer is built: start
        /// address and count. Going offline here fails the requests after this one.
        /// </summary>
        public Action<ushort, ushort> RegistersRead { get; set; }
    }
}
