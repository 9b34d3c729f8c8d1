using System;
using System.Collections.Generic;
using CommonMxCommunication.Properties;

namespace CommonMxCommunication.DeviceStructs
{
    /// <summary>
    /// Fixed value lengths and display names of the node modificators.
    /// </summary>
    public static class ModificatorsValues
    {
        /// <summary>
        /// Bit of the Value modificator's first byte that marks an archived parameter.
        /// </summary>
        public const byte IsArchivable = 0x01;

        /// <summary>
        /// Value lengths of the modificators whose size does not depend on the node: names written
        /// in place carry their own length byte, and default, minimum and maximum follow the property.
        /// </summary>
        private static readonly IReadOnlyDictionary<int, int> Lengths = new Dictionary<int, int>
        {
            { (int)ModificatorHeader.Access, 1 },
            { (int)ModificatorHeader.InitData, 2 },
            { (int)ModificatorHeader.PointPosition, 1 },
            { (int)ModificatorHeader.Display, 1 },
            { (int)ModificatorHeader.StringsStart, 2 },
            { (int)ModificatorHeader.Suffix, 2 },
            { (int)ModificatorHeader.ReadOnly, 1 },
            { (int)ModificatorHeader.NameSource, 4 },
            { (int)ModificatorHeader.Value, 1 },
            { (int)ModificatorHeader.NameDeviceSource, 2 }
        };

        /// <summary>
        /// Throws ArgumentOutOfRangeException for a header without a fixed length, which ends the
        /// reading of the descriptor.
        /// </summary>
        public static int GetModificatorLenght(int header)
        {
            if (Lengths.TryGetValue(header, out var length))
                return length;

            throw new ArgumentOutOfRangeException(nameof(header), header, null);
        }

        /// <summary>
        /// Name shown for an attribute made from a modificator; an unknown header gives its number.
        /// </summary>
        public static string GetModificatorHumanReadableName(int header)
        {
            switch (header)
            {
                case (int)ModificatorHeader.InitData:
                    return Resources.ParameterIndexModificator;
                case (int)ModificatorHeader.DefaualtValue:
                    return "Default value";
                case (int)ModificatorHeader.MinValue:
                    return "Minimum";
                case (int)ModificatorHeader.MaxValue:
                    return "Maximum";
                case (int)ModificatorHeader.Display:
                    return Resources.PreferedViewModificator;
                case (int)ModificatorHeader.StringsStart:
                    return Resources.StringValueNumberModificator;
                case (int)ModificatorHeader.Suffix:
                    return Resources.SuffixAttributeName;
                case (int)ModificatorHeader.NameSource:
                    return Resources.JalmenexHashNameModificator;
                case (int)ModificatorHeader.Name:
                    return Resources.NodeNameDeafultModificator;
                case (int)ModificatorHeader.Name | 1:
                    return Resources.NodeNameEnModificator;
                case (int)ModificatorHeader.Name | 2:
                    return Resources.NodeNameRuModificator;
                default:
                    return header.ToString();
            }
        }
    }
}
