/*
 * Sends a firmware file to the device. A path ending in "exe" goes to the firmware loader; any
 * other file has its bytes encrypted and written over Modbus. UpdateFirmware(string) is the entry
 * point. The Communication property holds the device link that supplies the Modbus master, address
 * and password, and it passes the link's settings on to the loader. The Modbus master taken for a
 * write is released whether or not the write succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Configurer.CommonObjects.Exceptions;
using Configurer.CommonObjects.Services.FirmwareServices;
using Modbus.Extensions.Enron;
using Jalmenex.Common.Tools.Logging;
using Jalmenex.Configurer.Localization.Properties;
using CommonMxCommunication.Communications;
using CommonMxCommunication.Helpers;
using CommonMxCommunication.InfrastructureLayer.Details.Interfaces;
using CommonMxCommunication.InfrastructureLayer.Details.Services;

namespace CommonMxCommunication.Services
{
    /// <summary>
    /// Сервис обновления загрузочной области и прошивки.
    /// </summary>
    public class FirmwareFileUpdate : IFirmwareFileUpdate, ICommunicationRequiredService
    {
        #region Private Constants
        private const string FirmwareProgramFileExtension = "exe";

        #endregion

        #region Private fields
        private MxDeviceCommunication _mxDeviceCommunication;
        /// <summary>
        /// Applied to both the write and read timeouts of the Modbus transport for the whole file
        /// transfer.
        /// </summary>
        private const int Timeout = 40000;
        /// <summary>
        /// The write goes to this address first; if that throws anything, it is repeated at
        /// FirmwareFileAddressExtended.
        /// </summary>
        private const ushort FirmwareFileAddress = 0x90;
        private const ushort FirmwareFileAddressExtended = 0x8000;
        private readonly IFirmwareLoader _firmwareLoader;
        #endregion

        #region Constructor

        /// <summary>
        /// The constructor sets Communication through its setter, so the null check runs first and
        /// the loader is assigned only afterward.
        /// </summary>
        public FirmwareFileUpdate(MxDeviceCommunication mxDeviceCommunication, IFirmwareLoader firmwareLoader)
        {
            this.Communication = mxDeviceCommunication ?? throw new ArgumentNullException(nameof(mxDeviceCommunication));
            _firmwareLoader = firmwareLoader ?? throw new ArgumentNullException(nameof(firmwareLoader));
        }

        #endregion

        #region Internal methods
        /// <summary>
        /// A missing file throws FileNotFoundException before any device access. The Modbus route
        /// returns true on success and false for errors other than those it reports as the device
        /// being offline.
        /// </summary>
        internal async Task<bool> UpdateFirmware(string filePath, IProgress<int> progress = null)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("FirmwareFileUpdate", filePath);
            }

            // The comparison ignores case, so "EXE" is matched as well; it has no dot.
            if (filePath.EndsWith(FirmwareProgramFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                return await UpdateFirmwareByFirmwareProgramFile(filePath, progress);
            }

            return await UpdateFirmwareByBuiltInFirmwareFile(filePath, progress);
        }
        #endregion

        #region Interfaces impls

        public MxDeviceCommunication Communication
        {
            get { return _mxDeviceCommunication; }
            set
            {
                _mxDeviceCommunication = value;
                // The loader is pointed at the new link too; it is not set yet while the
                // constructor runs.
                if (_firmwareLoader is FirmwareLoaderService loader) loader.CommunicationSettings = value.GetCommunicationSettings();
            }
        }

        public string FileFormatFilter => Resources.ConfigurationProtocol_FirmwareFileFilter;

        public IReadOnlyList<string> AllowedFileFormats => new List<string> { Resources.ConfigurationProtocol_FirmwareFileExtension };

        public string FilePath { get; set; }


        #endregion        

        private async Task<bool> UpdateFirmwareByFirmwareProgramFile(string filePath, IProgress<int> progress = null)
        {
            return await _firmwareLoader.UpdateFirmware(filePath, progress);
        }

        /// <summary>
        /// All bytes are read before the try block, so a file read error escapes as a plain
        /// IOException without being wrapped.
        /// </summary>
        private async Task<bool> UpdateFirmwareByBuiltInFirmwareFile(string filePath,
            IProgress<int> progress = null)
        {
            var firmwareFileData = File.ReadAllBytes(filePath);
            // Invalid-operation and I/O failures during the transfer are rethrown as
            // DeviceOfflineException carrying the device address; any other exception is logged
            // and turned into false.
            try
            {
                await UpdateFirmware(firmwareFileData, progress);
                return true;
            }
            catch (InvalidOperationException e)
            {
                throw new DeviceOfflineException(_mxDeviceCommunication.Address, e);
            }
            catch (IOException ioException)
            {
                throw new DeviceOfflineException(_mxDeviceCommunication.Address, ioException);
            }
            catch (Exception ex)
            {
                JalmenexLogging.LogErrorException(typeof(FirmwareFileUpdate), "UpdateFirmware", filePath, ex);
                return false;
            }
        }

        /// <summary>
        /// Takes the Modbus master from the link, encrypts the whole file with the link's password
        /// (an empty string when it is null) using no padding, and writes it as one encrypted file
        /// transfer.
        /// </summary>
        private async Task UpdateFirmware(byte[] data, IProgress<int> progress = null)
        {
            try
            {
                var master = await _mxDeviceCommunication.GetModbusMaster();
                master.Transport.WriteTimeout = Timeout;
                master.Transport.ReadTimeout = Timeout;

                var encryptedData = CryptoHelper.Encrypt(data, _mxDeviceCommunication.Password ?? "", PaddingMode.None);

                Action<int> progressReporter = null;
                // The IProgress is wrapped in an Action so it can be passed to the write; with no
                // progress object nothing is reported.
                if (progress != null) { progressReporter = value => progress.Report(value); }


                try {
                   await master.WriteCryptedFileAsync(_mxDeviceCommunication.ModbusAddress, FirmwareFileAddress,
                    encryptedData, progress: progressReporter);
                }
                catch (Exception) {
                    // A second failure is not caught here and reaches the caller after the master
                    // is released.
                    await master.WriteCryptedFileAsync(_mxDeviceCommunication.ModbusAddress, FirmwareFileAddressExtended,
                        encryptedData, progress: progressReporter);
                }                
            }
            finally
            {
                _mxDeviceCommunication.ReleaseModbusMaster();
            }
        }
    }
}
