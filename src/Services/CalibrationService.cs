using Configurer.CommonObjects.CommunicationClasses;
using Configurer.CommonObjects.Services;
using System.Runtime.Serialization;

namespace CommonMxCommunication.Services
{
	/// <summary>
	/// Сервис работы с калибровками
	/// </summary>
	[DataContract(IsReference = true)]
	public class CalibrationService : ICalibrationService
	{
		/// <summary>
		/// Название сервиса
		/// </summary>
		public string Name
		{
			get { return "CalibrationService"; }
		}
	}
}
