using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;

namespace QuavaNo
{
    public class Compiler
    {
        public Compiler()
        {
        }
    }

    public struct EmitResult
    {
        /// <summary>
        /// Inside EmitResult, Diagnostic means the nested struct below, not
        /// Microsoft.CodeAnalysis.Diagnostic. A default EmitResult leaves this list null.
        /// </summary>
        public List<Diagnostic> diagnostics;
        public bool success;

        public struct Diagnostic
        {
            public string id;
            public string message;
            /// <summary>
            /// Start and end are each given as a line plus a character within that line.
            /// </summary>
            public int startLine;
            public int startCharacter;
            public int endLine;
            public int endCharacter;
        }
    }
}
