/*
 * Loads the gateway property list from an XML file embedded in this assembly into a static
 * property shared by all callers. Deserialize must run before GatewayProperties is read, since the
 * property stays null until then, and each call replaces the list.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using CommunicationManager;
using CommonMxCommunication.DeviceStructs;
using CommonMxCommunication.DeviceStructs.Gateway;
using CommonMxCommunication.Interfaces;
using Jalmenex.Common.CommonResources.Properties;
using static CommonMxCommunication.DeviceStructs.ValueTypes;

namespace CommonMxCommunication.DeviceStructs.Gateway
{
	public static class UniversalGatewayPropertiesManager
	{
		public static List<GatewayProperties> GatewayProperties { get; set; }


		public static void Deserialize()
		{
            Assembly assembly = Assembly.GetExecutingAssembly();

            XmlSerializer ser = new XmlSerializer(typeof(List<GatewayProperties>));

            // If no resource has this name, GetManifestResourceStream returns null and the
            // StreamReader constructor throws.
            using (var reader = new StreamReader(assembly.GetManifestResourceStream("CommonMxCommunication.Resources.GatewayProperties.xml")))
            {
                GatewayProperties = (List<GatewayProperties>)ser.Deserialize(reader);
            }
        }
	}
}
