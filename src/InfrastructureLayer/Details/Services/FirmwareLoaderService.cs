/*
 * Runs a firmware loader as an external process and turns its output into progress reports. The
 * firmware file path is the program to start, and its command line carries either a serial port or
 * an IP address. UpdateFirmware sets up a ten-minute cancellation source and the progress sink,
 * then runs ProcessWriter on a task. It returns true only when the loader exits with code 0 and no
 * cancellation was requested. The output handler converts progress lines into percentages, while
 * any non-blank error line cancels the run.
 */
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Configurer.CommonObjects.CommunicationClasses;
using CommonMxCommunication.InfrastructureLayer.Details.Interfaces;
using Jalmenex.Common.Tools.Logging;
using System;

namespace CommonMxCommunication.InfrastructureLayer.Details.Services
{
    public class FirmwareLoaderService : IFirmwareLoader
    {
        private static readonly Encoding LoaderEncoding = Encoding.UTF8;
        /// <summary>
        /// These are the UTF-8 byte-order mark decoded to characters. Loader lines are trimmed of
        /// it before parsing or blank checks.
        /// </summary>
        private static readonly char[] PreambleChars = LoaderEncoding.GetChars(LoaderEncoding.GetPreamble());

        private ICommunicationSettings _settings;
        private CancellationTokenSource _tokenSource;
        private int MaxValue { get; set; } = 100;
        private IProgress<int> _progress;
        private double Step { get; set; } = 1;
        private int StartValue { get; set; }
        /// <summary>
        /// Set by a progressMaxValue= line so that the next progressValue= line becomes StartValue.
        /// Until a max line arrives, StartValue 0 and Step 1 pass raw values through unchanged.
        /// </summary>
        private bool IsInitialState { get; set; }
        
        private const string SilentAttribute = "/silent";
        private const string PortAttribute = "/portname:";
        private const string IpAttribute = "/ip:";

        private const string ProgressString = "progressValue=";
        private const string ProgressMaxValueString = "progressMaxValue=";
    
        public async Task<bool> UpdateFirmware(string filePath, IProgress<int> progress = null)
        {
            _tokenSource = new CancellationTokenSource(TimeSpan.FromMinutes(10));
            _progress = progress;

            try
            {
                // The token stops the task only if it is cancelled before the task starts; the
                // await then throws and false is returned. A timeout or error-line cancellation
                // during the run lets the loader finish, and the IsCancellationRequested check
                // then makes the result false.
                return await Task.Factory.StartNew(() => ProcessWriter(filePath), _tokenSource.Token)
                       && _tokenSource.IsCancellationRequested == false;
            }
            catch (Exception ex)
            {
                JalmenexLogging.LogErrorException(typeof(FirmwareLoaderService), nameof(UpdateFirmware), filePath, ex);
                return false;
            }
            finally
            {
                _tokenSource = null;
                _progress = null;
            }
        }
    
        public FirmwareLoaderService(ICommunicationSettings settings)
        {
            _settings = settings;
        }
        
        public ICommunicationSettings CommunicationSettings
        {
            get => _settings;
            set
            {
                // Only serial and TCP settings are accepted here. The constructor does no such
                // check, so other types fail later in ProcessWriter with ArgumentException.
                if (value is SerialCommunicationSettings || value is TcpCommunicationSettings)
                    _settings = value;
                else
                    throw new ArgumentException($"{value.GetType().FullName} to FirmwareLoaderService._settings");
            }
        }

        /// <summary>
        /// Polls every 100 ms until the serial port is free or the timeout in milliseconds passes.
        /// On timeout it proceeds anyway.
        /// </summary>
        private static void CommunicationPortAwaiter(string name, int timeoutMilliseconds)
        {
            var start = DateTime.Now;
            while(CommunicationManager.CommunicationPool.IsBusySerialPortConnection(name))
            {
                Thread.Sleep(100);
                // The elapsed time is checked after each sleep, so the wait can exceed the timeout
                // by up to one 100 ms step.
                if ((DateTime.Now - start).TotalMilliseconds > timeoutMilliseconds)
                    return;
            }
        }

        private bool ProcessWriter(string filePath)
        {
            switch (_settings)
            {
                case SerialCommunicationSettings _:
                    return WriteBySerialPort(CreateProcessStartInfoForSerialPortConnection(filePath));
                case TcpCommunicationSettings _:
                    return WriteByEthernet(CreateProcessStartInfoForEthernetConnection(filePath));
                default:
                    throw new ArgumentException(nameof(_settings));
            }
        }

        private ProcessStartInfo CreateProcessStartInfoForSerialPortConnection(string filePath)
        {
            // Builds the loader command line; for example, port COM3 gives "/silent
            // /portname:COM3". Shell execution is off because stream redirection requires it.
            return new ProcessStartInfo
            {
                FileName = filePath,
                Arguments = $"{SilentAttribute} {PortAttribute}{((SerialCommunicationSettings)_settings).Port}",
                UseShellExecute = false,
                RedirectStandardError = true,
                StandardErrorEncoding = LoaderEncoding,
                StandardOutputEncoding = LoaderEncoding,
                RedirectStandardOutput = true
            };
        }

        private ProcessStartInfo CreateProcessStartInfoForEthernetConnection(string filePath)
        {
            return new ProcessStartInfo
            {
                FileName = filePath,
                Arguments = $"{SilentAttribute} {IpAttribute}{((TcpCommunicationSettings)_settings).IpAddress}",
                UseShellExecute = false,
                RedirectStandardError = true,
                StandardErrorEncoding = LoaderEncoding,
                StandardOutputEncoding = LoaderEncoding,
                RedirectStandardOutput = true
            };
        }

        private bool WriteByEthernet(ProcessStartInfo processStartInfo)
        {
            return StartProcess(processStartInfo);
        }

        private bool WriteBySerialPort(ProcessStartInfo processStartInfo)
        {
            // Waits up to 20 000 ms for the pool to release the connection named by Address. The
            // loader then starts whether or not the connection was released.
            CommunicationPortAwaiter(((SerialCommunicationSettings)_settings).Address, 20000);
            return StartProcess(processStartInfo);
        }
        
        private bool StartProcess(ProcessStartInfo processStartInfo)
        {
            using (var process = new Process())
            {
                process.StartInfo = processStartInfo;
                process.ErrorDataReceived += ProcessOnErrorDataReceived;
                process.OutputDataReceived += ProcessOnOutputDataReceived;
                process.Start();
                // Asynchronous reads begin after Start and before WaitForExit, so both handlers
                // run while the loader writes.
                process.BeginErrorReadLine();
                process.BeginOutputReadLine();
                process.WaitForExit();
                return process.ExitCode == 0;
            }
        }

        private void ProcessOnOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                if (e?.Data != null && e.Data.StartsWith(ProgressMaxValueString))
                {
                    // The value after the first '=' is parsed as an integer.
                    MaxValue = int.Parse(e.Data.Substring(e.Data.IndexOf("=", StringComparison.Ordinal) + 1).Trim(PreambleChars));
                    IsInitialState = true;
                }
                if (e?.Data != null && e.Data.StartsWith(ProgressString))
                {
                    if (IsInitialState)
                    {
                        StartValue = int.Parse(e.Data.Substring(e.Data.IndexOf("=", StringComparison.Ordinal) + 1)
                            .Trim(PreambleChars));
                        // Example: progressMaxValue=500 followed by progressValue=100 gives
                        // StartValue 100 and Step 4, so a later progressValue=300 reports
                        // (300-100)/4 = 50. If the first value equals MaxValue, Step is 0 and the
                        // report conversion throws, which the catch logs.
                        Step = (MaxValue - StartValue) / 100.0;
                        IsInitialState = false;
                    }
                    _progress?.Report(Convert.ToInt32(Math.Round((int.Parse(e.Data.Substring(e.Data.IndexOf("=", StringComparison.Ordinal) + 1).Trim(PreambleChars)) - StartValue) / Step)));
                }
            }
            catch (Exception ex)
            {
                // A malformed line is logged and skipped. The loader keeps running, and later
                // lines are still handled.
                JalmenexLogging.LogErrorException(typeof(FirmwareLoaderService), nameof(UpdateFirmware), e?.Data, ex);
            }
        }

        private void ProcessOnErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Blank or BOM-only lines are ignored. Any other error text cancels the token, so
            // UpdateFirmware returns false even if the loader then exits with code 0.
            if (string.IsNullOrWhiteSpace(e?.Data?.Trim(PreambleChars))) return;
            _tokenSource.Cancel();
            JalmenexLogging.LogErrorMessage(typeof(FirmwareLoaderService), nameof(UpdateFirmware), string.Empty, e.Data);
        }
    }
}
