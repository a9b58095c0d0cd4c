using System.Runtime.InteropServices;

namespace MideDex.VisualCommander
{
    /// <summary>
    /// Tool window showing the package's common code control, with the shared pane bitmap.
    /// </summary>
    [Guid("f5474125-8665-492f-918b-db7b1381d6ab")]
    public class CommonCodeToolWindow : Microsoft.VisualStudio.Shell.ToolWindowPane
    {
        public CommonCodeToolWindow() : base(null)
        {
            Caption = "Common Code";
            Content = VisualCommanderPackage.GetCommonCodeControl();
            BitmapResourceID = 301;
            BitmapIndex = 0;
        }
    }

    /// <summary>
    /// Tool window showing the package's command examples control, with the shared pane bitmap.
    /// </summary>
    [Guid("81c2d975-865b-4641-8563-8000e0a43cb9")]
    public class CommandExamplesToolWindow : Microsoft.VisualStudio.Shell.ToolWindowPane
    {
        public CommandExamplesToolWindow() : base(null)
        {
            Caption = "Command Examples";
            Content = VisualCommanderPackage.GetCommandExamplesControl();
            BitmapResourceID = 301;
            BitmapIndex = 0;
        }
    }

    /// <summary>
    /// Named only by the package's ProvideService attribute, which registers the package as the
    /// provider of this service type.
    /// </summary>
    [Guid("6702d052-c911-48d5-b1e7-c4b204b3aff3")]
    public class ServiceForPackageInitialization
    {
    }
}
