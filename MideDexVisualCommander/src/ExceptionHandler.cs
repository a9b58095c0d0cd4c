/*
 * Static helpers that show an exception's full text in an error box or create a
 * NotSupportedException for callers to throw.
 */
using System;
using System.Windows;

namespace MideDex.VisualCommander
{
  class ExceptionHandler
  {
    public static void UnhandledException(Exception e)
    {
      MessageBox.Show(e.ToString(), "[Visual Commander] Unhandled exception", MessageBoxButton.OK, MessageBoxImage.Error);
    }

    public static Exception FailException()
    {
      // Returns the exception without throwing it.
      return new NotSupportedException();
    }
  }
}
