/*
 * Tool window pane titled Extensions that shows the control supplied by VisualCommanderPackage and
 * adds no behaviour of its own.
 */
using System.Runtime.InteropServices;

namespace MideDex.VisualCommander
{
    [Guid("90C1182A-FFFB-4991-BC41-4F5308470254")]
    public class ExtensionsToolWindow : Microsoft.VisualStudio.Shell.ToolWindowPane
    {
        public ExtensionsToolWindow() : base(null)
        {
            Caption = "Extensions";
            Content = VisualCommanderPackage.GetExtensionsControl();
            BitmapResourceID = 301;
            BitmapIndex = 0;
        }
    }
}
