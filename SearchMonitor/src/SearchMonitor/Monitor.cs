using System.Reflection;
using Microsoft.VisualStudio.Editor.Implementation.Find;

namespace SearchMonitor
{
  /// <summary>
  /// Wraps one subscription to the search data source and re-raises each status code to its own
  /// subscribers.
  /// </summary>
  public class Monitor
  {
    public delegate void SearchStatusChangeHandler(int newValue);

    public event SearchStatusChangeHandler SearchStatusChange;

    private Microsoft.VisualStudio.Shell.Interop.IVsUIDataSource ds;

    /// <summary>
    /// Returned by AdvisePropertyChangeEvents and required by Stop to unadvise the same sink.
    /// </summary>
    private uint cookie;

    public Monitor()
    {
    }

    /// <summary>
    /// Start Monitoring
    /// </summary>
    public void Start()
    {

      // Looks up the data source type and its static GetDataSource by name; a null result from
      // either lookup throws here.
      MethodInfo GetDataSourceMI = typeof(FindUI).Assembly.GetType("Microsoft.VisualStudio.Editor.Implementation.Find.FindManagerDataSource").GetMethod("GetDataSource", BindingFlags.Static | BindingFlags.Public);

      // Get the data source the Visual Studio IDE is using to transfer Find information
      ds = (Microsoft.VisualStudio.Shell.Interop.IVsUIDataSource)GetDataSourceMI.Invoke(null, null);

      // Get a 'sink' to send find events to the monitoring code
      DataSourceSink sinkSource = new DataSourceSink();

      // Register our intrest in any status change notifications within the data source
      sinkSource.SearchStatusChange += this.OnSearchStatusChange;

      // Start listening for notifications 
      ds.AdvisePropertyChangeEvents(sinkSource, out cookie);
    }

    /// <summary>
    /// Stop Monitoring process
    /// </summary>
    public void Stop()
    {
      // Stop listening for notifications 
      ds.UnadvisePropertyChangeEvents(cookie);
    }

    /// <summary>
    /// Null check avoids raising the event when nobody has subscribed.
    /// </summary>
    private void OnSearchStatusChange(int newValue)
    {
      if (SearchStatusChange != null)
        SearchStatusChange(newValue);
    }
  }
}
