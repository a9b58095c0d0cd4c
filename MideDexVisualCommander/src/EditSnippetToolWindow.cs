/*
 * Hosts the snippet editor in a Visual Studio tool window and acts as the shell-facing front for a
 * code editor adapter. The constructor gets the control and the adapter from
 * VisualCommanderPackage. The shell then calls the IVsFindTarget and IVsFindTarget2 members,
 * IOleCommandTarget and PreProcessMessage, and each of these forwards to the adapter while the
 * window is open. When the frame reports that it closed, OnShow detaches the title handler, closes
 * the control and the adapter, and removes the pane from the open editors manager. Every
 * forwarding member reads the closed flag, and once it is set each one returns its fallback
 * instead of reaching the adapter.
 */
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MideDex.VisualCommander
{
    [Guid("EBE3F1D5-FEAC-4131-BF03-0E85FFB89A89")]
    public sealed class EditSnippetToolWindow : Microsoft.VisualStudio.Shell.ToolWindowPane, IVsWindowFrameNotify3,
        IOleCommandTarget, IVsFindTarget, IVsFindTarget2
    {
        /// <summary>
        /// Supplies the find targets, command handling and keyboard preprocessing that the pane
        /// forwards to; it is set to null once the frame closes.
        /// </summary>
        private ICodeEditorAdapter adapter;
        /// <summary>
        /// The WPF content whose title drives Caption; it is null if the package supplied no
        /// control, and it is set to null after the frame closes.
        /// </summary>
        private EditSnippetControl control;
        /// <summary>
        /// Set once in OnShow when the frame closes; every forwarding member checks it first, so
        /// nothing reaches the released control or adapter.
        /// </summary>
        private bool closed;

        /// <summary>
        /// Passes null to the base constructor, so the pane is built without a service provider. If
        /// the package returns no edit control, the pane shows a placeholder caption and an empty
        /// UserControl and never subscribes to title changes.
        /// </summary>
        public EditSnippetToolWindow() : base(null)
        {
            adapter = VisualCommanderPackage.GetCodeEditorAdapter();
            control = VisualCommanderPackage.GetEditSnippetControl();
            if (control == null)
            {
                Caption = "VCmd...";
                Content = new System.Windows.Controls.UserControl();
            }
            else
            {
                Caption = control.GetTitle();
                Content = control;
                // Keeps Caption in step with the control's title for as long as the pane is open;
                // OnShow removes this handler.
                control.TitleChanged += OnTitleChanged;
            }
            BitmapResourceID = 301;
            BitmapIndex = 0;
            closed = false;
        }

        /// <summary>
        /// IVsWindowFrameNotify3 callback for every change in show state. Only FRAMESHOW_WinClosed
        /// triggers teardown, and the closed flag makes it run at most once even if the shell
        /// reports the close again. S_OK is returned in every case, including after an exception,
        /// which is only passed to ExceptionHandler.
        /// </summary>
        public int OnShow(int fShow)
        {
            try
            {
                if (fShow == (int)__FRAMESHOW.FRAMESHOW_WinClosed && !closed)
                {
                    closed = true;
                    if (control != null)
                    {
                        // The handler is removed before Close, so the control cannot raise a title
                        // change into a pane that is shutting down.
                        control.TitleChanged -= OnTitleChanged; 
                        control.Close();
                        control = null;
                    }
                    if (adapter != null)
                    {
                        adapter.Close();
                        adapter = null;
                    }
                    // Unregisters this pane so the manager no longer lists it as an open editor;
                    // this runs even when the control or adapter was already null.
                    VisualCommanderPackage.GetOpenEditorsManager().Remove(this);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.UnhandledException(e);
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// The remaining frame notifications accept the change and leave the save options and
        /// position untouched.
        /// </summary>
        public int OnClose(ref uint pgrfSaveOptions)
        {
            return VSConstants.S_OK;
        }

        public int OnDockableChange(int fDockable, int x, int y, int w, int h)
        {
            return VSConstants.S_OK;
        }

        public int OnMove(int x, int y, int w, int h)
        {
            return VSConstants.S_OK;
        }

        public int OnSize(int x, int y, int w, int h)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Forwards to the adapter's find target while the pane is open. If the pane is closed, the
        /// adapter gives no target, or the call throws, pResult becomes VSFR_Error and S_FALSE is
        /// returned, so the find dialog sees a failed search rather than an exception. The other
        /// IVsFindTarget members below follow the same pattern with their own fallbacks.
        /// </summary>
        public int Find(string pszSearch, uint grfOptions, int fResetStartPoint, IVsFindHelper pHelper, out uint pResult)
        {
            try
            {
                if (!closed)
                {
                    IVsFindTarget findTarget = adapter.GetFindTarget();
                    if (findTarget != null)
                    {
                        return findTarget.Find(pszSearch, grfOptions, fResetStartPoint, pHelper, out pResult);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.UnhandledException(e);
            }
            // Out parameters must be assigned on every path, so the fallback sets them after a
            // skipped or failed forward; the same holds for ppunk, pvar, ppTextImage and
            // pfReplaced below.
            pResult = (uint)__VSFINDRESULT.VSFR_Error;
            return VSConstants.S_FALSE;
        }

        public int GetCapabilities(bool[] pfImage, uint[] pgrfOptions)
        {
            try
            {
                if (!closed)
                {
                    IVsFindTarget findTarget = adapter.GetFindTarget();
                    if (findTarget != null)
                    {
                        return findTarget.GetCapabilities(pfImage, pgrfOptions);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.UnhandledException(e);
            }
            return VSConstants.S_FALSE;
        }

        public int GetCurrentSpan(TextSpan[] pts)
        {
            try
            {
                if (!closed)
                {
                    IVsFindTarget findTarget = adapter.GetFindTarget();
                    if (findTarget != null)
                    {
                        return findTarget.GetCurrentSpan(pts);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.UnhandledException(e);
            }
            return VSConstants.S_FALSE;
        }

        public int GetFindState(out object ppunk)
        {
            try
            {
                if (!closed)
                {
                    IVsFindTarget findTarget = adapter.GetFindTarget();
                    if (findTarget != null)
                    {
                        return findTarget.GetFindState(out ppunk);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.UnhandledException(e);
            }
            ppunk = null;
            return VSConstants.S_FALSE;
        }

        public int GetMatchRect(RECT[] prc)
        {
            try
            {
                if (!closed)
                {
                    IVsFindTarget findTarget = adapter.GetFindTarget();
                    if (findTarget != null)
                    {
                        return findTarget.GetMatchRect(prc);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.UnhandledException(e);
            }
            return VSConstants.S_FALSE;
        }

        public int GetProperty(uint propid, out object pvar)
        {
            try
            {
                if (!closed)
                {
                    IVsFindTarget findTarget = adapter.GetFindTarget();
                    if (findTarget != null)
                    {
                        return findTarget.GetProperty(propid, out pvar);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.UnhandledException(e);
            }
            pvar = null;
            return VSConstants.S_FALSE;
        }

        public int GetSearchImage(uint grfOptions, IVsTextSpanSet[] ppSpans, out IVsTextImage ppTextImage)
        {
            try
            {
                if (!closed)
                {
                    IVsFindTarget findTarget = adapter.GetFindTarget();
                    if (findTarget != null)
                    {
                        return findTarget.GetSearchImage(grfOptions, ppSpans, out ppTextImage);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.UnhandledException(e);
            }
            ppTextImage = null;
            return VSConstants.S_FALSE;
        }

        public int MarkSpan(TextSpan[] pts)
        {
            try
            {
                if (!closed)
                {
                    IVsFindTarget findTarget = adapter.GetFindTarget();
                    if (findTarget != null)
                    {
                        return findTarget.MarkSpan(pts);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.UnhandledException(e);
            }
            return VSConstants.S_FALSE;
        }
        public int NavigateTo(TextSpan[] pts)
        {
            try
            {
                if (!closed)
                {
                    IVsFindTarget findTarget = adapter.GetFindTarget();
                    if (findTarget != null)
                    {
                        return findTarget.NavigateTo(pts);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.UnhandledException(e);
            }
            return VSConstants.S_FALSE;
        }

        public int NotifyFindTarget(uint notification)
        {
            try
            {
                if (!closed)
                {
                    IVsFindTarget findTarget = adapter.GetFindTarget();
                    if (findTarget != null)
                    {
                        return findTarget.NotifyFindTarget(notification);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.UnhandledException(e);
            }
            return VSConstants.S_FALSE;
        }

        /// <summary>
        /// On the fallback path pfReplaced is reported as 0, meaning nothing was replaced.
        /// </summary>
        public int Replace(string pszSearch, string pszReplace, uint grfOptions, int fResetStartPoint, IVsFindHelper pHelper, out int pfReplaced)
        {
            try
            {
                if (!closed)
                {
                    IVsFindTarget findTarget = adapter.GetFindTarget();
                    if (findTarget != null)
                    {
                        return findTarget.Replace(pszSearch, pszReplace, grfOptions, fResetStartPoint, pHelper, out pfReplaced);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.UnhandledException(e);
            }
            pfReplaced = 0;
            return VSConstants.S_FALSE;
        }

        public int SetFindState(object pUnk)
        {
            try
            {
                if (!closed)
                {
                    IVsFindTarget findTarget = adapter.GetFindTarget();
                    if (findTarget != null)
                    {
                        return findTarget.SetFindState(pUnk);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.UnhandledException(e);
            }
            return VSConstants.S_FALSE;
        }

        /// <summary>
        /// Uses the adapter's IVsFindTarget2, which is fetched separately from the IVsFindTarget; a
        /// null result here leads to the fallback.
        /// </summary>
        public int NavigateTo2(IVsTextSpanSet pSpans, TextSelMode iSelMode)
        {
            try
            {
                if (!closed)
                {
                    IVsFindTarget2 findTarget = adapter.GetFindTarget2();
                    if (findTarget != null)
                    {
                        return findTarget.NavigateTo2(pSpans, iSelMode);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.UnhandledException(e);
            }
            return VSConstants.S_FALSE;
        }

        /// <summary>
        /// Gives the adapter the first chance at each keyboard message while the pane is open. If
        /// the adapter consumes a message, the method returns true and the base pane never sees it;
        /// otherwise the base implementation decides.
        /// </summary>
        protected override bool PreProcessMessage(ref Message m)
        {
            try
            {
                if (!closed && adapter != null && adapter.PreProcessMessage(ref m))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.UnhandledException(e);
            }
            return base.PreProcessMessage(ref m);
        }

        /// <summary>
        /// The adapter's bool result says whether it handled the command, and its out value is the
        /// HRESULT to return. Any command it leaves alone, and every command after close, returns
        /// OLECMDERR_E_NOTSUPPORTED so the shell routes it to the next command target.
        /// </summary>
        int IOleCommandTarget.Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            try
            {
                int result;
                if (!closed && adapter != null && adapter.Exec(ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut, out result))
                {
                    return result;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.UnhandledException(e);
            }
            return unchecked((int)OLECMDERR.OLECMDERR_E_NOTSUPPORTED);
        }

        /// <summary>
        /// Status queries follow the same rule as Exec: the adapter's result when it handles them,
        /// and OLECMDERR_E_NOTSUPPORTED otherwise.
        /// </summary>
        int IOleCommandTarget.QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, System.IntPtr pCmdText)
        {
            try
            {
                int result;
                if (!closed && adapter != null && adapter.QueryStatus(ref pguidCmdGroup, cCmds, prgCmds, pCmdText, out result))
                {
                    return result;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.UnhandledException(e);
            }
            return unchecked((int)OLECMDERR.OLECMDERR_E_NOTSUPPORTED);
        }

        /// <summary>
        /// Copies the control's current title into Caption; the null check covers a call made after
        /// the control has been released.
        /// </summary>
        private void OnTitleChanged()
        {
            if (control != null)
            {
                Caption = control.GetTitle();
            }
        }
    }

    /// <summary>
    /// The command target error the shell's docobj.h defines for a command it doesn't handle.
    /// </summary>
    enum OLECMDERR
    {
        /// <summary>
        /// 0x80040100 is larger than int.MaxValue, so unchecked stores it as the negative HRESULT
        /// value that Exec and QueryStatus return.
        /// </summary>
        OLECMDERR_E_NOTSUPPORTED = unchecked((int)0x80040100)
    }
}
