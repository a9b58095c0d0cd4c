/*
 * Initialize writes a snippet's code to a uniquely named temp file and opens that file through an
 * invisible editor. It then attaches the file's IVsTextLines buffer to a code window adapter and
 * takes the top WPF host of the primary view as the UI. When the IDE uses the Roslyn editor, it
 * also builds a workspace over that buffer from the current references. Key messages, Exec and
 * QueryStatus reach the view only while keyboard focus is inside that host. Close releases the COM
 * objects and deletes the temp file, and ResetSnippet runs Close and then Initialize.
 */
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;

namespace MideDex.VisualCommander {
    class VSCodeEditorAdapter : ICodeEditorAdapter {
        VSServices vs;
        string codeFile;
        IVsInvisibleEditor invisibleEditor;
        IVsCodeWindow codeWindow;
        IVsTextView textView;
        IOleCommandTarget editorCommandTarget;
        UIElement textViewHostControl;
        IVsTextLines textLines;
        List<string> references;
        /// <summary>
        /// Fixed at construction from the IDE version. It selects the .vb extension for non-C#
        /// snippets and decides whether a Roslyn workspace is built.
        /// </summary>
        bool isRoslynEditor;
        object roslynWorkspace;

        public VSCodeEditorAdapter( VSServices vs_, Snippet s, List<string> references_ ) {
            vs = vs_;
            references = references_;
            isRoslynEditor = vs.GetVSVersion().IsRoslynEditor();
            Initialize( s );
        }

        public UIElement GetUIControl() {
            return textViewHostControl;
        }

        public string GetText() {
            IVsTextLines buffer;
            ErrorHandler.ThrowOnFailure( textView.GetBuffer( out buffer ) );
            int lineIndex, index;
            ErrorHandler.ThrowOnFailure( buffer.GetLastLineIndex( out lineIndex, out index ) );
            string code;
            buffer.GetLineText( 0, 0, lineIndex, index, out code );
            return code;
        }

        public void ResetSnippet( Snippet s ) {
            // Initialize picks a new temp file name, so the old file, which Close deletes, is
            // never reused.
            Close();
            Initialize( s );
        }

        /// <summary>
        /// Finds the document data for codeFile in the running document table and saves it silently
        /// to that file, which clears its dirty flag. Throws if the file cannot be found there.
        /// </summary>
        public void ClearModified() {
            System.IntPtr ppunkDocData;
            // RDT_NoLock takes no lock, so only the document data pointer has to be released,
            // which the finally block does even when saving fails.
            ErrorHandler.ThrowOnFailure( ( ( IVsRunningDocumentTable )vs.GetService( typeof( SVsRunningDocumentTable ) ) ).FindAndLockDocument( ( uint )_VSRDTFLAGS.RDT_NoLock, codeFile, out _, out _, out ppunkDocData, out _ ) );
            try {
                string bstrMkDocument;
                int pfSaveCanceled;
                ErrorHandler.ThrowOnFailure( ( ( IVsPersistDocData )Marshal.GetObjectForIUnknown( ppunkDocData ) ).SaveDocData( VSSAVEFLAGS.VSSAVE_SilentSave, out bstrMkDocument, out pfSaveCanceled ) );
            } finally {
                Marshal.Release( ppunkDocData );
            }
        }

        public void NavigateTo( int line, int column ) {
            textView.SetCaretPos( line, column );
            textView.SendExplicitFocus();
        }

        /// <summary>
        /// The stored list is also used by the next Initialize. Without the Roslyn editor, nothing
        /// else changes now.
        /// </summary>
        public void UpdateReferences( List<string> references_ ) {
            references = references_;
            if ( isRoslynEditor )
                CallCreateWorkspace();
        }

        public IVsFindTarget GetFindTarget() {
            return textView as IVsFindTarget;
        }

        public IVsFindTarget2 GetFindTarget2() {
            return textView as IVsFindTarget2;
        }

        public bool PreProcessMessage( ref Message m ) {
            // Only the keyboard message range is considered, from WM_KEYDOWN (0x100) through
            // WM_UNICHAR (0x109).
            if ( ( m.Msg >= 0x100 ) && ( m.Msg <= 0x109 ) ) {
                if ( textViewHostControl.IsKeyboardFocusWithin ) {	// We need this to make sure Escape and other keys are routed to the code window if it has focus and not to the designer.
                    IVsFilterKeys2 filterKeys = ( IVsFilterKeys2 )vs.GetService( typeof( SVsFilterKeys ) );
                    MSG[] messages = new MSG[ 1 ];
                    messages[ 0 ] = new MSG();
                    messages[ 0 ].hwnd = m.HWnd;
                    messages[ 0 ].lParam = m.LParam;
                    messages[ 0 ].wParam = m.WParam;
                    messages[ 0 ].message = ( uint )m.Msg;

                    Guid target;
                    uint command;
                    int cmdTranslated, keyComboStartsChord;
                    // The message counts as handled when the text editor's key bindings translate
                    // it, or when it starts a chord so that the next key can complete it.
                    return ( filterKeys.TranslateAcceleratorEx( messages, ( uint )__VSTRANSACCELEXFLAGS.VSTAEXF_UseTextEditorKBScope,
                                                       0, new Guid[ 0 ], out target, out command, out cmdTranslated, out keyComboStartsChord ) == VSConstants.S_OK ) || ( keyComboStartsChord != 0 );

                }
            }
            return false;
        }

        public bool Exec( ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut, out int result ) {
            // A true return means the view took the command and result holds its HRESULT. False
            // with result 0 leaves the caller to handle the command.
            if ( textViewHostControl.IsKeyboardFocusWithin && editorCommandTarget != null ) {
                result = editorCommandTarget.Exec( ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut );
                return true;
            }
            result = 0;
            return false;
        }

        public bool QueryStatus( ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText, out int result ) {
            if ( textViewHostControl.IsKeyboardFocusWithin && editorCommandTarget != null ) {
                result = editorCommandTarget.QueryStatus( ref pguidCmdGroup, cCmds, prgCmds, pCmdText );
                return true;
            }
            result = 0;
            return false;
        }

        /// <summary>
        /// Each field is nulled after closing, so a second Close skips the workspace, window, view
        /// and invisible editor. Delete errors are ignored so Close never throws on that step.
        /// </summary>
        public void Close() {
            if ( roslynWorkspace != null ) {
                ( roslynWorkspace as RoslynWorkspace.Workspace ).Close();
                roslynWorkspace = null;
            }
            if ( codeWindow != null ) {
                codeWindow.Close();
                codeWindow = null;
            }
            if ( textView != null ) {
                textView.CloseView();
                textView = null;
            }
            if ( invisibleEditor != null ) {
                // Releasing the last reference unregisters the invisible editor and its document.
                Marshal.ReleaseComObject( invisibleEditor );
                invisibleEditor = null;
            }
            try {
                // File.Delete does not throw for a missing file, so a repeated Close is harmless
                // here. Any other error from the delete is swallowed.
                File.Delete( codeFile );
            } catch {
            }
        }

        /// <summary>
        /// Initializes the code window with the splitter turned off. Initialize calls this before
        /// SetBuffer attaches the text.
        /// </summary>
        static void DisableSplitter( IVsCodeWindow codeWindow ) {
            IVsCodeWindowEx codeWindowEx = ( IVsCodeWindowEx )codeWindow;
            INITVIEW[] initialView = new INITVIEW[ 1 ];
            codeWindowEx.Initialize( ( uint )_codewindowbehaviorflags.CWB_DISABLESPLITTER,
                        VSUSERCONTEXTATTRIBUTEUSAGE.VSUC_Usage_Filter, "", "", 0, initialView );
        }

        /// <summary>
        /// Asks the global service provider for its OLE site. GetSite returns an AddRef'd pointer,
        /// which is released after it is wrapped, and null is returned when there is no site.
        /// </summary>
        static Microsoft.VisualStudio.OLE.Interop.IServiceProvider GetOleServiceProvider() {
            ServiceProvider serviceProvider = ServiceProvider.GlobalProvider;
            Guid guidService = typeof( Microsoft.VisualStudio.OLE.Interop.IServiceProvider ).GUID;
            System.IntPtr service;
            ( ( IObjectWithSite )serviceProvider ).GetSite( ref guidService, out service );
            try {
                if ( service != System.IntPtr.Zero )
                    return ( Microsoft.VisualStudio.OLE.Interop.IServiceProvider )Marshal.GetObjectForIUnknown( service );
            } finally {
                if ( service != System.IntPtr.Zero )
                    Marshal.Release( service );
            }
            return null;
        }

        IVsEditorAdaptersFactoryService GetEditorAdaptersFactoryService() {
            return GetComponentModel().GetService<IVsEditorAdaptersFactoryService>();
        }

        IComponentModel GetComponentModel() {
            return ( IComponentModel )vs.GetService( typeof( SComponentModel ) );
        }

        void Initialize( Snippet s ) {
            // A C# snippet gets .cs. Any other language gets .vb under the Roslyn editor and .txt
            // otherwise, and the extension decides which language service the editor applies.
            string ext = ( s.lang == Language.CS ) ? "cs" : ( isRoslynEditor ) ? "vb" : "txt";
            // GetTempPath ends with a separator, and the GUID makes each name unique, so several
            // editors never share a file.
            codeFile = Path.GetTempPath() + "VisualCommander" + Guid.NewGuid().ToString() + "." + ext;
            File.WriteAllText( codeFile, s.code );
            ErrorHandler.ThrowOnFailure( ( ( IVsInvisibleEditorManager )vs.GetService( typeof( SVsInvisibleEditorManager ) ) ).RegisterInvisibleEditor( codeFile, null, ( uint )_EDITORREGFLAGS.RIEF_ENABLECACHING, null, out invisibleEditor ) );
            System.IntPtr ppvObj = System.IntPtr.Zero;
            Guid IID_IVsTextLines = typeof( IVsTextLines ).GUID;
            // The first argument asks for writable data. The returned pointer is released in the
            // finally block after the runtime wrapper has taken its own reference.
            ErrorHandler.ThrowOnFailure( invisibleEditor.GetDocData( 1, ref IID_IVsTextLines, out ppvObj ) );
            try {
                IVsTextLines textLines_ = ( IVsTextLines )Marshal.GetObjectForIUnknown( ppvObj );
                codeWindow = GetEditorAdaptersFactoryService().CreateVsCodeWindowAdapter( GetOleServiceProvider() );
                DisableSplitter( codeWindow );
                textLines = textLines_;
                ErrorHandler.ThrowOnFailure( codeWindow.SetBuffer( textLines ) );
                ErrorHandler.ThrowOnFailure( codeWindow.GetPrimaryView( out textView ) );
                // Null when the view is not a command target, which Exec and QueryStatus check
                // before forwarding.
                editorCommandTarget = textView as IOleCommandTarget;
                IWpfTextViewHost wpfTextViewHost = GetEditorAdaptersFactoryService().GetWpfTextViewHost( textView );
                if ( wpfTextViewHost.TextView.Options.IsOptionDefined( "TextViewHost/FileHealthIndicator", false ) ) // otherwise it crashes in VS2019
                    wpfTextViewHost.TextView.Options.SetOptionValue( "TextViewHost/FileHealthIndicator", false );
                textViewHostControl = VS2019HostControl.GetTopParent( wpfTextViewHost.HostControl );
                // Queued at Background priority, so it runs after pending higher-priority work
                // such as layout, once this call has returned.
                VSServices.BackgroundInvoke( () => VS2019HostControl.HideNavigationBar( textViewHostControl ) );
                if ( isRoslynEditor )
                    CallCreateWorkspace();
            } finally {
                if ( ppvObj != System.IntPtr.Zero )
                    Marshal.Release( ppvObj );
            }
        }

        /// <summary>
        /// Closes any previous workspace first. An exception while building the new one is
        /// swallowed, so the editor keeps working without a new workspace.
        /// </summary>
        private void CallCreateWorkspace() {
            if ( roslynWorkspace != null )
                ( roslynWorkspace as RoslynWorkspace.Workspace ).Close();
            try {
                roslynWorkspace = new RoslynWorkspace.Workspace( GetComponentModel(), GetEditorAdaptersFactoryService().GetDataBuffer( textLines ), ReferenceManager.CloneWithMscorlibReference( references ) );
            } catch {
            }
        }
    }
}
