/*
 * Listens to Visual Studio shell property changes and raises ZombieFalse when the shell reports it
 * has left the zombie state, then stops listening.
 */
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using System;

namespace MideDex.VisualCommander
{
    class ShellMonitor : IVsShellPropertyEvents
    {
        private IVsShell shellService;
        private uint cookie;

        public ShellMonitor(IServiceProvider serviceProvider)
        {
            shellService = serviceProvider.GetService(typeof(SVsShell)) as IVsShell;
            if (shellService != null)
            {
                // The cookie from this call is what UnadviseShellPropertyChanges needs later;
                // without the shell service nothing is subscribed and ZombieFalse never fires.
                shellService.AdviseShellPropertyChanges(this, out cookie);
            }
        }

        public int OnShellPropertyChange(int propid, object var)
        {
            try
            {
                if ((int)__VSSPROPID.VSSPROPID_Zombie == propid)
                {
                    if (!(bool)var)
                    {
                        // shell is not a zombie any more
                        shellService.UnadviseShellPropertyChanges(cookie);
                        if (ZombieFalse != null)
                        {
                            ZombieFalse();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are passed to the handler instead of escaping, so the shell always
                // receives S_OK.
                ExceptionHandler.UnhandledException(ex);
            }
            return VSConstants.S_OK;
        }

        public event EventHandler ZombieFalse;

        /// <summary>
        /// This nested parameterless delegate hides System.EventHandler inside this class.
        /// </summary>
        public delegate void EventHandler();
    }
}
