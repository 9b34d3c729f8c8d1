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
	public class ArchiveParserVersion2 : IArchiveParser
	{
		private const byte EndOfLine = 0x0D;
		private const byte EndOfFields = 0x0A;
		private const byte Delimiter = 0x3B;
		private const int TimeLength = 4;
		private const int EndOfStream = -1;

		private readonly Encoding _encoding;
		private readonly DateTimeConveter _timeConverter;
		public ArchiveParserVersion2()
		{
			_timeConverter = new DateTimeConveter(TimeLength);
			_encoding = Encoding.GetEncoding(1251);
		}

		/// <summary>
		///     Читает поля записи адреса
		/// </summary>
		/// <param name="stream"></param>
		/// <returns></returns>
		public object[] ReadFields(Stream stream)
		{
			var resultArray = new List<object>();

			var timeBytes = new byte[TimeLength];
			// The record starts with a 4-byte time, then one separator byte that is skipped.
			stream.Read(timeBytes, 0, TimeLength);
			var time = _timeConverter.Convert(timeBytes, false);
			resultArray.Add(time);

			stream.Seek(1, SeekOrigin.Current);

			// IsEndOfClause reads one or two bytes (or steps one past the end after a one-byte
			// last field), so the loop body steps back 2 to the field start.
			while (!IsEndOfClause(stream))
			{
				stream.Position = stream.Position - 2;

				var lastDelimiterPos = stream.Position;
				int fieldByte;

				do
				{
					fieldByte = stream.ReadByte();
					// The last field of the file may have no terminator: the end of the stream
					// ends it, stepped over as if it were one byte.
					if (fieldByte == EndOfStream)
						stream.Seek(1, SeekOrigin.Current);
				} while (fieldByte != Delimiter && fieldByte != EndOfFields && fieldByte != EndOfLine && fieldByte != EndOfStream);

				// Step back off the terminator so the field length excludes it.
				stream.Position--;
				var fieldLength = stream.Position - lastDelimiterPos;

				if (fieldLength <= 0)
					throw new System.ArgumentException("ArchiveVladParserVersion1.ReadFields fieldLength = 0");

				var fieldByteArray = new byte[fieldLength];
				stream.Seek(lastDelimiterPos, SeekOrigin.Begin);
				stream.Read(fieldByteArray, 0, (int) fieldLength);

				// Skip the delimiter that ends this field.
				stream.Seek(1, SeekOrigin.Current);
				var fieldValue = _encoding.GetString(fieldByteArray);

				resultArray.Add(fieldValue);
			}

			return resultArray.ToArray();
		}

		/// <summary>
		///     Проверяет конец данных
		/// </summary>
		/// <param name="stream"></param>
		/// <returns></returns>
		public bool IsEndOfData(Stream stream)
		{
			return stream.Position >= stream.Length;
		}

		/// <summary>
		/// Проверяет является ли seek закрывающей последовательностью записи
		/// Поддерживает EndOfLine = 0x0D и EndOfFields = 0x0A
		/// </summary>
		/// <param name="stream"></param>
		/// <returns></returns>
		private static bool IsEndOfClause(Stream stream)
		{
			int nextByte = stream.ReadByte();
			if (nextByte == EndOfLine || nextByte == EndOfFields || nextByte == EndOfStream)
			{
				return true;
			}

			// When the first byte is not a terminator, a second byte is read; at the end of the
			// file the first byte is a one-byte last field without its terminator, so the
			// position steps one past the end for the caller's step back of 2.
			nextByte = stream.ReadByte();
			if (nextByte == EndOfStream)
			{
				// В некоторых .csv файлах нет завершающей последовательности
				// когда конец итема находится в конце файла. Здесь мы это обрабатываем
				// заодно обрабатываем возможную ошибку в логике архива,
				// когда конец элемента определяется по прочитанному в файле потока размеру,
				// который может не совпадать с фактическим кол-вом байт в файле, что
				// приведет к ошибке end of stream
				stream.Seek(1, SeekOrigin.Current);
			}

			return false;
		}
		
	}
}
