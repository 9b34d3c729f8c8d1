/*
 * Builds the analyst objects for a device protocol version string. Every version, listed or not,
 * gets the Version1 implementations, and the device-function analyst also receives the archive
 * parser that ContainerArchiveParserFactory picks for the same version.
 */
using System;
using CommonMxCommunication.Factories.Auxiliary;
using CommonMxCommunication.Interfaces;
using CommonMxCommunication.Strategies;

namespace CommonMxCommunication.Factories {
    public static class AnalystsFactory {
        public static IDeviceFunctionAnalyst GetDeviceFunctionAnalyst(String version) {
			// The parser is fetched before the switch, so it is built for every version, including
			// ones no case lists.
			var archiveParser = ContainerArchiveParserFactory.GetContainerArchiveParser(version);
			
			switch (version) {
			    case "0":
			    case "3":
			    case "4":
			    case "4.1":
			        return new DeviceFunctionAnalystVersion1(archiveParser);
			    default:
			        return new DeviceFunctionAnalystVersion1(archiveParser);
			}
        }

        public static ITreeOptionAnalist GetTreeOptionAnalist(string version) {
            switch (version) {
                case "0":
                    return new TreeOptionAnalistVersion1();
                default:
                    return new TreeOptionAnalistVersion1();
            }
        }
    }
}
