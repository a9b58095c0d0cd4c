/*
 * Holds the edition-dependent limits as static state. The defaults are 10 commands and 5
 * extensions, with the VS code editor and the Roslyn compiler off. SetProfessionalEdition raises
 * the limits to 99 commands and 50 extensions and turns both features on; nothing switches them
 * back.
 */
namespace MideDex.VisualCommander
{
    class Limits
    {
        static int maxCommands = 10;
        static int maxExtensions = 5;
        static readonly int professionalMaxExtensions = 50;
        static bool vsCodeEditor = false;
        static bool professionalEdition = false;

        public static int MaxCommands()
        {
            return maxCommands;
        }

        public static int MaxExtensions()
        {
            return maxExtensions;
        }

        /// <summary>
        /// Always 50, whatever the edition.
        /// </summary>
        public static int AbsoluteMaxExtensions()
        {
            return professionalMaxExtensions;
        }

        public static bool EnableVSCodeEditor()
        {
            return vsCodeEditor;
        }

        public static bool EnableRoslynCompiler()
        {
            return professionalEdition;
        }

        public static bool IsProfessionalEdition()
        {
            return professionalEdition;
        }

        public static void SetProfessionalEdition()
        {
            maxCommands = 99;
            maxExtensions = professionalMaxExtensions;
            vsCodeEditor = true;
            professionalEdition = true;
        }
    }
}
