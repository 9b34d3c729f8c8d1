/*
 * Supplies Modbus protocol facts for a device and builds a read-only DataTable that shows how each
 * parameter is reached over Modbus. The constructor copies the given protocol entries and appends
 * a byte-order entry and a word-order entry. ProtocolInformation hands out a new list copy on each
 * access, so callers cannot change the stored entries through it. CreateCommunicationTable creates
 * the columns with InitColumns, then asks ParameterInfoCreation for one row per parameter and adds
 * only the rows it returns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;
using Configurer.CommonObjects.Services;
using CommonMxCommunication.Communications;
using Configurer.CommonObjects.CommunicationClasses;
using Configurer.CommonObjects.ConfigurationClasses;
using Jalmenex.Configurer.Localization.Properties;

namespace CommonMxCommunication.Services
{
    /// <summary>
    /// Сервис работы с информацией о протоколе.
    /// </summary>
    // ReSharper disable once RedundantExtendsListEntry
    [DataContract(IsReference = true)]
    public class ProtocolInfoService : IProtocolInfoService, IDeviceService
    {
        #region Поля и свойства.

        /// <summary>
        /// Базовая информация о протоколе.
        /// </summary>
        [DataMember]
        private List<Tuple<string, string>> _baseProtocolInfo;

        /// <inheritdoc />
        public string Name => typeof(ProtocolInfoService).Name;
        #endregion

        #region Реализация интерфейса IProtocolInfoService.

        /// <inheritdoc />
        public IReadOnlyList<Tuple<string, string>> ProtocolInformation => new List<Tuple<string, string>>(_baseProtocolInfo);

        /// <inheritdoc />
        public DataTable CreateCommunicationTable(IEnumerable<Parameter> parameters)
        {
            var table = new DataTable();
            InitColumns(table);
            foreach (var parameter in parameters)
            {
                // Parameters without Modbus communication settings yield null and are left out, so
                // the table can have fewer rows than there are parameters; an empty sequence gives
                // a table with columns only.
                var row = ParameterInfoCreation(table, parameter);
                if (row != null)
                    table.Rows.Add(row);
            }

            return table;
        }

        #endregion
        #region Конструктор.

        internal ProtocolInfoService(IReadOnlyList<Tuple<string, string>> protocolInfos)
        {
            _baseProtocolInfo = new List<Tuple<string, string>>();
            _baseProtocolInfo.AddRange(protocolInfos);
            // The localized byte-order and word-order entries always follow the supplied entries,
            // in this order.
            _baseProtocolInfo.Add(new Tuple<string, string>(Resources.ProtocolByteOrderTitle, Resources.ProtocolBigEndianByteOrder));
            _baseProtocolInfo.Add(new Tuple<string, string>(Resources.ProtocolWordOrderTitle, Resources.ProtocolLittleEndianWordOrder));
        }

        #endregion

        /// <summary>
        /// Инициализация колонок таблицы.
        /// </summary>
        /// <param name="table">Таблица описания коммуникации параметров.</param>
        private void InitColumns(DataTable table)
        {
            // Column names are localized resource strings, and ParameterInfoCreation indexes cells
            // by the same strings; Address and RegistryCount are typed ushort, and the others
            // default to string.
            table.Columns.AddRange(new[]
            {
                new DataColumn(Resources.Parameter),
                new DataColumn(Resources.Group),
                new DataColumn(Resources.Address, typeof(ushort)),
                new DataColumn(Resources.AddressHex),
                new DataColumn(Resources.RegistryCount, typeof(ushort)),
                new DataColumn(Resources.ReadFunction),
                new DataColumn(Resources.WriteFunction),
                new DataColumn(Resources.DataType)
            });
            foreach (DataColumn column in table.Columns)
            {
                // Rows are filled while still detached from the table, which read-only columns
                // allow; once a row is added, its cells can no longer be edited.
                column.ReadOnly = true;
            }
        }
        /// <summary>
        /// Инициализация строки кофигурации параметра в таблице коммуникации.
        /// </summary>
        /// <param name="table">Таблица настройки коммуникации параметров.</param>
        /// <param name="parameter">Параметр.</param>
        private DataRow ParameterInfoCreation(DataTable table, Parameter parameter)
        {
            // A parameter gets a row only if its communication settings are a
            // ParameterCommunication with a Modbus register set.
            if (!(parameter.CommunicationParameters is ParameterCommunication paramCommunication) ||
                !paramCommunication.ModbusRegistry.HasValue)
                return null;
            var row = table.NewRow();
            row[Resources.Parameter] = parameter.Name;
            row[Resources.Address] = paramCommunication.ModbusRegistry.Value;
            // Four-digit uppercase hex with a prefix; for example, register 300 becomes 0x012C.
            row[Resources.AddressHex] = $"0x{paramCommunication.ModbusRegistry.Value:X4}";
            row[Resources.RegistryCount] = paramCommunication.WordsLength;
            // Read function code 3 is shown for access rights O or R, and write function code 16
            // for O or W; any other value shows a dash.
            row[Resources.ReadFunction] = (parameter.AccessRights == AccessRights.O
                                           || parameter.AccessRights == AccessRights.R)
                ? "3"
                : "-";
            row[Resources.WriteFunction] = (parameter.AccessRights == AccessRights.O
                                            || parameter.AccessRights == AccessRights.W)
                ? "16"
                : "-";
            row[Resources.DataType] = paramCommunication.DataType;
            // Group is the parent's name and stays null when the parameter has no parent.
            row[Resources.Group] = parameter.Parent?.Name;
            return row;
        }
    }
}
