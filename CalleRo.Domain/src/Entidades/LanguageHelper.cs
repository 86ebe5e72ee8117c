/*
 * Holds the process-wide language code that the entities' Descricao switches read; SetLanguage
 * stores it unchanged.
 */
namespace CalleRo.Domain.Entidades
{
    public static class LanguageHelper
    {
        public static string Lang;

        public static void SetLanguage(string UserLanguage)
        {
            Lang = UserLanguage;
        }
    }
}
