using System;
using System.Reflection;

namespace MideDex.VisualCommander
{
    /// <summary>
    /// Creates the first concrete type in a loaded assembly that implements the requested
    /// interface.
    /// </summary>
    class Activator
    {
        public static VisualCommanderExt.ICommand CreateCommand(Assembly a)
        {
            Type type = FindType(a, typeof(VisualCommanderExt.ICommand));
            if (type == null)
                return null;

            // CreateInstance needs a parameterless constructor. If the type lacks the interface,
            // "as" gives null instead of throwing.
            return System.Activator.CreateInstance(type) as VisualCommanderExt.ICommand;
        }

        public static VisualCommanderExt.IExtension CreateExtension(Assembly a)
        {
            Type type = FindType(a, typeof(VisualCommanderExt.IExtension));
            if (type == null)
                return null;

            return System.Activator.CreateInstance(type) as VisualCommanderExt.IExtension;
        }

        /// <summary>
        /// Returns null when no concrete type in the assembly implements the interface. Abstract
        /// classes and interfaces are skipped, as they can't be created. Type order follows GetTypes.
        /// </summary>
        static Type FindType(Assembly a, Type type)
        {
            try
            {
                foreach (var t in a.GetTypes())
                {
                    foreach (var i in t.GetInterfaces())
                    {
                        if (i == type && !t.IsAbstract)
                            return t;
                    }
                }
            }
            catch (ReflectionTypeLoadException e)
            {
                string text = "";
                if (e.LoaderExceptions != null)
                {
                    foreach (var x in e.LoaderExceptions)
                        text += x.Message + Environment.NewLine;
                }
                System.Windows.MessageBox.Show(
                    text, "[Visual Commander] Activator ReflectionTypeLoadException.", 
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);            
                throw;
            }

            return null;
        }
    }
}
