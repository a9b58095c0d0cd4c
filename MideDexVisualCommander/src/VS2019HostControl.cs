using System.Windows;
using System.Windows.Media;

namespace MideDex.VisualCommander
{
    /// <summary>
    /// Helpers for the editor host control that the IDE builds around a text view.
    /// </summary>
    class VS2019HostControl
    {
        /// <summary>
        /// The topmost UIElement ancestor of e, or e itself when it has none.
        /// </summary>
        public static UIElement GetTopParent(UIElement e)
        {
            UIElement top = e;
            for (DependencyObject p = VisualTreeHelper.GetParent(e); p != null; p = VisualTreeHelper.GetParent(p))
            {
                if (p is UIElement)
                    top = (UIElement)p;
            }
            return top;
        }

        /// <summary>
        /// Hides the navigation (drop-down) bar that the editor host shows above the text.
        /// </summary>
        public static void HideNavigationBar(UIElement e)
        {
            if (e.GetType().Name.Contains("DropDownBar") || e.GetType().Name.Contains("NavigationBar"))
            {
                e.Visibility = Visibility.Collapsed;
                return;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(e); i++)
            {
                UIElement child = VisualTreeHelper.GetChild(e, i) as UIElement;
                if (child != null)
                    HideNavigationBar(child);
            }
        }
    }
}
