/*
 * Returns the directory holding the file of the assembly that contains this code.
 */
using System.IO;
using System.Reflection;

namespace MideDex.VisualCommander {
    class Utils {
        public static string ExecutingAssemblyLocation() {
            return Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
        }
    }
}
