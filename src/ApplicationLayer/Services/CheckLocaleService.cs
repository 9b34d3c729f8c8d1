/*
 * Checks whether the visible catalogues and parameters of a device all carry the same locale set,
 * and produces warnings when they do not or when that set's language differs from the
 * application's current locale. CheckLocales flattens the device's parameter tree through
 * FlatDeviceLocales, groups the entries' locale arrays with ArrayEqualityComparer and counts each
 * group. It reports by appending AdditionalStatus entries to the caller's list and by logging. It
 * returns true only when exactly one locale group exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Configurer.CommonObjects.ConfigurationClasses;
using Configurer.CommonObjects.DeviceInfoClasses;
using Configurer.CommonObjects.Interfaces;
using Configurer.CommonObjects.ProjectClasses;
using CommonMxCommunication.Helpers;
using Jalmenex.Common.Tools.Extensions;
using Jalmenex.Common.Tools.Logging;

namespace CommonMxCommunication.ApplicationLayer.Services
{
    using Properties = Jalmenex.Configurer.Localization.Properties;
    public class CheckLocaleService
    {
        /// <summary>
        /// Appends to the caller's list instead of returning messages. With an empty flattened
        /// list, groups is empty and mainLocales is null, so the method takes the mismatch branch,
        /// adds the warning and returns false.
        /// </summary>
        public bool CheckLocales(Device device,
                                 List<AdditionalStatus> additionalStatuses)
        {
            var currentLocale = SupportedLanguages.CurrentApplicationLocale;
            var localesList = new List<IDeviceLocales>();
            localesList.AddRange(FlatDeviceLocales(device.RootParameterCatalogue));
            var comparer = new ArrayEqualityComparer();
            // Each distinct locale array becomes one group with the number of entries that carry
            // it, and the comparer decides which arrays count as the same.
            var groups =
                localesList.Select(e => e.Locales).GroupBy(t => t, comparer)
                           .Select(g => new
                                        {
                                            g.Key,
                                            Count = g.Count()
                                        }).ToArray();
            // The most common locale set wins, and a tie goes to the group met first in flattened
            // order. For example, counts {A: 5, B: 5, C: 2} give A if A's first entry precedes
            // B's.
            var mainLocales = groups.FirstOrDefault(t => t.Count == groups.Max(g => g.Count))?.Key.ToArray();
            if (groups.Length == 1)
            {
                // Reached only when every entry shares one locale set. That set is mapped to a
                // device language code, and the language whose Modificator equals that code is
                // looked up.
                int mainDevLocale = SupportedLanguages.GetMainDevLocale(mainLocales);
                string languageName =
                    SupportedLanguages.LanguageToModificator.FirstOrDefault(m => m.Value.Modificator == mainDevLocale)
                                      .Key;
                if (currentLocale != languageName)
                {
                    // The warning text is taken from the resource named "NotificationLocale" plus
                    // the upper-cased language name, so each supported language needs such a
                    // resource.
                    additionalStatuses.Add(new AdditionalStatus(ErrorLevel.Warning,
                                                                string.Format(
                                                                              Properties.Resources.
                                                                                  ConfigurationProtocol_AdditionalInfoNoMatchLocale,
                                                                              ResourceExtension.GetResourceString(
                                                                                  typeof(Properties.Resources),
                                                                                  "NotificationLocale" +
                                                                                  languageName.ToUpper()))));
                }

                // True means the locales are consistent, even if a language warning was just
                // added.
                return true;
            }

            // Every entry whose locale set differs from the most common one counts as a mismatch.
            var errors = localesList.Where(l => !comparer.Equals(mainLocales, l.Locales)).ToList();
            // Each mismatched entry gets UpdateName(NoName) before its FullName is read, so the
            // logged names are the ones after that update.
            errors.ForEach(p => { p.UpdateName(p.NoName); });
            var paramNames = string.Join("|", errors.Select(p => p.FullName));
            // The status list gets one generic warning however many entries differ, and the
            // individual names go only to the log.
            additionalStatuses.Add(new AdditionalStatus(ErrorLevel.Warning,
                                                        Properties.Resources
                                                                  .ConfigurationProtocol_AdditionalInfoGetDevParameterLocaleFail));
            JalmenexLogging.LogErrorException(GetType(), nameof(CheckLocales), paramNames,
                                          Properties.Resources
                                                    .ConfigurationProtocol_AdditionalInfoGetDevLocaleFail,
                                          new Exception(
                                                        Properties.Resources
                                                                  .ConfigurationProtocol_AdditionalInfoGetDevLocaleFail),
                                          "");

            return false;
        }

        /// <summary>
        /// Depth-first walk that collects one subcatalogue's descendants before moving to the next,
        /// and the node's own parameters come last. This order feeds the tie-break above.
        /// </summary>
        private static IEnumerable<IDeviceLocales> FlatDeviceLocales(ParameterCatalogue node)
        {
            List<IDeviceLocales> plain = new List<IDeviceLocales>();
            foreach (ParameterCatalogue subNode in node.SubCatalogues)
            {
                // Subcatalogues with no parameters and no subcatalogues are skipped entirely,
                // together with their would-be entry.
                if (subNode.Parameters.Any() || subNode.SubCatalogues.Any())
                {
                    // HiddenWithSubCatalogue drops the whole branch, so none of its descendants
                    // are checked.
                    if (subNode.AccessRights == AccessRights.HiddenWithSubCatalogue)
                        continue;

                    // добавляем в локали ТОЛЬКО каталоги и группы параметров
                    if (!(node.Parent is null))
                        plain.Add(subNode);
                    plain.AddRange(FlatDeviceLocales(subNode));
                }
            }

            // Parameters are kept unless marked Hidden or HiddenWithSubCatalogue.
            foreach (Parameter childParameter in node.Parameters)
                if (childParameter.AccessRights != AccessRights.Hidden &&
                    childParameter.AccessRights != AccessRights.HiddenWithSubCatalogue)
                    plain.Add(childParameter);

            return plain;
        }
    }
}
