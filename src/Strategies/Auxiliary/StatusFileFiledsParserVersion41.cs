/*
 * Turns the text fields of a status file into (name, value, quality) triples. ParseHeader uses the
 * constructor's map from field name to a localized name and an optional converter to check and
 * rename exactly four header items. ParseData resolves the hex id of each row through the
 * parameter repository. Values arrive as hex text whose bytes are reversed before conversion, and
 * quality is null for status "1" and localized bad-quality text otherwise.
 */
using CommonMxCommunication.Communications;
using CommonMxCommunication.Converters;
using CommonMxCommunication.Helpers;
using CommonMxCommunication.Interfaces;
using Configurer.CommonObjects.ConfigurationClasses;
using Configurer.CommonObjects.Interfaces;
using Jalmenex.Common.Tools.Logging;
using Jalmenex.Configurer.Localization.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonMxCommunication.Strategies.Auxiliary
{
	/// <summary>
	/// Разбор полей файла статуса версии 4.1
	/// </summary>
	internal class StatusFileFiledsParserVersion41
	{
		/// <summary>
		/// Соответствие имени поля заголовка локализованному имени и конвертеру
		/// </summary>
		private readonly IDictionary<string, (string, BaseSimpleTypeConverter)> _localizationMapper;

		public StatusFileFiledsParserVersion41(IDictionary<string, (string, BaseSimpleTypeConverter)> localizationMapper)
		{
			// A null map is rejected up front, since every header lookup depends on it.
			_localizationMapper = localizationMapper ?? throw new ArgumentNullException(nameof(localizationMapper));
		}

		/// <summary>
		/// Разобрать заголовок файла статуса
		/// </summary>
		public IEnumerable<(string, string, string)> ParseHeader(IEnumerable<string[]> expectedRawHeader)
		{
			var rawHeader = expectedRawHeader?.ToList() ?? throw new ArgumentNullException(nameof(expectedRawHeader));

			// Null entries are left out of the count, so four non-null items are needed to
			// continue.
			if (rawHeader.Count(item => item != null) != 4)
			{
				LogAndThrowHeaderCount(rawHeader, 4);
			}

			var result = new List<(string, string, string)>(4);
			foreach (var item in rawHeader)
			{
				// Each item must be name, value and status, and the name must be a key of the map,
				// so the indexer below finds it.
				ValidateItemAndLogError(3, 0, item);

				var mapping = _localizationMapper[item[0]];
				// Example: value "0102" becomes bytes 01 02, reversed to 02 01 before the mapped
				// converter sees them; without a converter the text is kept unchanged.
				var value = mapping.Item2 != null
					? mapping.Item2.Convert(ArraysHelpers.StringToByteArray(item[1]).Reverse().ToArray(), false).ToString()
					: item[1];
				var quality = item[2] != "1" ? Resources.ConfigurationProtocol_StatusBadQuality : null;

				result.Add((mapping.Item1, value, quality));
			}

			return result;
		}

		/// <summary>
		/// Разобрать строки данных файла статуса
		/// </summary>
		public IEnumerable<(string, string, string)> ParseData(IEnumerable<string[]> rawData, IParametersRepository repository)
		{
			var rows = rawData?.ToList() ?? throw new ArgumentNullException(nameof(rawData));
			if (repository == null)
			{
				throw new ArgumentNullException(nameof(repository));
			}

			var result = new List<(string, string, string)>(rows.Count);
			foreach (var row in rows)
			{
				// Rows of three or four fields pass, but only the first three are read, through
				// the fixed indices below.
				if (row.Length < 3 || row.Length > 4)
				{
					LogAndThrowDataFieldsCount(row);
				}

				var (idIndex, valueIndex, statusIndex) = (0, 1, 2);
				var quality = row[statusIndex] != "1" ? Resources.ConfigurationProtocol_StatusBadQuality : null;

				int id;
				try
				{
					// Ids are hex, so "1A" gives 26; text that is not hex, like an id with no
					// known parameter, keeps the raw id and value.
					id = Convert.ToInt32(row[idIndex], 16);
				}
				catch (Exception)
				{
					result.Add((row[idIndex], row[valueIndex], quality));
					continue;
				}

				var parameterCommunication = repository.GetParameterCommunicationById(id) as ParameterCommunication;
				if (parameterCommunication == null)
				{
					result.Add((row[idIndex], row[valueIndex], quality));
				}
				else
				{
					var parameter = repository.GetParameterByCommunication(parameterCommunication);
					// WordsLength * 2 is the size passed for the binary view, so 2 words give 4.
					var value = ConvertValue(row[valueIndex], parameterCommunication.Converter, parameter.DesiredView, parameterCommunication.WordsLength * 2);
					result.Add((parameter.Name, value, quality));
				}
			}

			return result;
		}

		/// <summary>
		/// Преобразовать сырое значение в строку с учетом желаемого вида
		/// </summary>
		private string ConvertValue(string rawString, IModbusValueConverter converter, ElementDesiredView desiredView, int binarySize)
		{
			try
			{
				// Any failure below, including a converter error, returns the raw text, so one bad
				// value does not stop the row loop.
				if (converter == null)
				{
					return rawString;
				}

				var bytes = ArraysHelpers.StringToByteArray(rawString).Reverse().ToArray();
				var value = converter.Convert(bytes, false);

				switch (desiredView)
				{
					case ElementDesiredView.Hex:
						// The unboxing cast works only when the converter returned a boxed ulong;
						// otherwise the catch returns the raw text.
						return ((ulong)value).ToString("X");
					case ElementDesiredView.Binary:
						return UlongToBinary.Convert(Convert.ToUInt64(value), binarySize);
					default:
						return value.ToString();
				}
			}
			catch (Exception)
			{
				return rawString;
			}
		}

		private void LogAndThrowHeaderCount(List<string[]> rawHeader, int headerItems)
		{
			// Fields are joined with ';' and rows with new lines for the log before the throw.
			JalmenexLogging.LogErrorMessage(typeof(StatusFileFiledsParserVersion41), nameof(ParseHeader), "Expected four header items",
				rawHeader
					.Select(row => row?.Aggregate((p, c) => p + ";" + c))
					.Aggregate((p, c) => p + Environment.NewLine + c), "");
			throw new ArgumentException($"rawHeader.Count != {headerItems}");
		}

		private void ValidateItemAndLogError(int expectedItemCount, int namePosition, string[] item)
		{
			if (item.Length != expectedItemCount)
			{
				JalmenexLogging.LogErrorMessage(typeof(StatusFileFiledsParserVersion41), nameof(ParseHeader), "Expected three items in field",
					item.Aggregate((p, c) => p + ";" + c), "");
				throw new ArgumentException($"item.Length != {expectedItemCount}");
			}

			if (!_localizationMapper.ContainsKey(item[namePosition]))
			{
				JalmenexLogging.LogErrorMessage(typeof(StatusFileFiledsParserVersion41), nameof(ParseHeader), "Unexpected header item", item[namePosition], "");
				throw new ArgumentException("Unexpected header item " + item[namePosition]);
			}
		}

		private void LogAndThrowDataFieldsCount(string[] row)
		{
			JalmenexLogging.LogErrorMessage(typeof(StatusFileFiledsParserVersion41), nameof(ParseData), $"Incorrect fields count in status row - {row.Length}",
				row.Aggregate((p, c) => p + ";" + c), "");
			throw new ArgumentException($"Incorrect fields count in status row - {row.Length}");
		}
	}
}
