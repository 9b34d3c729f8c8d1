using Configurer.CommonObjects.CommunicationClasses;
using Configurer.CommonObjects.ConfigurationClasses;
using CommonMxCommunication.DeviceStructs;
using System;
using System.Collections.Generic;
using System.Linq;
using CommonMxCommunication.Factories;
using CommonMxCommunication.Interfaces;

namespace CommonMxCommunication.Services
{
	public class DeviceInfoContainer
	{
		/// <summary>
		/// Название устройства
		/// </summary>
		public string DeviceName { get; set; }

		/// <summary>
		/// Серийный номер
		/// </summary>
		public ulong DeviceSeriesNum { get; set; }

		/// <summary>
		/// Серия устройства
		/// </summary>
		public string DeviceSeriesName { get; set; }

		/// <summary>
		/// Название модуля
		/// </summary>
		public string ModuleName { get; set; }

		/// <summary>
		/// Имя производителя
		/// </summary>
		public string OrganizationName { get; set; }

		/// <summary>
		/// Почта производителя
		/// </summary>
		public string OrganizationEmail { get; set; }

		/// <summary>
		/// Производитель
		/// </summary>
		public ulong EnterprisesCompanyNum { get; set; }

		/// <summary>
		/// Тип устройства
		/// </summary>
		public ulong DeviceTypeNum { get; set; }
	}

	/// <summary>
	/// Сервис работы с ContainerString
	/// </summary>
	[System.Runtime.Serialization.DataContract(IsReference = true)]
	public class DeviceInfoContainerService : IDeviceInfoContainerService
	{
		#region Поля

		/// <summary>
		/// Информация с устройства
		/// </summary>
		private readonly DeviceInfoContainer _info;
		#endregion

		#region Реквизиты

		/// <summary>
		/// OID для получения номера компании
		/// </summary>
		private const int EnterpriseCompanyOIDUid = 0x125E00;

		/// <summary>
		/// OID серии устройства
		/// </summary>
		private const int SeriesOIDUid = 0x125F00;

		/// <summary>
		/// OID для получения номера устройства
		/// </summary>
		private const int DeviceOIDUid = 0x126000;

		/// <summary>
		/// OID названия модуля
		/// </summary>
		private const int ModuleNameUid = 0x149F00;
		/// <summary>
		/// OID названия организации
		/// </summary>
		private const int OrganizationUid = 0x14A000;
		/// <summary>
		/// OID почты организации
		/// </summary>
		private const int OrganizationEmailUid = 0x14A100;
		/// <summary>
		/// OID названия серии
		/// </summary>
		private const int SeriesNameUid = 0x14A200;
		/// <summary>
		/// OID названия устройства
		/// </summary>
		private const int DeviceNameUid = 0x14A300; 
		#endregion

		#region Свойства

		/// <summary>
		/// Имя сервиса
		/// </summary>
		public string Name
		{
			get { return "IDeviceInfoContainerService"; }
		}

		#endregion


		/// <summary>
		/// All values are read once here; GetInfo returns the same cached object.
		/// </summary>
		public DeviceInfoContainerService(Node infoNode, Node snmpNode)
		{
			_info = new DeviceInfoContainer();

			// Заполняем данные с устройства
			_info.ModuleName = (string)GetNodeValue(FindNodeByOid(infoNode, ModuleNameUid));
			_info.OrganizationName = (string)GetNodeValue(FindNodeByOid(infoNode, OrganizationUid));
			_info.OrganizationEmail = (string)GetNodeValue(FindNodeByOid(infoNode, OrganizationEmailUid));
			_info.DeviceSeriesName = (string)GetNodeValue(FindNodeByOid(infoNode, SeriesNameUid));
			_info.DeviceName = (string)GetNodeValue(FindNodeByOid(infoNode, DeviceNameUid));

			// A missing node gives null, and unboxing null to ulong throws, so these three nodes
			// must exist under snmpNode. The string fields tolerate a missing node.
			_info.EnterprisesCompanyNum = (ulong)GetNodeValue(FindNodeByOid(snmpNode, EnterpriseCompanyOIDUid));
			_info.DeviceSeriesNum = (ulong)GetNodeValue(FindNodeByOid(snmpNode, SeriesOIDUid));
			_info.DeviceTypeNum = (ulong)GetNodeValue(FindNodeByOid(snmpNode, DeviceOIDUid));
		}

		/// <summary>
		/// Depth-first search; the first match in child order wins, and null means not found
		/// anywhere below root.
		/// </summary>
		private Node FindNodeByOid(Node root, int uid)
		{
			foreach (var child in root.Children)
			{
				if (child.UID == uid)
				{
					return child;
				}

				var result = FindNodeByOid(child, uid);
				if (result != null)
				{
					return result;
				}
			}

			return null;
		}

		private object GetNodeValue(Node node)
		{
			if (node ==null)
			{
				return null;
			}

			// The element type decides the converter, so a string flag changes how the default
			// bytes are decoded.
			var type = GetElementType(node.Property.ValueType, node.Modificators);

			var converter = ConverterFactory.GetConverter(type, node, null, null);

			return GetDefaultValue(node, converter);
		}

		public DeviceInfoContainer GetInfo()
		{
			return _info;
		}

		private static readonly IReadOnlyList<int> ModificatorsToAttributes = new List<int>()
		{
			0x06
		};

		/// <summary>
		/// Возвращает итоговое значение атрибута
		/// </summary>
		/// <param name="node">Имeющая данный атрибут нода</param>
		/// <param name="converter">Конвертер атрибута</param>
		private object GetDefaultValue(Node node, IModbusValueConverter converter)
		{
			// NodeModificator is a struct: FirstOrDefault with no match gives a default whose Value
			// is null, hence the null check instead of a null attribute check.
			var attribute = node.Modificators.FirstOrDefault(mod => mod.Header == (byte)ModificatorHeader.DefaualtValue);

			// The value comes from modificator header 0x06 and is converted from those bytes.
			return attribute.Value == null ? null : converter.Convert(attribute.Value, false);
		}

		/// <summary>
		/// Получить тип данных элемента (учитывает, что строка берется по-другому чем остальные числа)
		/// </summary>
		private ElementType GetElementType(ValueTypes valueType, IEnumerable<NodeModificator> modificators)
		{
			var displayModificator = modificators.FirstOrDefault(mod => mod.Header == (byte)ModificatorHeader.Display);

			// Если флаг присутствует и состоит из одного байта равному 4на (100в - String)
			if (displayModificator.Value != null && displayModificator.Value[0] == 0x4)
			{
				return ElementType.String;
			}

			return (ElementType)valueType;
		}

	}
}
