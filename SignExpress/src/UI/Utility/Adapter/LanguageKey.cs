namespace SignExpress.UI.Utility.Adapter
{
    /// <summary>
    /// Keys of the language table that the adapters look up by name.
    /// </summary>
    internal static class LanguageKey
    {
        public const string Text_Global_Continue = "Text.Global.Continue";
        public const string Ignore = "Ignore";
    }
}
