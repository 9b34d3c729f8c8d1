// Stand-in for the configurator's communication model (Configurer.CommonObjects.CommunicationClasses):
// how one parameter is reached on its device; the protocol library supplies the implementation.
using System;
using System.Collections.Generic;

namespace Configurer.CommonObjects.CommunicationClasses
{
    public interface IParametersCommunication
    {
        /// <summary>
        /// Identifies the parameter within its device (clipboard and archive records refer to it).
        /// </summary>
        object Id { get; }

        /// <summary>
        /// The implementation's types, to be named as known types when a device is saved with
        /// DataContract serialization.
        /// </summary>
        List<Type> KnownTypes { get; }
    }
}
