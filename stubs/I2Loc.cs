// Stand-in for the I2 Localization library's LocalizationManager: only the current language name.
namespace I2.Loc
{
    public static class LocalizationManager
    {
        public static string CurrentLanguage { get; set; } = "English";
    }
}
