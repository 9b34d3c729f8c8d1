/*
 * Splits a length-prefixed block of zero-terminated strings, read from the given offset, into
 * decoded text and matching raw bytes.
 */
using CommonMxCommunication.DeviceStructs;
using CommonMxCommunication.Exceptions;
using CommonMxCommunication.Interfaces.Auxiliary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalmenex.Configurer.Localization.Properties;

namespace CommonMxCommunication.Strategies.Auxiliary
{
	/// <summary>
	/// Стратегия чтения контейнера строк версии 1
	/// </summary>
	public class ContainerStringVersion1 : IContainerStringStrategy
	{
		/// <summary>
		/// Прочитать контейнер строк версии 1
		/// </summary>
		public StructContainerStringCollection ReadContainerStrings(byte[] storageContainer, int offset)
		{
			var stringContainer = storageContainer.Skip(offset).ToArray();

			// The first two bytes, read with BitConverter, give the string area size, and only
			// that many bytes after them are scanned.
			var arraySize = BitConverter.ToInt16(stringContainer.Take(2).ToArray(), 0);
			stringContainer = stringContainer.Skip(2).Take(arraySize).ToArray();

			var rawString = new List<byte>();

			var result = new StructContainerStringCollection
			{
				StringAreaSize = arraySize,
				Strings = new List<string>(),
				RawStrings = new List<List<byte>>()
			};

			for (var byteIdx = 0; byteIdx < arraySize; byteIdx++)
			{
				try
				{
					// Example: size 5 with bytes 41 42 00 43 00 yields two strings; bytes after
					// the last zero are dropped, and adjacent zeros yield empty strings.
					if (stringContainer[byteIdx] != 0)
					{
						rawString.Add(stringContainer[byteIdx]);
						continue;
					}

					// A copy is stored because rawString is cleared and reused for the next
					// string.
					result.RawStrings.Add(new List<byte>(rawString));
					result.Strings.Add(Encoding.GetEncoding(1251).GetString(rawString.ToArray()));
					rawString.Clear();
				}
				catch (Exception ex)
				{
					// A size larger than the bytes actually present fails on indexing and is
					// reported here with that byte index.
					throw new ConvertingToConfigFormatException(Resources.ConfigurationProtocol_StringsConstructionError + byteIdx.ToString(), ex);
				}
			}

			return result;
		}
	}
}
