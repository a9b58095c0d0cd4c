using EnvDTE;
using EnvDTE80;
using SearchMonitor;

namespace MideDex.VisualCommander {
/// <summary>
/// Bridges search-status notifications from the monitor to the macro recorder. The handler is
/// attached in the constructor, but nothing is reported until Start is called.
/// </summary>
class SearchListener
{
    private DTE2 dte;
    private MacroRecorder macroRecorder;
    private Monitor monitor;

    public SearchListener(DTE2 dte_, MacroRecorder macroRecorder_)
    {
        dte = dte_;
        macroRecorder = macroRecorder_;
        monitor = new Monitor();
        monitor.SearchStatusChange += OnSearchStatusChange;
    }

    public void Start()
    {
        monitor.Start();
    }

    public void Stop()
    {
        monitor.Stop();
    }

    /// <summary>
    /// Only the transition to the value 1 records anything. Other status values are ignored.
    /// </summary>
    private void OnSearchStatusChange(int newValue)
    {
        const int intSearchOn = 1;
        if (newValue == intSearchOn)
        {
            Window window = dte.ActiveWindow;
            // A search is recorded only when the active window is the Find and Replace window.
            // Searches started with any other window active are not recorded.
            if (window != null && window.ObjectKind != null &&
                window.ObjectKind == Constants.vsWindowKindFindReplace)
            {
                // The Find settings are captured at the moment the search starts.
                macroRecorder.OnSearch(new MacroFind(dte.Find));
            }
        }
    }
}

} // namespace
