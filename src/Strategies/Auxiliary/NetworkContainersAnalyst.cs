/*
 * Builds bit masks of master channels by scanning every folder node of a device for known
 * FullValue codes; a folder whose property read throws is logged and skipped.
 */
using CommonMxCommunication.DeviceStructs;
using Jalmenex.Common.Tools.Logging;
using System;
using System.Linq;

namespace CommonMxCommunication.Strategies.Auxiliary
{
	/// <summary>
	/// Анализ сетевых контейнеров устройства
	/// </summary>
	public static class NetworkContainersAnalyst
	{
		/// <summary>
		/// Получить маску мастеров Ethernet
		/// </summary>
		/// <param name="device">Устройство</param>
		/// <returns>Маска</returns>
		public static int GetEthernetMasterMask(MxProtocolDevice device)
		{
			var mask = 0;
			var additionalMastersCount = 0;

			foreach (var folder in device.AllNodesFlatten.Where(node => node.IsFolder))
			{
				try
				{
					var fullValue = folder.Property.FullValue;
					if (fullValue == 0x1000)
					{
						// A 0x1000 folder sets bit 0, and repeats of it change nothing.
						mask |= 1;
					}
					else if (fullValue == 0x1100)
					{
						additionalMastersCount++;
					}
				}
				catch (Exception ex)
				{
					JalmenexLogging.LogInfoException(typeof(NetworkContainersAnalyst), nameof(GetEthernetMasterMask), folder?.Name, ex, "");
				}
			}

			// Each 0x1100 folder takes the next bit from bit 1 upward: two of them plus a 0x1000
			// folder give 0b111 = 7.
			for (var i = 0; i < additionalMastersCount; i++)
			{
				mask |= 1 << (i + 1);
			}

			return mask;
		}

		/// <summary>
		/// Получить маску мастеров UART
		/// </summary>
		/// <param name="device">Устройство</param>
		/// <returns>Маска</returns>
		public static int GetUartMasterMask(MxProtocolDevice device)
		{
			var mask = 0;

			foreach (var folder in device.AllNodesFlatten.Where(node => node.IsFolder))
			{
				try
				{
					if (folder.Property.FullValue == 400)
					{
						// The code 400 is decimal here, and any number of such folders sets only
						// 0x40.
						mask |= 0x40;
					}
				}
				catch (Exception ex)
				{
					JalmenexLogging.LogInfoException(typeof(NetworkContainersAnalyst), nameof(GetUartMasterMask), folder?.Name, ex, "");
				}
			}

			return mask;
		}
	}
}
