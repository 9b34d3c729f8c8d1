/*
 * Reads the device's status file over Modbus, decrypts it with the session password and turns its
 * text into a DeviceInfo made of main and additional entries. GetDeviceInfo borrows the shared
 * Modbus master from the communication object and lets ReadDeviceStatus do the exchange and
 * parsing. It releases the master in a finally block, and InvalidOperationException and
 * IOException leave it as DeviceOfflineException carrying the device address. ReadDeviceStatus
 * reads the decrypted bytes twice: first to choose the text encoding from the first line, then as
 * semicolon-delimited rows, split into four header rows and the remaining data rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Linq;
using CommonMxCommunication.Communications;
using CommonMxCommunication.ExtensionMethods;
using CommonMxCommunication.Helpers;
using CommonMxCommunication.Strategies.Auxiliary;
using Configurer.CommonObjects.CommunicationClasses;
using Configurer.CommonObjects.Exceptions;
using Configurer.CommonObjects.Services;
using Microsoft.VisualBasic.FileIO;
using Modbus.Device;
using Modbus.Extensions.Enron;
using Jalmenex.Configurer.Localization.Properties;
using Configurer.CommonObjects.Helpers;
using CommonMxCommunication.Converters;
using Modbus.Utility;
using Modbus.Data;
using Modbus.Message;
using Jalmenex.Common.Tools.Extensions;

namespace CommonMxCommunication.Services
{
    /// <summary>
    /// Сервис получения информации об устройстве.
    /// </summary>
    // ReSharper disable once RedundantExtendsListEntry
    [DataContract(IsReference = true)]
    public class InfoService : IInfoService, IDeviceService, ICommunicationRequiredService
    {
        #region Поля и свойства.

        /// <summary>
        /// Адрес файла, содержащего информацию об устройстве.
        /// </summary>
        private const ushort StatusFileAddress = 1;

        /// <summary>
        /// Объект коммуникации с устройством.
        /// </summary>
        [DataMember]
        private MxDeviceCommunication _mxDeviceCommunication;

        /// <inheritdoc />
        public MxDeviceCommunication Communication 
        { 
            get => _mxDeviceCommunication;
            set => _mxDeviceCommunication = value;
        }

        /// <inheritdoc />
        public string Name => nameof(InfoService);

        /// <summary>
        /// Коллекция основных параметров устройства, которые будут отображаться пользователю.
        /// </summary>
        private static readonly Dictionary<string, (string, BaseSimpleTypeConverter)> DeviceInfosToUserFriendly = new Dictionary<string, (string, BaseSimpleTypeConverter)>
        {
            {"Device name", (Resources.DeviceNameInfo, null)},
            {"Software version", (Resources.SoftwareVersionInfo, null)},
            {"Serial number", (Resources.SerialNumberInfo, null)},
            {"Time", (Resources.ConfigurationProtocol_TimeInfo, new DateTimeConveter(4))}
        };
        #endregion

        #region Конструктор.

        /// <summary>
        /// Конструктор класса.
        /// </summary>
        /// <param name="mxDeviceCommunication">Объект коммуникации с устройством.</param>
        public InfoService(MxDeviceCommunication mxDeviceCommunication)
        {
            _mxDeviceCommunication = mxDeviceCommunication;
        }

        #endregion

        /// <inheritdoc />
        public async Task<DeviceInfo> GetDeviceInfo()
        {
            try
            {
                try
                {
                    // The finally below releases the master even when getting it throws, so each
                    // call here is paired with a release.
                    var master = await _mxDeviceCommunication.GetModbusMaster();
                    // A null password is replaced with an empty string before it reaches
                    // decryption.
                    return await ReadDeviceStatus(master, _mxDeviceCommunication.ModbusAddress, _mxDeviceCommunication.Password ?? string.Empty);
                }
                finally
                {
                    _mxDeviceCommunication.ReleaseModbusMaster();
                }
            }
            catch (InvalidOperationException e)
            {
                // The original exception is kept as the inner exception, so callers get one
                // offline error type with its cause attached.
                throw new DeviceOfflineException(_mxDeviceCommunication.Address, e);
            }
            catch (IOException e)
            {
                throw new DeviceOfflineException(_mxDeviceCommunication.Address, e);
            }
        }

        /// <summary>
        /// Считывание информации об устройстве.
        /// </summary>
        /// <param name="master">Модбус-мастер.</param>
        /// <param name="slaveAddress">Адрес устройства.</param>
        /// <param name="password">Пароль авторизации.</param>
        /// <returns>Информация об устройстве.</returns>
        private async Task<DeviceInfo> ReadDeviceStatus(ModbusMaster master, byte slaveAddress, string password)
        {
            var mainInfo = new List<Tuple<string, string, string>>();
            var additionalInfo = new List<Tuple<string, string, string>>();
            // The whole status file is fetched as one file record from StatusFileAddress.
            var record = await master.ReadFileRecordAsync(slaveAddress, StatusFileAddress);
            // Both parsing passes below read this same decrypted buffer.
            var decrypted = CryptoHelper.Decrypt(record, password, PaddingMode.None);
            Encoding encoding;
            // First pass: only the first line is read, as ASCII, to find the encoding for the rest
            // of the file.
            using (var reader = new StreamReader(new MemoryStream(decrypted), Encoding.ASCII))
            {
                var xmlString = await reader.ReadLineAsync();
                try
                {
                    var doc = new XmlDocument();
                    // The line is parsed as a stand-alone XML fragment, and the value of the first
                    // attribute of its first node is taken as an encoding name.
                    doc.LoadXml(xmlString);
                    encoding = Encoding.GetEncoding(doc.FirstChild.Attributes[0].Value);
                }
                catch (Exception)
                {
                    // Any failure falls back to code page 1251, for example a line that is not
                    // well-formed XML, a first node without attributes or an unknown encoding
                    // name.
                    encoding = Encoding.GetEncoding(1251);
                }
            }

            // Second pass over the same bytes with the chosen encoding; the stream is new, so
            // reading starts again at the first line, which the next ReadLine skips.
            using (var parser = new TextFieldParser(new MemoryStream(decrypted), encoding))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.SetDelimiters(";");
                parser.ReadLine();

                var parser41 = new StatusFileFiledsParserVersion41(DeviceInfosToUserFriendly);
                var rows = new List<string[]>();
                // Exactly four rows are taken as the header whatever they contain.
                for (var i = 0; i < 4; i++)
                    rows.Add(parser.ReadFields());

                // The parser was built with DeviceInfosToUserFriendly; its header results are
                // copied into plain string triples for DeviceInfo.
                var data41 = parser41.ParseHeader(rows).Select(p => new Tuple<string, string, string>(p.Item1, p.Item2, p.Item3));
                mainInfo.AddRange(data41);

                var fields = new List<string[]>();
                // Every remaining row up to the end of the data goes to ParseData; if none remain,
                // the list is empty.
                while (!parser.EndOfData)
                {
                    fields?.Add(parser.ReadFields());
                }

                // Data rows are parsed together with the communication's current device.
                var additionalData = parser41.ParseData(fields, _mxDeviceCommunication.CurrentDevice).Select(p => new Tuple<string, string, string>(p.Item1, p.Item2, p.Item3));
                additionalInfo.AddRange(additionalData);
            }

            return new DeviceInfo(mainInfo, additionalInfo, Resources.Parameters);
        }
    }
}
