/*
 * Attaches option objects to a single node according to its UidType, its modificators and its
 * property's container id. The tests are independent, so a node can collect several options, and
 * some device types get a pair. Most options go through SetOption, which records a failure to add
 * as an error entry in the caller's status list instead of throwing. Every call ends by adding an
 * AdditionalIdOption that carries the node's UID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Configurer.CommonObjects.ConfigurationClasses;
using Configurer.CommonObjects.DeviceInfoClasses;
using Configurer.CommonObjects.Interfaces;
using Configurer.CommonObjects.Options;
using Jalmenex.Configurer.Localization.Properties;
using CommonMxCommunication.DeviceStructs;
using CommonMxCommunication.Interfaces;

namespace CommonMxCommunication.Strategies
{
	public class TreeOptionAnalistVersion1 : ITreeOptionAnalist
	{
		public void SetNodeOptions(Node node, List<AdditionalStatus> additionalStatuses)
		{
			// Every Ethernet adapter variant gets both a general communication option and a
			// network communication option.
			if (IsNeedToSetNetworkCommunicationOption(node))
			{
				SetOption(node, additionalStatuses, new CommunicationOption());
				SetOption(node, additionalStatuses, new NetworkCommunicationOption());
			}

			// Only the plain and COM-equipped Ethernet adapters get the current IP option, which
			// is a subset of the types above.
			if (IsNeedToSetCurrentIpAddressOption(node))
			{
				SetOption(node, additionalStatuses, new CurrentIpAddressOption());
			}

			if (IsNeedToSetCurrentTcpPortOption(node))
			{
				SetOption(node, additionalStatuses, new CurrentTcpPortOption());
			}

			// The XP9 Ethernet modules and the IEC adapters get both configuration options.
			if (IsNeedToSetNetworkCommunicationConfigurationOption(node))
			{
				SetOption(node, additionalStatuses, new CommunicationConfigurationOption());
				SetOption(node, additionalStatuses, new NetworkCommunicationConfigurationOption());
			}

			// UART options go to the XP2, XP4 and Module1 types.
			if (IsNeedToSetUARTCommunicationOption(node))
			{
				SetOption(node, additionalStatuses, new UARTCommunicationOption());
			}

			if (IsNeedToSetUniversalGatewayRoutesOption(node))
			{
				int routesCount = GetUniversalGatewayRoutesCount(node);
				// The routes node stores the count on itself, and each direct child without a value
				// modificator, the children that the count holds, gets a route option.
				SetOption(node, additionalStatuses, new UniversalGatewayRoutesCountOption
				{
					RoutesCount = routesCount
				});

				foreach (Node child in node.Children.Where(child => !child.Modificators.Any(modificator => modificator.Header == ModificatorHeaders.Value)))
				{
					SetOption(child, additionalStatuses, new UniversalGatewayRouteOption());
				}
			}

			if (IsNeedToSetUniversalGatewayModeOption(node))
			{
				SetOption(node, additionalStatuses, new UniversalGatewayModeOption());
			}

			if (IsNeedToSetArchiveOption(node))
			{
				SetOption(node, additionalStatuses, new ArchiveOption { ValueSize = node.Property.ValueSize });
			}

			// Each archive setting node is matched by a single UidType.
			if (IsNeedToSetArchivingPeriodOption(node))
			{
				SetOption(node, additionalStatuses, new ArchivingPeriodOption());
			}

			if (IsNeedToSetArchiveFilesAmountOption(node))
			{
				SetOption(node, additionalStatuses, new ArchiveFilesAmountOption());
			}

			if (IsNeedToSetArchiveVolumeOption(node))
			{
				SetOption(node, additionalStatuses, new ArchiveVolumeOption());
			}

			// The time folder is matched by its container id, and TimeSettingsOption is added without
			// SetOption's error capture.
			if (node.Property.FullValue == ContainersId.Time)
			{
				node.Options.Add(new TimeSettingsOption());
			}

			// This option is added unconditionally, last and outside SetOption.
			node.Options.Add(new AdditionalIdOption(node.UID));
		}

		private static bool IsNeedToSetNetworkCommunicationOption(Node node)
		{
			return node.UidType == (int)UidType.EthernetAdapter ||
				node.UidType == (int)UidType.EthernetAdapterWithPoe ||
				node.UidType == (int)UidType.EthernetAdapterWithPoeOc ||
				node.UidType == (int)UidType.EthernetAdapterWithCom ||
				node.UidType == (int)UidType.EthernetAdapterWithComOc ||
				node.UidType == (int)UidType.EthernetAdapterWithComPoe;
		}

		private static bool IsNeedToSetCurrentIpAddressOption(Node node)
		{
			return node.UidType == (int)UidType.EthernetAdapter || node.UidType == (int)UidType.EthernetAdapterWithCom;
		}

		private static bool IsNeedToSetCurrentTcpPortOption(Node node)
		{
			return node.UidType == (int)UidType.XP3TcpModule;
		}

		private static int GetUniversalGatewayRoutesCount(Node node)
		{
			// With five children of which two carry a Value modificator, the count is 3.
			int valueChildrenCount = node.Children.Count(
				child => child.Modificators.Any(
					modificator => modificator.Header == ModificatorHeaders.Value));


			return node.Children.Count - valueChildrenCount;
		}

		private static bool IsNeedToSetNetworkCommunicationConfigurationOption(Node node)
		{
			return node.UidType == (int)UidType.XP9ModuleWithEtherNet ||
				node.UidType == (int)UidType.XP9ModuleWithEtherNetOc ||
				node.UidType == (int)UidType.XP9ModuleWithEtherNetOcAndNc ||
				node.UidType == (int)UidType.MvSOk104EthernetHttpIecAdapter ||
				node.UidType == (int)UidType.MvSOk104EthernetHttpIecAdapterOc;
		}

		private static bool IsNeedToSetUARTCommunicationOption(Node node)
		{
			return node.UidType == (int)UidType.XP2Module ||
				node.UidType == (int)UidType.XP4Module1 ||
				node.UidType == (int)UidType.XP4Module2 ||
				node.UidType == (int)UidType.Module1;
		}
		private static bool IsNeedToSetUniversalGatewayRoutesOption(Node node)
		{
			return node.UidType == (int)UidType.UniversalGatewayRoutes;
		}

		private static bool IsNeedToSetUniversalGatewayModeOption(Node node)
		{
			return node.UidType == (int)UidType.UniversalGateway;
		}

		private static bool IsNeedToSetArchiveOption(Node node)
		{
			// A node is archivable when any Value modificator has the IsArchivable bit set in its
			// first byte; a node without Value modificators never qualifies.
			return node.Modificators.Any(
				modificator => modificator.Header == ModificatorHeaders.Value &&
					(modificator.Value[0] & ModificatorsValues.IsArchivable) > 0);
		}

		private static bool IsNeedToSetArchivingPeriodOption(Node node)
		{
			return node.UidType == (int)UidType.ArchivingPeriod;
		}

		private static bool IsNeedToSetArchiveFilesAmountOption(Node node)
		{
			return node.UidType == (int)UidType.ArchiveFilesAmount;
		}

		private static bool IsNeedToSetArchiveVolumeOption(Node node)
		{
			return node.UidType == (int)UidType.ArchiveVolume;
		}

		/// <summary>
		/// Any exception while adding is caught and reported as one error status, so a failed
		/// option does not stop the remaining options for the node.
		/// </summary>
		private static void SetOption(Node node, List<AdditionalStatus> additionalStatuses, IOption option)
		{
			try
			{
				node.Options.Add(option);
			}
			catch (Exception)
			{
				additionalStatuses.Add(new AdditionalStatus(ErrorLevel.Error,
					Resources.ConfigurationProtocol_TreeOptionsError));
			}
		}
	}
}
