// STAND-IN for the VlasovStudio.VSInterop library, which can't be had here. It holds only what
// CommandListener calls of it: the active text view, read from the shell's text manager service.
using System;
using Microsoft.VisualStudio.TextManager.Interop;

namespace VlasovStudio.VSInterop
{
    public interface IVSInterop
    {
        /// <summary>
        /// The text view that has the focus, or null when none has.
        /// </summary>
        IVsTextView GetActiveTextView();
    }

    public static class Factory
    {
        public static IVSInterop Create(IServiceProvider package)
        {
            return new ShellInterop(package);
        }
    }

    class ShellInterop : IVSInterop
    {
        readonly IServiceProvider serviceProvider;

        public ShellInterop(IServiceProvider serviceProvider_)
        {
            serviceProvider = serviceProvider_;
        }

        public IVsTextView GetActiveTextView()
        {
            IVsTextManager textManager = serviceProvider.GetService(typeof(SVsTextManager)) as IVsTextManager;
            IVsTextView view;
            if (textManager == null || textManager.GetActiveView(1, null, out view) != 0)
                return null;
            return view;
        }
    }
}
