/*
 * Turns a device's configuration tree, received from the device, into a Device made of nested
 * ParameterCatalogue and Parameter objects, and reads parameter values from the device over
 * Modbus. ConstructDevice stores the caller's status list in a field and then builds the tree
 * recursively through CreateCatalogue. Each catalogue adds its folder children as sub-catalogues
 * first and its other children as parameters after them. Each parameter gets a value converter,
 * attributes, access rights and a name taken from its language modificators. Conversion failures
 * are reported to the status list and leave ConstructDevice as ConvertingToConfigFormatException.
 * The static ReadParametersValue works apart from the construction path and uses no instance
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CommonMxCommunication.Communications;
using CommonMxCommunication.DeviceStructs;
using CommonMxCommunication.Exceptions;
using CommonMxCommunication.Factories;
using CommonMxCommunication.Helpers;
using CommonMxCommunication.Interfaces;
using Configurer.CommonObjects.CommunicationClasses;
using Configurer.CommonObjects.ConfigurationClasses;
using Configurer.CommonObjects.DeviceInfoClasses;
using Configurer.CommonObjects.ProjectClasses;
using Configurer.CommonObjects.Services;
using Modbus.Device;
using Jalmenex.Common.Tools.Crypto;
using Jalmenex.Common.Tools.Logging;
using Jalmenex.Configurer.Brand.Properties;
using Jalmenex.Configurer.Localization.Properties;
using Resources = Jalmenex.Configurer.Localization.Properties.Resources;
using Attribute = Configurer.CommonObjects.ConfigurationClasses.Attribute;

namespace CommonMxCommunication
{
    /// <summary>
    /// Создание устройства
    /// </summary>
    public class DeviceConstructor
    {
        #region private fields

        /// <summary>
        /// ID модификаторов, который соответствуют атрибутам
        /// </summary>
        private static readonly IReadOnlyList<int> ModificatorsToAttributes = new List<int> {(byte)ModificatorHeader.DefaualtValue};

        #endregion

        #region private readonly

        /// <summary>
        /// Set at the start of each ConstructDevice call, so CreateAttribute adds its warnings to
        /// the list the caller passed in; it holds only the list from the latest call on this
        /// instance.
        /// </summary>
        private List<AdditionalStatus> _additionalStatuses;

        #endregion

        #region constructing

        /// <summary>
        /// Создание устройства из ответа
        /// </summary>
        public Device ConstructDevice(MxProtocolDevice mxDevice, IDeviceCommunication communication,
            List<AdditionalStatus> additionalStatuses, string password)
        {
            // Must be set before CreateCatalogue runs, because CreateAttribute adds warnings to
            // this field while the tree is being built.
            _additionalStatuses = additionalStatuses;
            var root = mxDevice.ConfigurationTree;
            
            // The hash and the session password are set only when a password is given; otherwise
            // the hash stays null.
            byte[] passwordHash = null;
            if (!string.IsNullOrEmpty(password))
            {
                // Besides the hash passed to Device, the plain password is kept on the
                // communication's password service for the current session.
                var cryptoService = new CryptoService();

                passwordHash = cryptoService.GenerateHash(password);
                var passwordService = communication.GetService<IPasswordService>();
                passwordService.CurrentSessionPassword = password;
            }
            
            try
            {
                // The root starts at step -1 with no parent; CreateCatalogue raises the step
                // first, so the root is step 0 and falls back to the name "0".
                var device = new Device(CreateCatalogue(root, -1, null, mxDevice.StringCollection,
                        mxDevice.RawStringCollection), communication,
                    mxDevice.Name, _additionalStatuses, passwordHash)
                {
                    IsDeviceOnline = true //тут да, так как только онлайн можно это сделать
                };

                // These checks run over the flattened node list only after the whole device is
                // built. An exception from them is reported and wrapped by the catch blocks below,
                // like a construction error.
                var helper = new DeviceConstructorHelper();
                helper.FindMissingUid(mxDevice.AllNodesFlatten);
                helper.FindDuplicateUid(mxDevice.AllNodesFlatten);
                helper.FindOverlappingRegisters(device);
                return device;
            }
            catch (ConvertingToConfigFormatException ex)
            {
                // This exception already carries a specific message, so the message goes to the
                // status list and the exception is rethrown unchanged.
                additionalStatuses.Add(new AdditionalStatus(ErrorLevel.Error,
                    ex.Message));
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure gets the generic converting message and is wrapped, with the
                // original kept as the inner exception.
                additionalStatuses.Add(new AdditionalStatus(ErrorLevel.Error,
                    Resources.ConfigurationProtocol_ConvertingError));
                throw new ConvertingToConfigFormatException(Resources.ConfigurationProtocol_ConvertingError, ex);
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Reads parameters one after another, awaiting each read. Parameters whose
        /// CommunicationParameters is not a ParameterCommunication are skipped. Returns false if
        /// any value was out of range or any read failed, but the loop still goes on to the
        /// remaining parameters.
        /// </summary>
        public static async Task<bool> ReadParametersValue(
            IReadOnlyList<Parameter> parameters, ModbusMaster master, byte slaveAddress)
        {
            var result = true;
            foreach (var parameter in parameters)
            {
                if (parameter.CommunicationParameters is ParameterCommunication communication)
                {
                    try
                    {
                        var value = await communication.ReadRegistry(master, slaveAddress, parameter.Value);
                        // The value read from the device is still applied. An
                        // InvalidControlElementValidationType result only logs the error and makes
                        // the overall result false.
                        if (parameter.UpdateValueFromDevice(value) ==
                            ParameterUpdateResult.InvalidControlElementValidationType)
                        {
                            JalmenexLogging.LogErrorMessage(typeof(DeviceConstructor), nameof(ReadParametersValue),
                                parameter.Name, Resources.ReadParamsOutOfRangeError);
                            result = false;
                        }
                    }
                    catch (System.IO.IOException)
                        //Тут не можем обработать ошибку линка (устройство отвалилось, плохой линк) и показываем пользаку что что-то пошло не так, кинем выше. Либо, если мы схватили порчу данных, то эксепшн пробрасывается выше
                    {
                        throw;
                    }
                    catch (InvalidOperationException)
                    {
                        // InvalidOperationException is passed to the caller unchanged, just like
                        // IOException, so only other exceptions are handled per parameter.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Only this parameter is marked as failed; the other parameters are still
                        // read.
                        parameter.Status = new ErrorStatus();
                        JalmenexLogging.LogErrorException(typeof(DeviceConstructor), nameof(ReadParametersValue),
                            communication.ToString(), ex);
                        result = false;
                    }
                }
            }

            return result;
        }

        #endregion

        #region private methods

        private ParameterCatalogue CreateCatalogue(
            Node node, int currentStep, ParameterCatalogue parent, IList<string> stringResources,
            IList<List<byte>> rawStringResources)
        {
            // The step a catalogue receives is its depth. Root 0, its sub-folders 1, their
            // sub-folders 2, and sibling catalogues share the same fallback index name.
            currentStep++;

            // Keeps language modificators whose language, masked to its low four bits, matches a
            // supported modificator, and sorts them. The same filter appears in CreateParameter
            // and GetName.
            var locales = node.Modificators.Where(mod =>
                    mod.IsLanguage() && SupportedLanguages.LanguageToModificator.Values.Any(m =>
                        m.Modificator == (SupportedLanguages.CastLanguage(mod.Header) & 0xF)))
                .Select(m => SupportedLanguages.CastLanguage(m.Header)).OrderBy(t => t).ToArray();

            locales = locales.Distinct().ToArray();

            var catalogue = new ParameterCatalogue(GetName(node.Modificators, currentStep, rawStringResources),
                currentStep.ToString(), locales,
                new List<ParameterCatalogue>(), new List<Parameter>(), parent, node.Options,
                GetCatalogueAccessRights(node.Modificators), node.UID);

            foreach (var sub in node.Children.Where(n =>
                n.IsFolder)) //тут именно where, так как subControlCatalogue поискать не можем! (такие подкаталоги перескакиваем)
            {
                catalogue.SubCatalogues.Add(CreateCatalogue(sub, currentStep, catalogue, stringResources, rawStringResources));
            }

            // Parameters are numbered by their position among non-folder children. CreateParameter
            // adds one, so the first parameter gets step 1.
            var parameterIndex = 0;
            foreach (var param in node.Children.Where(n => !n.IsFolder))
            {
                catalogue.Parameters.Add(CreateParameter(param, parameterIndex, catalogue, stringResources, rawStringResources));
                parameterIndex++;
            }

            return catalogue;
        }

        private Parameter CreateParameter(
            Node node, int currentStep, ParameterCatalogue parent, IList<string> stringResources,
            IList<List<byte>> rawStringResources)
        {
            // Unlike catalogues, a parameter's step is its position among its siblings, so its
            // index name is 1, 2, 3 and so on.
            currentStep++;
            var elementType = GetElementType(node.Property.ValueType, node.Modificators);

            var locales = node.Modificators.Where(mod =>
                    mod.IsLanguage() && SupportedLanguages.LanguageToModificator.Values.Any(m =>
                        m.Modificator == (SupportedLanguages.CastLanguage(mod.Header) & 0xF)))
                .Select(m => SupportedLanguages.CastLanguage(m.Header)).OrderBy(d => d).ToArray();

            locales = locales.Distinct().ToArray();

            var names = new List<string>();
            // When the node has locales, every raw string resource is decoded with the main
            // locale's code page, and that list replaces stringResources. Without locales the
            // names list stays empty and the given stringResources are used.
            if (locales.Any())
            {
                var mainLocale = SupportedLanguages.LanguageToModificator
                    .FirstOrDefault(m => m.Value.Modificator == SupportedLanguages.GetMainDevLocale(locales))
                    .Value;
                names = rawStringResources.Select(rawStringResource =>
                    Encoding.GetEncoding(mainLocale.TableCode).GetString(rawStringResource.ToArray())).ToList();
            }

            IModbusValueConverter converter;

            try
            {
                converter = ConverterFactory.GetConverter(elementType, node,
                    names.Any() ? names : stringResources, locales);
            }
            catch (Exception ex)
            {
                // The log records the node UID and element type. The thrown exception uses the
                // UidType, and ConstructDevice rethrows it unchanged.
                JalmenexLogging.LogErrorMessage(typeof(DeviceConstructor), nameof(CreateParameter), string.Empty,
                    string.Format(Resources.ConfigurationProtocol_ConverterCreationErrorTxt, node.UID,
                        elementType));
                throw new ConvertingToConfigFormatException(
                    string.Format(Resources.ConfigurationProtocol_ParameterCreationError, node.UidType), ex);
            }

            // Only modificators whose header is in ModificatorsToAttributes become attributes.
            // CreateAttribute returns null on failure, and those entries are dropped here.
            var attributes = node.Modificators.Where(m => ModificatorsToAttributes.Any(val => val == m.Header))
                .Select(m => CreateAttribute(node, m, elementType, converter)).Where(a => a != null).ToList();

            return ParameterFactory.GetParameter(
                GetName(node.Modificators, currentStep, rawStringResources),
                currentStep.ToString(),
                locales,
                elementType,
                node,
                attributes,
                GetParameterAccessRights(node.Modificators, node.Property),
                converter,
                CheckIsOperative(node.Modificators),
                parent,
                node.Options,
                names.Any() ? names : stringResources);
        }

        /// <summary>
        /// Returns true only when an Access modificator with a value exists and bit 0x20 of its
        /// first byte is set. For example, 0x24 gives true and 0x04 gives false.
        /// </summary>
        private bool CheckIsOperative(IEnumerable<NodeModificator> modificators)
        {
            var access = modificators.FirstOrDefault(mod => mod.Header == (byte)ModificatorHeader.Access);
            if (access.Value != null && ((access.Value[0] & 0x20) == 0x20))
            {
                return true;
            }

            return false;
        }

        private Attribute CreateAttribute(Node node, NodeModificator modificator, ElementType elementType,
            IModbusValueConverter converter)
        {
            try
            {
                var desiredView = ElementDesiredView.NotSet;
                // The desired view is worked out only when a Display modificator is present;
                // otherwise it stays NotSet.
                if (node.Modificators.Any(mod => mod.Header == (byte)ModificatorHeader.Display))
                {
                    //тут используется двойная проверка на аттрибут (для просмотра отображения, во избежании ошибок, которые были в старых записях устройств)
                    desiredView = AttributeDesiredViewGetter.GetDesiredView(node, converter);
                }

                var value = converter.Convert(modificator.Value, false);
                return new Attribute(
                    ModificatorsValues.GetModificatorHumanReadableName(modificator.Header), value,
                    AccessRights.ReadOnly, modificator.GetElementType(elementType), desiredView);
            }
            catch (Exception)
            {
                // A failed attribute does not stop construction. It is logged with the node UID
                // and modificator header, a warning is added to _additionalStatuses, and null is
                // returned for the caller to filter out.
                JalmenexLogging.LogErrorMessage(typeof(DeviceConstructor), nameof(CreateAttribute), string.Empty,
                    string.Format(Resources.ConfigurationProtocol_AttributeCreationErrorTxt, node.UID,
                        modificator.Header));
                _additionalStatuses.Add(new AdditionalStatus(ErrorLevel.Warning,
                    string.Format(Resources.ConfigurationProtocol_AttributeCreationError, Jalmenex.Configurer.Brand.Properties.Resources.AppTitleMessage,
                        Jalmenex.Configurer.Brand.Properties.Resources.AppTitleMessageLowecase)));
                return null;
            }
        }

        private ElementType GetElementType(ValueTypes valueType, IEnumerable<NodeModificator> modificators)
        {
            var display = modificators.FirstOrDefault(mod => mod.Header == (byte)ModificatorHeader.Display);
            // A Display modificator whose first byte is 0x04 overrides the value type. Otherwise
            // the ValueTypes value is cast to ElementType by its number.
            if (display.Value != null && display.Value[0] == 0x04) //мультилингвал
            {
                return ElementType.Multilingual;
            }

            return (ElementType)valueType;
        }

        private string GetName(IEnumerable<NodeModificator> modificators, int currentStep,
            IList<List<byte>> rawStringResources)
        {
            var mods = modificators.ToList();

            //получили локали (одна команда имеет одну локаль)
            var locales =
                mods.Where(mod =>
                        mod.IsLanguage() &&
                        SupportedLanguages.LanguageToModificator.Values.Any(m =>
                            m.Modificator == (SupportedLanguages.CastLanguage(mod.Header) & 0xF)))
                    .Select(t => t.Header);
            // Takes every modificator whose language, masked to the low four bits, equals the main
            // locale. One name can therefore be split over several modificators, which are joined
            // with spaces below.
            var localeModif = mods.Where(m =>
                    (SupportedLanguages.CastLanguage(m.Header) & 0xF) == SupportedLanguages.GetMainDevLocale(locales))
                .ToList();

            //имен нет, либо имя есть для другой локали - индексное (разные ссылки в критерии быстрое прерывание)
            if (localeModif.Count == 0 || localeModif.Any(m => m.Value == null))
            {
                // For example, a parameter at position 3 with no name for the main locale gets the
                // name "3".
                return currentStep.ToString();
            }

            var mainLocale = SupportedLanguages.LanguageToModificator
                .FirstOrDefault(m =>
                    m.Value.Modificator == (SupportedLanguages.CastLanguage(localeModif.First().Header) & 0xF)).Value;

            //Таблицы ASCII-кодов могут разниться по кодировке, поэтому всегда нужно иметь актуальный номер
            return string.Join(" ", localeModif.Select(m =>
            {
                // This test must come before the 0x80 test, because any header matching 0xD0 also
                // has bit 0x80 set. Header 0xD3 gives 0xD3 & 0xD0 = 0xD0, so it is indexed. Header
                // 0x83 gives 0x80 here, so it falls to the inline branch.
                if ((m.Header & 0xD0) == 0xD0)
                {
                    // The first two bytes of the value are an index into rawStringResources. On a
                    // little-endian machine, bytes 05 00 select resource 5.
                    var stringIndex = BitConverter.ToUInt16(m.Value, 0);
                    return Encoding.GetEncoding(mainLocale.TableCode).GetString(rawStringResources[stringIndex].ToArray());
                }

                // With bit 0x80 set but not the full 0xD0 pattern, the modificator value itself
                // holds the encoded text.
                if ((m.Header & 0x80) == 0x80)
                {
                    return Encoding.GetEncoding(mainLocale.TableCode).GetString(m.Value);
                }

                // Any other header adds an empty part, which still leaves a space separator in the
                // joined name.
                return string.Empty;
            }));
        }

        /// <summary>
        /// Наполняем структуру прав доступа для параметра (в каждом параметре пересчитывать права доступа заново не имеет смысла)
        /// </summary>
        private static AccessRights GetParameterAccessRights(IEnumerable<NodeModificator> modificators,
            NodeProperty property)
        {
            //## Права доступа (3 - чтение и запись, 2 - чтение, 1 - защищенный), в случае отсутствия команды параметрам по умолчанию проставляются следующие параметры: для параметра RW, для команды readonly-функция есть, но записи нет и для капсов readonly для записи и ReadRead для чтения

            var modifArray = modificators as NodeModificator[] ?? modificators.ToArray();

            // The Access bits are checked first and decide the result when set. For example, 0x06
            // gives ReadWrite because 0x04 is tested before 0x02, and 0x02 gives ReadOnly.
            var access = modifArray.FirstOrDefault(mod => mod.Header == (byte)ModificatorHeader.Access);
            if (access.Value != null)
            {
                if ((access.Value[0] & 0x04) == 0x04)
                {
                    return AccessRights.ReadWrite;
                }

                if ((access.Value[0] & 0x02) != 0x00)
                {
                    return AccessRights.ReadOnly;
                }
            }

            // Without a deciding Access bit, a write-only property is ReadOnly.
            if (property.IsWriteOnly)
            {
                return AccessRights.ReadOnly;
            }

            var initData = modifArray.FirstOrDefault(mod => mod.Header == (byte)ModificatorHeader.InitData);
            // A parameter with no InitData modificator is ReadOnly.
            if (initData.Value == null)
            {
                return AccessRights.ReadOnly;
            }

            var readOnly = modifArray.FirstOrDefault(mod => mod.Header == (byte)ModificatorHeader.ReadOnly);
            if (readOnly.Value == null)
            {
                // When InitData exists but no ReadOnly modificator does, the parameter is
                // Disabled.
                return AccessRights.Disabled;
            }

            // Bit 0x01 of the ReadOnly modificator's first byte picks the result. For example,
            // 0x01 gives ReadOnly and 0x00 gives Disabled.
            return (readOnly.Value[0] & 0x01) != 0x01 ? AccessRights.Disabled : 
                AccessRights.ReadOnly;
        }

        /// <summary>
        /// Catalogues look only at bit 0x04 of the Access byte. Unlike parameters, bit 0x02 is
        /// ignored, so any catalogue without 0x04 is Disabled.
        /// </summary>
        private static AccessRights GetCatalogueAccessRights(IEnumerable<NodeModificator> modificators)
        {
            var access = modificators.FirstOrDefault(mod => mod.Header == (byte)ModificatorHeader.Access);
            if (access.Value != null)
            {
                if ((access.Value[0] & 0x04) == 0x04)
                {
                    return AccessRights.ReadWrite;
                }
            }

            return AccessRights.Disabled;
        }

        #endregion
    }
}
