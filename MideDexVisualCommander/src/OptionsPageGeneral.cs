/*
 * Provides the general options page where the user picks the default language for new snippets.
 * The constructor builds a WPF panel with a labelled combo box inside an ElementHost, which the
 * Window override hands to the options dialog. It then calls Init to fill the list and select the
 * stored default. OnApply writes the selection back through Save, and OnClosed calls Init again,
 * so an unapplied change is discarded and the stored setting is shown the next time the page
 * opens. Exceptions in these entry points go to ExceptionHandler instead of propagating into the
 * host.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;

namespace MideDex.VisualCommander
{
    [Guid(GuidList.guidPageGeneralString)]
    class OptionsPageGeneral : DialogPage
    {
        private ElementHost elementHost;
        private ComboBox defaultLanguageList;

        public OptionsPageGeneral()
        {
            try
            {
                elementHost = new ElementHost();
                StackPanel panel = new StackPanel();
                double controlSize = 100;

                StackPanel languagePanel = new StackPanel();
                languagePanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                languagePanel.Margin = new Thickness(0, 0, 0, 10);

                Label languageName = new Label();
                languageName.Margin = new Thickness(0, 0, 0, 0);
                languageName.Padding = new Thickness(0, 3, 5, 0);
                languageName.Content = "Default language:";
                languagePanel.Children.Add(languageName);

                defaultLanguageList = new ComboBox();
                defaultLanguageList.MinWidth = controlSize;
                languagePanel.Children.Add(defaultLanguageList);

                panel.Children.Add(languagePanel);

                elementHost.Child = panel;

                Init();
            }
            catch (Exception ex)
            {
                ExceptionHandler.UnhandledException(ex);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected override System.Windows.Forms.IWin32Window Window
        {
            get
            {
                return elementHost;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            try
            {
                Init();
            }
            catch (Exception ex)
            {
                ExceptionHandler.UnhandledException(ex);
            }
        }

        protected override void OnApply(PageApplyEventArgs e)
        {
            try
            {
                // Save runs before base.OnApply so the settings are already stored when the base
                // page completes the apply.
                Save();
                base.OnApply(e);
            }
            catch (Exception ex)
            {
                ExceptionHandler.UnhandledException(ex);
            }
        }

        private void Init()
        {
            bool roslyn = Limits.EnableRoslynCompiler() && VisualCommanderPackage.GetVSVersion().IsRoslynCompiler();
            // cs8 repeats every condition of roslyn, so it can be true only when roslyn is true.
            bool cs8 = Limits.EnableRoslynCompiler() && VisualCommanderPackage.GetVSVersion().IsRoslynCompiler() && VisualCommanderPackage.GetVSVersion().IsCS8();
            // Clearing first keeps the repeated calls from OnClosed from adding the entries a
            // second time.
            defaultLanguageList.Items.Clear();
            LanguageUI.FillComboBox(defaultLanguageList, roslyn, cs8);

            GlobalSettings settings = VisualCommanderPackage.GetGlobalSettings();
            defaultLanguageList.SelectedValue = LanguageUI.ToString(settings.defaultLang, settings.defaultLangVersion);
            // A stored value that matches no entry leaves SelectedIndex at -1. The first entry is
            // then selected and saved at once, so the stored setting matches what is displayed.
            if (defaultLanguageList.SelectedIndex < 0)
            { 
                defaultLanguageList.SelectedIndex = 0;
                Save();
            }
        }

        private void Save()
        {
            // The language and its version are both parsed from the same combo value, so they are
            // always written as a matching pair.
            string s = (defaultLanguageList.SelectedValue as string);
            GlobalSettings settings = VisualCommanderPackage.GetGlobalSettings();
            settings.defaultLang = LanguageUI.LangFromString(s);
            settings.defaultLangVersion = LanguageUI.LangVersionFromString(s);
            VisualCommanderPackage.SetGlobalSettings(settings);
        }
    }
}
