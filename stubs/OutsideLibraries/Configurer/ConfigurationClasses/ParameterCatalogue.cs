// Stand-in for the configurator's object model (Configurer.CommonObjects.ConfigurationClasses):
// a folder of a device's parameters; catalogues nest, the top one stands for the device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Configurer.CommonObjects.Interfaces;

namespace Configurer.CommonObjects.ConfigurationClasses
{
    [DataContract(IsReference = true)]
    [KnownType(nameof(GetKnownTypes))]
    public class ParameterCatalogue : IDeviceLocales
    {
        public ParameterCatalogue(string name, string noName, IEnumerable<int> locales,
            List<ParameterCatalogue> subCatalogues, List<Parameter> parameters, ParameterCatalogue parent,
            IEnumerable<IOption> options, AccessRights accessRights, int uid)
        {
            Name = name;
            NoName = noName;
            Locales = locales?.ToArray() ?? new int[0];
            SubCatalogues = subCatalogues ?? new List<ParameterCatalogue>();
            Parameters = parameters ?? new List<Parameter>();
            Parent = parent;
            Options = options?.ToList() ?? new List<IOption>();
            AccessRights = accessRights;
            Uid = uid;
        }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public string NoName { get; private set; }

        public string FullName => JoinFullName(Parent, Name);

        [DataMember]
        public int[] Locales { get; private set; }

        [DataMember]
        public List<ParameterCatalogue> SubCatalogues { get; private set; }

        [DataMember]
        public List<Parameter> Parameters { get; private set; }

        /// <summary>
        /// Null for the top catalogue.
        /// </summary>
        [DataMember]
        public ParameterCatalogue Parent { get; private set; }

        [DataMember]
        public List<IOption> Options { get; private set; }

        [DataMember]
        public AccessRights AccessRights { get; private set; }

        /// <summary>
        /// The device's identifier of this catalogue.
        /// </summary>
        [DataMember]
        public int Uid { get; private set; }

        public void UpdateName(string name)
        {
            Name = name;
        }

        /// <summary>
        /// This catalogue's parameters, then those of its sub-catalogues, depth first.
        /// </summary>
        public IEnumerable<Parameter> AllParameters =>
            Parameters.Concat(SubCatalogues.SelectMany(catalogue => catalogue.AllParameters));

        /// <summary>
        /// The top catalogue stands for the device, so its name is left out of the names below it.
        /// </summary>
        internal static string JoinFullName(ParameterCatalogue parent, string name)
        {
            return parent == null || parent.Parent == null ? name : parent.FullName + "." + name;
        }

        /// <summary>
        /// Same names, rights and identifiers all the way down; values are not compared.
        /// </summary>
        internal bool HasSameConfiguration(ParameterCatalogue other)
        {
            return other != null &&
                   Name == other.Name &&
                   Uid == other.Uid &&
                   AccessRights == other.AccessRights &&
                   Locales.SequenceEqual(other.Locales) &&
                   Parameters.Count == other.Parameters.Count &&
                   SubCatalogues.Count == other.SubCatalogues.Count &&
                   Parameters.Zip(other.Parameters, (mine, theirs) => mine.HasSameConfiguration(theirs)).All(same => same) &&
                   SubCatalogues.Zip(other.SubCatalogues, (mine, theirs) => mine.HasSameConfiguration(theirs)).All(same => same);
        }

        public override string ToString() => FullName;

        private static IEnumerable<Type> GetKnownTypes() => Helpers.ObjectModelKnownTypes.Types;
    }
}
