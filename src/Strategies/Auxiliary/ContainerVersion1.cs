using CommonMxCommunication.Interfaces.Auxiliary;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonMxCommunication.Strategies.Auxiliary
{
	/// <summary>
	/// Стратегия контейнера версии 1
	/// </summary>
	public class ContainerVersion1 : IContainerStrategy
	{
		/// <summary>
		/// Определить словарь (ID контейнера - смещение в файле 'Рабочая программа') контейнеров
		/// </summary>
		/// <param name="workingProgram">Файл 'Рабочая программа'</param>
		/// <returns>Словарь (ID контейнера - смещение в файле 'Рабочая программа') контейнеров</returns>
		public ILookup<int, int> ContainersOffsets(byte[] workingProgram)
		{
			// A lookup rather than a dictionary is returned, so duplicate container IDs keep every
			// offset instead of throwing.
			var containersOffsets = new List<Tuple<int, int>>();

			//Количество контейнеров в файле 'Рабочая программа'
			var containersCount = BitConverter.ToInt32(workingProgram.Skip(16).Take(4).ToArray(), 0);
			//Смещение от начала файла 'Рабочая программа' до контейнера
			var currentOffset = 20; //Размер заголовка файла 'Рабочая программа' - 20 байт

			// Each container header is 4-byte ID then 4-byte size, and the size includes the
			// header itself, so adding it gives the next container. Example: first container at 20
			// with size 100 puts the next at 120.
			for (var i = 0; i < containersCount; i ++)
			{
				//Идентификационный номер контейнера
				var containerId = BitConverter.ToInt32(workingProgram.Skip(currentOffset).Take(4).ToArray(), 0);
				//Размер контейнера
				var containerSize = BitConverter.ToInt32(workingProgram.Skip(currentOffset + 4).Take(4).ToArray(), 0);

				// The stored offset points at the container header, not its payload.
				containersOffsets.Add(new Tuple<int, int>(containerId, currentOffset));

				//Смещение позволяет получить следующий контейнер
				currentOffset += containerSize;
			}

			return containersOffsets.ToLookup(container => container.Item1, container => container.Item2);
		}

		/// <summary>
		/// Получить контейнер версии 1, который находится в файле 'Рабочая программа' по смещению
		/// </summary>
		/// <param name="workingProgram">Файл 'Рабочая программа'</param>
		/// <param name="offset">Смещение</param>
		/// <returns>Контейнер версии 1</returns>
		public byte[] GetContainer(byte[] workingProgram, int offset)
		{
			//Размер контейнера
			var containerSize = BitConverter.ToInt32(workingProgram.Skip(offset + 4).Take(4).ToArray(), 0);
			// The returned bytes include the 8-byte header, since size counts from the container
			// start.
			return workingProgram.Skip(offset).Take(containerSize).ToArray();
		}
	}
}
