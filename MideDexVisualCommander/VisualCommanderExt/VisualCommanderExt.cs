using EnvDTE80;
using Microsoft.VisualStudio.Shell;

namespace VisualCommanderExt
{
    /// <summary>
    /// Implemented by a user command: Run is called once each time the command is run.
    /// </summary>
    public interface ICommand
    {
        void Run(DTE2 DTE, Package package);
    }

    /// <summary>
    /// Implemented by a user extension: SetSite when it is installed, Close when it is uninstalled.
    /// </summary>
    public interface IExtension
    {
        void SetSite(DTE2 DTE, Package package);
        void Close();
    }
}
