using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Editor.Implementation.Find;
using Microsoft.VisualStudio.Editor.Implementation;

namespace SearchMonitor
{
}
