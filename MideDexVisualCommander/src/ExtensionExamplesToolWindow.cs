/*
 * Tool window pane titled Extension Examples whose content is the control supplied by
 * VisualCommanderPackage; it adds no behaviour of its own.
 */
using System.Runtime.InteropServices;

namespace MideDex.VisualCommander
{
    [Guid("fc2a8f3b-5038-45d1-abd8-6b60c6a71ca3")]
    public class ExtensionExamplesToolWindow : Microsoft.VisualStudio.Shell.ToolWindowPane
    {
        public ExtensionExamplesToolWindow() : base(null)
        {
            Caption = "Extension Examples";
            Content = VisualCommanderPackage.GetExtensionExamplesControl();
            BitmapResourceID = 301;
            BitmapIndex = 0;
        }
    }
}
