/*
 * Splits one archive record from a seekable stream into an object array. The first item is a time
 * value decoded from four bytes, and the rest are text fields decoded with code page 1251. Each
 * field ends at a ';' (0x3B) or 0x0A byte and is reread from its start once its end is found. The
 * record ends when the byte after a terminator is 0x0D, and IsEndOfData lets a caller repeat this
 * until the stream is used up.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using CommonMxCommunication.Converters;
using CommonMxCommunication.Interfaces.Auxiliary;

namespace CommonMxCommunication.Strategies.Auxiliary
{
	/// <summary>
	/// Чтение файла архива
	/// </summary>
    public class ArchiveVladParserVersion1 : IArchiveParser
	{
		const byte EndOfLine = 0x0D;
		const byte EndOfFields = 0x0A;
		const byte Delimiter = 0x3B;
		const int TimeLength = 4;
		const int EndOfStream = -1;

		private readonly Encoding _encoding;
		private readonly DateTimeConveter _timeConverter = new DateTimeConveter(TimeLength);
		public ArchiveVladParserVersion1()
		{
			_encoding = Encoding.GetEncoding(1251);
		}

		/// <summary>
		/// Читает поля записи адреса
		/// </summary>
		/// <param name="stream"></param>
		/// <returns></returns>
		public object[] ReadFields(Stream stream)
		{
			var resultArray = new List<object>();

			var timeBytes = new byte[TimeLength];
			stream.Read(timeBytes, 0, TimeLength);
			var time = _timeConverter.Convert(timeBytes, false);
			resultArray.Add(time);

			stream.Seek(1, SeekOrigin.Current);

			// When the first byte is 0x0D the loop stops after reading only that byte; otherwise a
			// second byte is read, which is why the body steps back 2 to the field start.
			while (stream.ReadByte() != EndOfLine && stream.ReadByte() != EndOfStream)
			{
				stream.Position = stream.Position - 2;

				var lastDelimiterPos = stream.Position;
				int fieldByte;

				do
				{
					fieldByte = stream.ReadByte();
					// A field must end with ';' or 0x0A; running out of bytes first throws,
					// reporting both positions.
					if (fieldByte == EndOfStream)
						throw new System.ArgumentException($"Unexpected end of stream, expected Delimiter(0x3B) or EndOfFields(0x0A), last delimiter position: {lastDelimiterPos}, current position: {stream.Position}");
				} while (fieldByte != Delimiter && fieldByte != EndOfFields);

				stream.Position--;
				var fieldLength = stream.Position - lastDelimiterPos;

				if (fieldLength <= 0)
					throw new System.ArgumentException("ArchiveVladParserVersion1.ReadFields fieldLength = 0");

				var fieldByteArray = new byte[fieldLength];
				stream.Seek(lastDelimiterPos, SeekOrigin.Begin);
				stream.Read(fieldByteArray, 0, (int)fieldLength);

				// This step passes over the terminator: for "ab;" starting at p, the field is read
				// as bytes p and p+1, and this leaves the position at p+3.
				stream.Seek(1, SeekOrigin.Current);
				var fieldValue = _encoding.GetString(fieldByteArray);

				resultArray.Add(fieldValue);
			}

			return resultArray.ToArray();
		}

		/// <summary>
		/// Проверяет конец данных
		/// </summary>
		/// <param name="stream"></param>
		/// <returns></returns>
		public bool IsEndOfData(Stream stream)
		{
			return stream.Position >= stream.Length;
		}
	}
}
