// Stand-in for the configurator's object model (Configurer.CommonObjects.Interfaces): finds a
// device's parameters by the identifiers the device uses for them.
using Configurer.CommonObjects.CommunicationClasses;
using Configurer.CommonObjects.ConfigurationClasses;

namespace Configurer.CommonObjects.Interfaces
{
    public interface IParametersRepository
    {
        /// <summary>
        /// The communication whose Id equals id, or null.
        /// </summary>
        IParametersCommunication GetParameterCommunicationById(object id);

        /// <summary>
        /// The parameter reached through an equal communication, or null.
        /// </summary>
        Parameter GetParameterByCommunication(IParametersCommunication communication);
    }
}
