using System;
using System.Windows.Input;

namespace MideDex.VisualCommander
{
    /// <summary>
    /// Shows the wait cursor while it lives; Dispose puts back the cursor that was there before.
    /// </summary>
    class WaitCursor : IDisposable
    {
        Cursor previous;

        public WaitCursor()
        {
            previous = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = previous;
        }
    }
}
