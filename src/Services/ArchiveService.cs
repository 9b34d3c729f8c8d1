using Modbus.Device;
using Configurer.CommonObjects.ArchiveClasses;
using Configurer.CommonObjects.CommunicationClasses;
using Configurer.CommonObjects.ConfigurationClasses;
using Configurer.CommonObjects.Exceptions;
using Configurer.CommonObjects.Services;
using Jalmenex.Configurer.Localization.Properties;
using CommonMxCommunication.Communications;
using CommonMxCommunication.Helpers;
using CommonMxCommunication.Interfaces.Auxiliary;
using CommonMxCommunication.Strategies.Auxiliary;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace CommonMxCommunication.Services
{
	/// <summary>
	/// Сервис работы с архивами
	/// </summary>
	[DataContract(IsReference = true)]
	public class ArchiveService : IArchiveService, ICommunicationRequiredService
	{
		/// <summary>
		/// Адрес файла индексов архива в устройстве
		/// </summary>
		private const ushort IndexFileAddress = 0x4000;

		/// <summary>
		/// Стартовый адрес со смещением сегмента
		/// </summary>
		private const int StartArchiveAddress = 0x1000;

		/// <summary>
		/// Словарь, отображающий статус из числа (в виде строки) в статус в виде текста
		/// </summary>
		private static readonly IReadOnlyDictionary<string, string> StatusToQuality = new Dictionary<string, string>()
		{
			{ "1", "GOOD" },
			{ "0", "BAD" }
		};

		/// <summary>
		/// Парсер для чтения архива
		/// </summary>
		private IArchiveParser _archiveParser;

		/// <summary>
		/// Коммуникация устройства
		/// </summary>
		[DataMember]
		private MxDeviceCommunication _mxDeviceCommunication;

		/// <summary>
		/// Коммуникация устройства
		/// </summary>
		public MxDeviceCommunication Communication
		{
			get { return _mxDeviceCommunication; }
			set { _mxDeviceCommunication = value; }
		}

		/// <summary>
		/// Конструктор сервиса работы с архивами
		/// </summary>
		/// <param name="mxDeviceCommunication">Коммуникация устройства</param>
		public ArchiveService(MxDeviceCommunication mxDeviceCommunication, IArchiveParser archiveParser)
		{
			_archiveParser = archiveParser;
			_mxDeviceCommunication = mxDeviceCommunication;
		}

		/// <summary>
		/// Прочитать архив
		/// </summary>
		/// <param name="source">Источник архива</param>
		/// <returns>Архив</returns>
		public async Task<Archive> ReadArchive(string source)
		{
			try
			{
				// Every path after taking the master releases it in the finally block.
				var modbus = await _mxDeviceCommunication.GetModbusMaster();
				try
				{
					var archiveIndex = await ReadArchiveIndex(modbus);
					var decryptedArchiveIndex = DecryptArchiveIndex(archiveIndex, _mxDeviceCommunication.Password ?? "");
					// Each archive part has a 4-byte entry in the decrypted index. Example: a
					// 16-byte index means four parts, read from 0x1000 to 0x1003.
					var archivesCount = decryptedArchiveIndex.Length / 4;
					var resultArchive = new List<byte>();

					for (var i = 0; i < archivesCount; i++)
					{
						try
						{
							// A part that fails to read is logged and skipped, so the archive may
							// have gaps instead of failing entirely. A decryption failure is not
							// caught here and aborts the whole read.
							var archiveFilePart = await ReadArchiveFilePart(modbus, i);
							var decryptedArchiveFilePart = DecryptArchiveFilePart(archiveFilePart, _mxDeviceCommunication.Password ?? "", i);
							resultArchive.AddRange(decryptedArchiveFilePart);
						}
						catch (Modbus.SlaveException ex)
						{
							Jalmenex.Common.Tools.Logging.JalmenexLogging.LogErrorException(typeof(ArchiveService), nameof(ReadArchive), $"ArchiveNumber: {i + 1}", ex);
						}
						catch (IOException ex)
						{
							Jalmenex.Common.Tools.Logging.JalmenexLogging.LogErrorException(typeof(ArchiveService), nameof(ReadArchive), $"ArchiveNumber: {i + 1}", ex);
						}
					}

					var timeZoneShiftInSeconds = 0.0;

					//чтение временной зоны устрйоства для приведения к ней всех архивных записей с устройства
					//таким образом у оффлайн-графиков будет время устройства в случае загрузки архива с него
					var timeService = _mxDeviceCommunication.GetService<ITimeService>() as TimeService;
					if (timeService != null && timeService.CanSyncTimeZone)
					{
						// Only the base UTC offset is applied; daylight saving rules are not used.
						timeZoneShiftInSeconds = (await timeService.GetTimeZone(modbus, _mxDeviceCommunication.ModbusAddress)).BaseUtcOffset.TotalSeconds;
					}

					var registeredSources = new HashSet<string>();
					var data = new Dictionary<DateTime, ICollection<ArchiveValue>>();
					if (_archiveParser == null)
					{
						// Falls back to the version 2 parser when none was supplied, and keeps it
						// for later calls.
						_archiveParser = new ArchiveParserVersion2();
					}
					using (var memoryStream = new MemoryStream(resultArchive.ToArray()))
					{
						while (!_archiveParser.IsEndOfData(memoryStream))
						{
							// Поля могут быть в следующем порядке: 
							// Date & Time, value, Status
							// или
							// Date & Time, Id, value, Status
							var archiveRecord = _archiveParser.ReadFields(memoryStream);
							if (archiveRecord != null)
							{
								var time = (DateTime)archiveRecord[0];
								time = time.AddSeconds(timeZoneShiftInSeconds);

								// The second field is an id only in the four-field layout; records
								// without a parseable id are ignored.
								var isIdParsed = int.TryParse(
									archiveRecord[1].ToString(),
									NumberStyles.AllowHexSpecifier,
									CultureInfo.CurrentCulture,
									out var id);
								// Нажно проверить флаг, а потом использовать id, т.к. если это не id, 
								// то там просто число будет, не id одного из параметров.
								if (isIdParsed)
								{
									// Records whose id matches no parameter are dropped.
									var parameterCommunication = _mxDeviceCommunication.CurrentDevice.GetParameterCommunicationById(id) as ParameterCommunication;
									if (parameterCommunication != null)
									{
										string value;
										try
										{
											// Only FormatException falls back to raw text; other
											// conversion errors propagate.
											value = parameterCommunication.Converter.Convert(archiveRecord[2].ToString().StringToByteArray().Reverse().ToArray(), false).ToString();
										}
										catch (FormatException)
										{
											value = archiveRecord[2].ToString();
										}

										var parameter = _mxDeviceCommunication.CurrentDevice.GetParameterByCommunication(parameterCommunication);
										// Names are qualified by the parent to keep equal names in
										// different groups apart.
										var parameterName = parameter.Parent.Name + "." + parameter.Name;

										// Если данный статус найден в словаре преобразования, берем статус из словаря, иначе берем статус 
										// просто как число.
										var archiveValue = new ArchiveValue(parameterName, value,
											StatusToQuality.ContainsKey(archiveRecord[3].ToString())
												? StatusToQuality[archiveRecord[3].ToString()]
												: archiveRecord[3].ToString());
										registeredSources.Add(parameterName);

										// Records with the same timestamp are grouped under one
										// key.
										if (data.ContainsKey(time))
										{
											data[time].Add(archiveValue);
										}
										else
										{
											data[time] = new List<ArchiveValue>() { archiveValue };
										}
									}
								}
							}
						}
					}

					return new Archive(registeredSources.ToList(), data, source);
				}
				finally
				{
					_mxDeviceCommunication.ReleaseModbusMaster();
				}
			}
			catch (InvalidOperationException ex)
			{
				throw new DeviceOfflineException(_mxDeviceCommunication.Address, ex);
			}
			catch (CryptographicException ex)
			{
				throw new DeviceOfflineException(_mxDeviceCommunication.Address, ex);
			}
			catch (IOException ex)
			{
				throw new DeviceOfflineException(_mxDeviceCommunication.Address, ex);
			}
		}

		/// <summary>
		/// Чтение индекса архивных файлов
		/// </summary>
		/// <param name="modbus">Мастер modbus</param>
		/// <returns>Массив зашифрованных байт индекса архиа</returns>
		private async Task<byte[]> ReadArchiveIndex(ModbusMaster modbus)
		{
			try
			{
				return await modbus.ReadFileRecordAsync(_mxDeviceCommunication.ModbusAddress, IndexFileAddress);
			}
			catch (Exception ex)
			{
				throw new IOException(Resources.Archive_ReadingIndexError, ex);
			}
		}

		/// <summary>
		/// Дешифрование индекса архива (индекс, читаемый по адресу 0x4000)
		/// </summary>
		/// <param name="archiveIndex">Индекс архива, зашифрованный</param>
		/// <param name="password">Пароль для конфигурации</param>
		/// <returns>Дешифрованный архив</returns>
		private byte[] DecryptArchiveIndex(byte[] archiveIndex, string password)
		{
			try
			{
				// PaddingMode.None requires the input length to be a whole number of cipher
				// blocks.
				return CryptoHelper.Decrypt(archiveIndex, password, PaddingMode.None);
			}
			catch (Exception ex)
			{
				throw new CryptographicException(Resources.Archive_DecryptingIndexError, ex);
			}
		}

		/// <summary>
		/// Чтение части архивного файла с устройства
		/// </summary>
		/// <param name="modbus">Мастер modbus</param>
		/// <param name="archiveFilePartIndex">Индекс части архива</param>
		/// <returns>Часть файла архива</returns>
		private async Task<byte[]> ReadArchiveFilePart(ModbusMaster modbus, int archiveFilePartIndex)
		{
			try
			{
				// Part addresses follow the start address consecutively; the ushort cast wraps if
				// the index grows past the range.
				return await modbus.ReadFileRecordAsync(_mxDeviceCommunication.ModbusAddress, (ushort)(StartArchiveAddress + archiveFilePartIndex));
			}
			catch (Exception ex)
			{
				throw new IOException(Resources.Archive_ReadingArchivePartError + archiveFilePartIndex.ToString(), ex);
			}
		}

		/// <summary>
		/// Дешифрование части архива
		/// </summary>
		/// <param name="archiveFilePart">Часть архива</param>
		/// <param name="password">Пароль конфигурации</param>
		/// <param name="archiveFilePartIndex">Индекс части архива</param>
		/// <returns>Дешифрованный архив</returns>
		private byte[] DecryptArchiveFilePart(byte[] archiveFilePart, string password, int archiveFilePartIndex)
		{
			try
			{
				return CryptoHelper.Decrypt(archiveFilePart, password, PaddingMode.None);
			}
			catch (Exception ex)
			{
				throw new CryptographicException(Resources.Archive_DecryptingArchivePartError + archiveFilePartIndex.ToString(), ex);
			}
		}

		/// <summary>
		/// Имя сервиса
		/// </summary>
		public string Name
		{
			get { return "Archive"; }
		}
	}
}
