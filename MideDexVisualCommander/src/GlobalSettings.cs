namespace MideDex.VisualCommander
{
    /// <summary>
    /// Settings shared by all snippets, persisted by Storage through XmlSerializer.
    /// </summary>
    public class GlobalSettings
    {
        public Language defaultLang = Language.CS;
        public string defaultLangVersion = LanguageVersion.v4;
    }
}
