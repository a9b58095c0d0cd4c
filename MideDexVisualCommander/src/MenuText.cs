using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace MideDex.VisualCommander {
class MenuText
{
    // Measure width of a text the same way as TextBlock control does
    public static double MeasureWidth(string text)
    {
        // Uses the main window's font and formatting mode so that the measured width matches what
        // a TextBlock in that window renders. This requires Application.Current and its MainWindow
        // to be set.
        Window w = Application.Current.MainWindow;
        FormattedText formattedText = new FormattedText(text,
            CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight, 
            new Typeface(w.FontFamily, w.FontStyle, w.FontWeight, w.FontStretch),
            w.FontSize,
            Brushes.Black,
            null,   // numberSubstitution
            TextOptions.GetTextFormattingMode(w)); // textFormattingMode

        return formattedText.Width;
    }

    // Determine width of " " space character
    public static double MeasureSpaceWidth()
    {
        // " " is most likely trimmed from the string end
        string left = "| ";   // trailing space is important
        string right = " |";  // and leading space
        int n = 100;

        // Measuring 100 spaces between two bars and dividing by 100 averages out rounding. For
        // example, if the widths are 410 and 10, each space is (410 - 10) / 100 = 4.
        return (MeasureWidth(left + new string(' ', n) + right) - MeasureWidth(left + right)) / n;
    }
}

} // namespace
