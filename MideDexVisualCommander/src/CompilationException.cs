using System;
using System.Collections.Generic;
using System.Reflection;

namespace MideDex.VisualCommander
{
    /// <summary>
    /// What a compile gives back; the assembly is loaded when it is first asked for.
    /// </summary>
    interface ICompilerResults
    {
        Assembly GetAssembly();
    }

    class CompiledResults : ICompilerResults
    {
        Func<Assembly> load;
        Assembly assembly;

        public CompiledResults(Func<Assembly> load_)
        {
            load = load_;
        }

        public Assembly GetAssembly()
        {
            if (assembly == null)
                assembly = load();
            return assembly;
        }
    }

    /// <summary>
    /// One compile error; line and column are 1-based.
    /// </summary>
    class CompilationError
    {
        int line;
        int column;
        string text;

        public CompilationError(int line_, int column_, string text_)
        {
            line = line_;
            column = column_;
            text = text_;
        }

        public int GetLine()
        {
            return line;
        }

        public int GetColumn()
        {
            return column;
        }

        public override string ToString()
        {
            return "(" + line + "," + column + "): " + text;
        }
    }

    class CompilationErrors
    {
        List<CompilationError> errors;

        public CompilationErrors(List<CompilationError> errors_)
        {
            errors = errors_;
        }

        /// <summary>
        /// One line per error and nothing else, so the edit window can map a line to an error.
        /// </summary>
        public string AsString()
        {
            return string.Join(Environment.NewLine, errors);
        }

        public int GetCount()
        {
            return errors.Count;
        }

        public CompilationError GetError(int i)
        {
            return errors[i];
        }
    }

    /// <summary>
    /// Thrown when the code of snippet doesn't compile; only errors count, warnings don't throw.
    /// </summary>
    class CompilationException : Exception
    {
        public Snippet snippet;
        public CompilationErrors errors;

        public CompilationException(Snippet snippet_, List<CompilationError> errors_)
            : base(snippet_.name + " compilation errors")
        {
            snippet = snippet_;
            errors = new CompilationErrors(errors_);
        }
    }
}
