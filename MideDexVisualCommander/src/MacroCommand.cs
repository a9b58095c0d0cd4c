using System.Collections.Generic;

namespace MideDex.VisualCommander
{
    /// <summary>
    /// One recorded step of a macro, turned into statements of the macro's language.
    /// </summary>
    public interface IMacroCommand
    {
        List<string> ToExecutableStatements(Language lang);
    }

    /// <summary>
    /// A recorded IDE command: replays as DTE.ExecuteCommand("name").
    /// </summary>
    class MacroCommand : IMacroCommand
    {
        private string commandName;

        public MacroCommand(string commandName_)
        {
            commandName = commandName_;
        }

        public List<string> ToExecutableStatements(Language lang)
        {
            return new List<string>()
            {
                "DTE.ExecuteCommand(" + MacroUtils.CreateStringLiteral(commandName, lang) + ")" + MacroUtils.EndOfLineSuffix(lang)
            };
        }
    }
}
