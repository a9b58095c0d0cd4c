/*
 * Registers the extension's package with Visual Studio: background auto-load with or without a
 * solution, an options page, menus and its tool windows. On load it creates one static Controller,
 * which every static accessor and the Commands tool window read from. VSServices fetches package
 * services once at construction and provides tool window, status bar, command and dispatcher
 * helpers. VsTextViewCommandFilter sits in an editor's command chain, passes typed characters to
 * the macro recorder while a recording is running, and forwards every command to Next.
 */
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace MideDex.VisualCommander {
    [PackageRegistration( UseManagedResourcesOnly = true, AllowsBackgroundLoading = true )]
    [ProvideOptionPage( typeof( OptionsPageGeneral ), "Visual Commander", "General", 0, 0, false )]
    [ProvideMenuResource( "Menus.ctmenu", 1 )]
    [ProvideAutoLoad( VSConstants.UICONTEXT.NoSolution_string, PackageAutoLoadFlags.BackgroundLoad )]
    [ProvideAutoLoad( VSConstants.UICONTEXT.SolutionExists_string, PackageAutoLoadFlags.BackgroundLoad )]
    [ProvideService( typeof( ServiceForPackageInitialization ) )]
    [ProvideToolWindow( typeof( CommandsToolWindow ), Style = VsDockStyle.Tabbed, Window = EnvDTE.Constants.vsWindowKindSolutionExplorer )]
    [ProvideToolWindow( typeof( ExtensionsToolWindow ), Style = VsDockStyle.Tabbed, Window = EnvDTE.Constants.vsWindowKindSolutionExplorer )]
    [ProvideToolWindow( typeof( CommonCodeToolWindow ), Style = VsDockStyle.Tabbed, Window = EnvDTE.Constants.vsWindowKindSolutionExplorer )]
    [ProvideToolWindow( typeof( CommandExamplesToolWindow ), Style = VsDockStyle.Tabbed, Window = EnvDTE.Constants.vsWindowKindSolutionExplorer )]
    [ProvideToolWindow( typeof( ExtensionExamplesToolWindow ), Style = VsDockStyle.Tabbed, Window = EnvDTE.Constants.vsWindowKindSolutionExplorer )]
    [ProvideToolWindow( typeof( EditSnippetToolWindow ), Transient = true, MultiInstances = true, Style = VsDockStyle.MDI )]
    [Guid( GuidList.guidVisualCommanderPkgString )]
    public sealed class VisualCommanderPackage : AsyncPackage {
        /// <summary>
        /// The static accessors need this set. That happens only when InitializeAsync completes
        /// without the Controller constructor throwing.
        /// </summary>
        static Controller controller;

        protected override async Task InitializeAsync( CancellationToken cancellationToken, IProgress<ServiceProgressData> progress ) {
            // Switches to the main thread before building the Controller, so its constructor runs
            // there even when the package loads in the background.
            await JoinableTaskFactory.SwitchToMainThreadAsync( cancellationToken );
            try {
                controller = new Controller( this );
            } catch ( Exception e ) {
                // Errors are reported rather than rethrown, so package loading completes even if
                // the Controller fails.
                ExceptionHandler.UnhandledException( e );
            }
        }

        protected override void Dispose( bool disposing ) {
            // Only managed disposal closes the controller. Any error from Close is ignored so that
            // base.Dispose still runs.
            if ( disposing && controller != null ) {
                try {
                    controller.Close();
                } catch ( Exception ) {
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Each static accessor forwards to the shared controller, which tool windows use to get
        /// their content.
        /// </summary>
        public static SnippetsListControl GetCommandsControl() {
            return controller.GetCommandsControl();
        }

        public static SnippetsListControl GetExtensionsControl() {
            return controller.GetExtensionsControl();
        }

        public static SnippetsListControl GetCommandExamplesControl() {
            return controller.GetCommandExamplesControl();
        }

        public static SnippetsListControl GetExtensionExamplesControl() {
            return controller.GetExtensionExamplesControl();
        }

        public static SnippetsListControl GetCommonCodeControl() {
            return controller.GetCommonCodeControl();
        }

        public static EditSnippetControl GetEditSnippetControl() {
            return controller.GetEditSnippetControl();
        }

        public static ICodeEditorAdapter GetCodeEditorAdapter() {
            return controller.GetCodeEditorAdapter();
        }

        public static MacroRecorder GetMacroRecorder() {
            return controller.GetMacroRecorder();
        }

        public static OpenEditorsManager GetOpenEditorsManager() {
            return controller.GetOpenEditorsManager();
        }

        public static VSVersion GetVSVersion() {
            return controller.GetVSVersion();
        }

        public static GlobalSettings GetGlobalSettings() {
            return controller.GetGlobalSettings();
        }

        public static void SetGlobalSettings( GlobalSettings settings ) {
            controller.SetGlobalSettings( settings );
        }
    }

    [Guid( "1A83F402-ED1B-4211-A88E-C99CFEA56A7E" )]
    public class CommandsToolWindow : ToolWindowPane {
        public CommandsToolWindow() : base( null ) {
            this.Caption = "Commands";
            // The content comes from the controller when the pane is constructed, so the package
            // must already be initialized.
            this.Content = VisualCommanderPackage.GetCommandsControl();
            this.BitmapResourceID = 301;
            this.BitmapIndex = 0;
        }
    }

    /// <summary>
    /// Wraps the package's service provider. The menu command service, status bar, command
    /// proffering service and DTE are fetched once in the constructor and reused.
    /// </summary>
    class VSServices {
        Package package;
        System.IServiceProvider serviceProvider;
        private DTE2 dte;
        OleMenuCommandService mcs;
        IVsStatusbar statusBar;
        IVsProfferCommands4 profferCommands;

        public VSServices( Package package_ ) {
            package = package_;

            serviceProvider = package;
            mcs = ( OleMenuCommandService )serviceProvider.GetService( typeof( IMenuCommandService ) );
            // These use as, so either field can be null if the service is missing or has another
            // type.
            statusBar = serviceProvider.GetService( typeof( SVsStatusbar ) ) as IVsStatusbar;
            profferCommands = serviceProvider.GetService( typeof( SVsProfferCommands ) ) as IVsProfferCommands4;
            UpdateDTE();
        }

        public void Close() {
        }

        public OleMenuCommandService GetMCS() {
            return mcs;
        }

        public void UpdateCommandsStatus() {
            try {
                // Runs the VCmd.UpdateCommandsStatus command through DTE. Any exception it raises
                // is swallowed.
                dte.ExecuteCommand( "VCmd.UpdateCommandsStatus", "" );
            } catch {
            }
        }

        public DTE2 GetDTE() {
            return dte;
        }

        public VSVersion GetVSVersion() {
            // A new VSVersion is built from the DTE version and name on each call.
            return new VSVersion( dte.Version, dte.Name );
        }

        public Package GetPackage() {
            return package;
        }

        public void SetStatusBarText( string text ) {
            int frozen;
            // While the status bar is frozen, the text is dropped rather than overwriting what is
            // shown.
            statusBar.IsFrozen( out frozen );
            if ( frozen == 0 )
                statusBar.SetText( text );
        }

        public object GetService( Type type ) {
            return serviceProvider.GetService( type );
        }

        public void ShowToolWindow( Type t ) {
            ShowToolWindow( t, 0 );
        }

        /// <summary>
        /// Probes instance IDs from 0 upward without creating anything, then creates the first
        /// unused one. With instances 0 and 1 open, the new window gets ID 2.
        /// </summary>
        public ToolWindowPane CreateNewToolWindow( Type t ) {
            var id = 0;
            while ( true ) {
                if ( GetPackage().FindToolWindow( t, id, false ) == null )
                    return ShowToolWindow( t, id );
                id++;
            }
        }

        public void ActivateToolWindow( ToolWindowPane window ) {
            if ( window != null && window.Frame != null )
                ( window.Frame as IVsWindowFrame ).Show();
        }

        public void CloseToolWindow( ToolWindowPane window ) {
            if ( window != null && window.Frame != null )
                ( window.Frame as IVsWindowFrame ).CloseFrame( ( uint )__FRAMECLOSE.FRAMECLOSE_NoSave );
        }

        public void RenameCommand( string oldName, string newName ) {
            profferCommands.RenameNamedCommand( oldName, newName, newName );
        }

        ToolWindowPane ShowToolWindow( Type t, int id ) {
            // Passing true creates the pane when that ID does not exist yet. The pane is then
            // shown.
            var window = GetPackage().FindToolWindow( t, id, true );
            ActivateToolWindow( window );
            return window;
        }

        void UpdateDTE() {
            // DTE is fetched at most once. Later calls keep the first non-null value.
            if ( dte != null )
                return;
            dte = serviceProvider.GetService( typeof( SDTE ) ) as DTE2;
        }

        /// <summary>
        /// Returns false when the command collection is not Commands2 or the name has no command.
        /// Otherwise it returns the command's current availability.
        /// </summary>
        bool IsCommandAvailable( string commandName ) {
            var commands = dte.Commands as Commands2;
            if ( commands == null )
                return false;

            var command = commands.Item( commandName, 0 );
            if ( command == null )
                return false;

            return command.IsAvailable;
        }

        public static void BackgroundInvoke( Action action ) {
            // Queues the action on the calling thread's dispatcher at Background priority and
            // returns at once, so the action runs later on that thread.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Background, action );
        }
    }

    /// <summary>
    /// Command filter placed ahead of an editor's handler. It watches TYPECHAR during macro
    /// recording and passes every command and status query on to Next.
    /// </summary>
    class VsTextViewCommandFilter : IOleCommandTarget {
        const int OLECMDERR_E_UNKNOWNGROUP = unchecked( ( int )0x80040104 );

        public int Exec( ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut ) {
            try {
                // TYPECHAR with an input variant carries the typed character.
                if ( pguidCmdGroup == VSConstants.VSStd2K && nCmdID == ( uint )VSConstants.VSStd2KCmdID.TYPECHAR && pvaIn != IntPtr.Zero ) {
                    var macroRecorder = VisualCommanderPackage.GetMacroRecorder();
                    // Characters reach the recorder only while a recording is in progress.
                    if ( macroRecorder != null && macroRecorder.IsRecordingInProgress() ) {
                        var variant = Marshal.GetObjectForNativeVariant( pvaIn );
                        if ( variant != null ) {
                            // The unbox succeeds only when the variant came back as a boxed
                            // UInt16. Any other type throws and is reported below, and the command
                            // is still forwarded.
                            var c = ( char )( ushort )variant;
                            macroRecorder.OnTypedChar( c );
                        }
                    }
                }
            } catch ( Exception e ) {
                ExceptionHandler.UnhandledException( e );
            }
            // With no Next, the filter reports the group as unknown instead of handling the
            // command.
            if ( Next == null )
                return OLECMDERR_E_UNKNOWNGROUP;
            return Next.Exec( ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut );
        }

        public int QueryStatus( ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText ) {
            if ( Next == null )
                return OLECMDERR_E_UNKNOWNGROUP;
            return Next.QueryStatus( ref pguidCmdGroup, cCmds, prgCmds, pCmdText );
        }

        /// <summary>
        /// Must be set by whoever inserts this filter into a command chain. Until then, every call
        /// returns the unknown-group error.
        /// </summary>
        public IOleCommandTarget Next {
            get; set;
        }
    }
}
