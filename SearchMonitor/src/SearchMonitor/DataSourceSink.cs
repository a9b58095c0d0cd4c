/*
 * Receives property-change callbacks from a data source and raises SearchStatusChange with the int
 * value of each "SearchStatus" change; Monitor subscribes to it and registers it with the source.
 */
using System;
using Microsoft.VisualStudio.Shell.Interop;

namespace SearchMonitor
{
  internal class DataSourceSink : IVsUIDataSourcePropertyChangeEvents, IVsUIEventSink
  {
    public delegate void SearchStatusChangeHandler(int newValue);
    public event SearchStatusChangeHandler SearchStatusChange;

    private const int S_OK = 0;

    #region IVsUIEventSink Members

    /// <summary>
    /// Holds nothing to release, so it only reports success.
    /// </summary>
    public int Disconnect(IVsUISimpleDataSource pSource)
    {
      return S_OK;
    }

    #endregion

    #region IVsUIDataSourcePropertyChangeEvents Members

    public int OnPropertyChanged(IVsUIDataSource pDataSource, string prop, IVsUIObject pVarOld, IVsUIObject pVarNew)
    {
      try
      {
        object oNewValue;

        switch (prop)
        {
          case "SearchStatus":
            if (pVarNew.get_Data(out oNewValue) == S_OK)
            {
              // Throws if the value is not a boxed int; the catch below absorbs that.
              int newValue = (int)oNewValue;

              if (SearchStatusChange != null)
                SearchStatusChange(newValue);
            }
            break;
        }
      }
      catch (Exception)
      {
        // Ignore exceptions, we're just making monitors style responses to notification messages we're observing
      }
      // Success is returned even when reading or handling failed.
      return S_OK;
    }

    #endregion
  }
}
