using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CommonMxCommunication.Helpers
{
    internal static class SupportedLanguages
    {
        static SupportedLanguages()
        {
            // Keys match CurrentApplicationLocale's lowercase two-letter names; Modificator is the
            // low nibble of a device locale, TableCode the code page for its text.
            LanguageToModificator = new Dictionary<string, ModificatorToAscii>
            {
                { "en", new ModificatorToAscii(1, 1251)},
                { "ru", new ModificatorToAscii(2, 1251)},
                { "de", new ModificatorToAscii(3, 28591)},
                { "uk", new ModificatorToAscii(4, 1251)}
            };
        }

        public static IReadOnlyDictionary<string, ModificatorToAscii> LanguageToModificator { get; private set; }

        /// <summary>
        /// Метод выполняет определение таблицы кодирования по полю локали
        /// </summary>
        /// <param name="locale">Код локали</param>
        /// <returns>Код таблицы кодирования</returns>
        public static int GetTableCodeByLocale(int locale)
        {
            // Only the low 4 bits select the language, e.g. 0x12 gives 2 and code page 1251; no
            // match throws KeyNotFoundException.
            return LanguageToModificator.Values.FirstOrDefault(e => e.Modificator == (locale & 0x000F))?.TableCode ?? throw new KeyNotFoundException();
        }
        /// <summary>
        /// Метод выполняет определения языка
        /// </summary>
        /// <param name="locales">Список локалей</param>
        /// <returns>Код языка в котором будет работы устройство</returns>
        public static int GetMainDevLocale(IEnumerable<int> locales)
        {
            // A null or empty list falls back to modificator 1.
            if (locales == null || !locales.Any())
            {
                return 1;
            }

            var localeCodes = locales.Select(l => l & 0x000F);
            if (localeCodes.Count() == 1)
            {
                return localeCodes.First();
            }
            if (localeCodes.Count() > 1)
            {
                // With several locales the first code other than 1 wins; only when all are 1 is 1
                // returned.
                if (localeCodes.Any(m => m != 1))
                {
                    return localeCodes.FirstOrDefault(m => m != 1);
                }
                return localeCodes.FirstOrDefault();
            }
            return localeCodes.FirstOrDefault(m => m == 2);
        }
        /// <summary>
        /// Метод выполняет определение возможной ошибки в локали
        /// В случае tag = 0 код в локали не соответствует NetLocale
        /// (ошибка возникает при использовании английской таблицы 437)
        /// </summary>
        /// <param name="header">Код локали</param>
        /// <returns>Скорректированный код локали</returns>
        public static int CastLanguage(int header)
        {
            // Maps 0xD0..0xDF down to 0x80..0x8F, e.g. 0xD2 becomes 0x82; other headers pass
            // through unchanged.
            if (header >= 0xD0 && header <= 0xDF)
            {
                return header - 0x50;
            }
            return header;
        }

        public static string CurrentApplicationLocale => Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLower();
    }

    internal class ModificatorToAscii
    {
        public ModificatorToAscii(int modificator, int tableCode)
        {
            TableCode = tableCode;
            Modificator = modificator;
        }

        public int TableCode { get; private set; }

        public int Modificator { get; private set; }
    }
}
