namespace LorreNix
{
    public static class TranslateText
    {
        /// <summary>The text in the current language (see GlobalFunctions.Localize).</summary>
        public static string GetTranslation(string english, string french)
        {
            return GlobalFunctions.Localize(french, english);
        }
    }
}
