/*
 * Replaces every merged resource dictionary of a WPF element with one ResourceDictionary parsed
 * from the vs12style XAML resource string, so each call parses that XAML anew.
 */
using System.IO;
using System.Windows;
using System.Windows.Markup;
using System.Xml;

namespace MideDex.VisualCommander {
    class Styler {
        public static void ApplyVSStyle( FrameworkElement e ) {
            e.Resources.MergedDictionaries.Clear();
            e.Resources.MergedDictionaries.Add( CreateResources() );
        }

        static ResourceDictionary CreateResources() {
            using ( var stringReader = new StringReader( Resources.vs12style ) ) {
                return XamlReader.Load( new XmlTextReader( stringReader ) ) as ResourceDictionary;
            }
        }
    }
}
