/*
 * Checks a configuration before it is saved to the device and reports problems only as info log
 * messages. It looks for nodes without a unique address, unique addresses shared by several
 * non-folder nodes, and parameters whose Modbus register ranges overlap. The three public checks
 * are independent and return nothing, so a caller runs whichever it needs. Each report is one
 * multi-line message with a header taken from localized resources, followed by one line per
 * affected node or parameter.
 */
using Configurer.CommonObjects.ConfigurationClasses;
using Configurer.CommonObjects.ProjectClasses;
using Jalmenex.Configurer.Localization.Properties;
using CommonMxCommunication.Communications;
using CommonMxCommunication.DeviceStructs;
using Jalmenex.Common.Tools.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CommonMxCommunication.Helpers
{
    /// <summary>
    /// Хелпер для подготовки к сохранению конфигурации до устройства
    /// </summary>
    public class DeviceConstructorHelper
    {
        /// <summary>
        /// Поиск в устройстве параметров, которым не был присвоен уникальный адрес
        /// </summary>
        public void FindMissingUid(IEnumerable<Node> nodes)
        {
            // The list is materialized once, so the count check and the loop see the same nodes.
            var missingUidNodes = nodes.Where(node => node.IsUidMissing).ToList();
            if (missingUidNodes.Count > 0)
            {
                var builder = new StringBuilder();
                builder.AppendLine(string.Format(Resources.ConfigurationProtocol_MissingUidFound));
                foreach (var node in missingUidNodes)
                {
                    builder.AppendLine(GetNodeName(node));
                }
                // Removes the trailing line break left by the last AppendLine; this assumes
                // Environment.NewLine is two characters, CR LF.
                builder.Remove(builder.Length - 2, 2);
                JalmenexLogging.LogInfoMessage(GetType(), "FindMissingUid", string.Empty, $"{builder}");
            }
        }

        /// <summary>
        /// Поиск в устройстве параметров с повторящимися уникальными адресами
        /// </summary>
        public void FindDuplicateUid(IEnumerable<Node> nodes)
        {
            // Folders are left out, so only parameter nodes can collide. Each group of more than
            // one node is a duplicate set and gets its own log message, headed by the UID the
            // group shares.
            var duplicateUidGroups = nodes.Where(node => !node.IsFolder).GroupBy(node => node.UID).Where(@group => @group.Count() > 1).ToList();
            if (duplicateUidGroups.Any())
            {
                foreach (var duplicateUidGroup in duplicateUidGroups)
                {
                    var builder = new StringBuilder();
                    builder.AppendLine(string.Format(Resources.ConfigurationProtocol_DuplicateParametersFound, duplicateUidGroup.First().UID));
                    foreach (var node in duplicateUidGroup)
                    {
                        builder.AppendLine(GetNodeName(node));
                    }
                    builder.Remove(builder.Length - 2, 2);
                    JalmenexLogging.LogInfoMessage(GetType(), "FindDuplicateUid", string.Empty, $"{builder}");
                }
            }
        }
        
        /// <summary>
        /// Builds a dotted path by recursing up through Parent: a node "Speed" under "Motor" under
        /// "Root" becomes "Root.Motor.Speed".
        /// </summary>
        private static string GetNodeName(Node node)
        {
            var builder = new StringBuilder(node.Name);
            if (node.Parent != null)
            {
                builder.Insert(0, ".");
                builder.Insert(0, GetNodeName(node.Parent));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Поиск параметров в устройстве, регистры которых перекрываются
        /// </summary>
        /// <param name="device"></param>
        public void FindOverlappingRegisters(Device device)
        {
            // Each parameter occupies the half-open word range [ModbusRegistry, ModbusRegistry +
            // WordsLength). Each pair i < j is compared once, and two ranges overlap when each
            // starts before the other ends. Example: register 10 with length 2 gives [10,12) and
            // register 11 with length 1 gives [11,12); 10 < 12 and 12 > 11, so they overlap, while
            // [12,13) would not.
            var allParameters = device.AllDeviceParameters.ToList();
            var overlappingRegisters = new List<Tuple<ushort, ushort>>();

            for (var i = 0; i < allParameters.Count - 1; i++) // creating pairs
            {
                var param1 = allParameters[i].CommunicationParameters as ParameterCommunication;
                if (IsNullRegistry(param1)) { continue; }
                var start = param1.ModbusRegistry;
                var end = (ushort?)(param1.ModbusRegistry + param1.WordsLength);
                // A parameter whose range meets an already recorded range is skipped, so an
                // overlap found earlier is not reported again from the other side.
                if (IsInOverlappedArea(start.GetValueOrDefault(), end.GetValueOrDefault(), overlappingRegisters)) { continue; }
                var overlappingParams = new List<ParameterCommunication> { param1 };
                for (var j = i + 1; j < allParameters.Count; j++)
                {
                    var param2 = allParameters[j].CommunicationParameters as ParameterCommunication;
                    // If param2 is not a ParameterCommunication or has no register, the lifted
                    // comparisons against null are false, so it is never counted as overlapping.
                    if (start < (ushort?)(param2?.ModbusRegistry + param2?.WordsLength) && end > param2?.ModbusRegistry)
                    {
                        // The range recorded is param1's, added once per overlapping partner;
                        // later IsInOverlappedArea calls test against these ranges.
                        overlappingRegisters.Add(new Tuple<ushort, ushort>(start.Value, end.Value));
                        overlappingParams.Add(param2);
                    }
                }
                if (overlappingParams.Count > 1)
                {
                    LogInfoOnOverlapping(allParameters, overlappingParams);
                }
            }
        }
        
        /// <summary>
        /// Регистр не указан или регистры не поддерживаются (при USB подключении)
        /// </summary>
        private static bool IsNullRegistry(ParameterCommunication param)
        {
            return !param.ModbusRegistry.HasValue;
        }

        /// <summary>
        /// Проверяет нахождение адреса регистров в перекрывающихся областях с уже проверенными
        /// </summary>
        private static bool IsInOverlappedArea(ushort start, ushort end, IEnumerable<Tuple<ushort, ushort>> overlappingRegisters)
        {
            foreach (var (overlapStart, overlapEnd) in overlappingRegisters)
            {
                if (start < overlapEnd && end > overlapStart)
                {
                    return true;
                }
            }
            return false;
        }

        private void LogInfoOnOverlapping(IReadOnlyList<Parameter> allDeviceParameters, IReadOnlyList<ParameterCommunication> overlappingParams)
        {
            var builder = new StringBuilder();
            // The header shows the first parameter's register. Each following line is the full
            // name of the device parameter whose communication Id matches, compared as strings.
            builder.AppendLine(string.Format(Resources.ConfigurationProtocol_OverlappingRegistersFound, overlappingParams[0].ModbusRegistry));
            foreach (var param in overlappingParams)
            {
                var name = allDeviceParameters.Where(p => p.CommunicationParameters.Id.ToString() == param.Id.ToString()).Select(p => p.FullName).FirstOrDefault();
                builder.AppendLine(name);
            }
            // Drops the trailing line break in the same way as FindMissingUid.
            builder.Remove(builder.Length - 2, 2);
            JalmenexLogging.LogInfoMessage(GetType(), "FindOverlappingRegisters", string.Empty, $"{builder}");
        }
    }
}
