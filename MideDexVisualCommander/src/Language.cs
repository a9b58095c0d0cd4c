namespace MideDex.VisualCommander
{
    public enum Language
    {
        CS,
        VB
    }

    /// <summary>
    /// Language versions as they are persisted in the snippet files and shown after the language
    /// name, e.g. "C# v6".
    /// </summary>
    public static class LanguageVersion
    {
        public const string v4 = "v4";
        public const string v6 = "v6";
        public const string v8 = "v8";
    }

    public enum SnippetType
    {
        Command,
        Extension,
        CommonCode
    }

    public delegate void DragDropHandler(int sourceIndex, int targetIndex);
}
