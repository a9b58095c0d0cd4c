/*
 * Hosts the editor for one snippet: a name box, a language combo, a debug checkbox and a pluggable
 * code editor, with Save, Compile, Run and References buttons. Edits set a modified flag, which
 * shows as a trailing asterisk in the title. The code editor's text is polled: a one-second timer
 * compares it with lastCodeEditorText. Save, Compile and Run first copy the controls into the
 * snippet and raise Save, then raise their own event, so the owner does the persisting, compiling
 * and running. Close must be called when the control goes away; it stops the timer and offers a
 * last save.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace MideDex.VisualCommander {
public partial class EditSnippetControl : UserControl
{
    /// <summary>
    /// Supplies the UI element placed in codeEditorHost. After a language switch, ResetSnippet and
    /// GetUIControl replace that content.
    /// </summary>
    private ICodeEditor codeEditor;

    /// <summary>
    /// Edited in place: UpdateSnippet writes the controls' values into this object, which is then
    /// handed to the Save, Compile and Run handlers.
    /// </summary>
    private Snippet snippet;

    /// <summary>
    /// True once any edit is seen since the last save. It drives the asterisk in currentTitle and
    /// the save prompt in Close.
    /// </summary>
    private bool modified;
    private string currentTitle;

    /// <summary>
    /// Baseline for change polling. It is reset on construction, on a language switch and on save,
    /// so only later edits set modified.
    /// </summary>
    private string lastCodeEditorText;
    private DispatcherTimer codeChangesMonitorTimer;

    /// <summary>
    /// Holds the last failure from Compile, or null after a success. Double-clicking an error line
    /// reads it to jump into the source.
    /// </summary>
    private CompilationException compilationException;

    private bool allowChangeLanguage;

    private VSVersion vsVersion;

    private bool example;

    public delegate void SnippetEventHandler(Snippet c);
    public delegate CompilerErrorCollection SnippetCompileStatusEventHandler(Snippet c);
    /// <summary>
    /// Each event is raised with the updated snippet. Compile reports failure by throwing
    /// CompilationException, which buttonCompile_Click catches.
    /// </summary>
    public event SnippetEventHandler Compile, Save, Run;
    public delegate void EventHandler();
    /// <summary>
    /// Raised after every title recomputation, so the host can refresh its caption from GetTitle.
    /// </summary>
    public event EventHandler TitleChanged;

    public EditSnippetControl(ICodeEditor codeEditor, Snippet snippet, bool allowChangeLanguage,
        VSVersion vsVersion, bool example)
    {
        InitializeComponent();

        this.codeEditor = codeEditor;
        this.snippet = snippet;
        this.allowChangeLanguage = allowChangeLanguage;
        this.vsVersion = vsVersion;
        this.example = example;

        // The Run button is relabelled Install for extensions and hidden for common code. Examples
        // get no Save button.
        if (snippet.type == SnippetType.Extension)
        {
            buttonRun.Content = "Install";
        }
        if (snippet.type == SnippetType.CommonCode)
        {
            buttonRun.Visibility = Visibility.Collapsed;
        }
        if (example)
        {
            buttonSave.Visibility = Visibility.Collapsed;
        }

        // InitLanguage may throw when the snippet's C# version isn't available here, which aborts
        // construction before any handler is attached.
        InitLanguage();

        textBoxName.Text = snippet.name;
        // The handlers are attached after the initial values are set, so filling the controls
        // doesn't mark the snippet modified.
        textBoxName.TextChanged += OnTextChangedArgs;

        checkBoxDebug.IsChecked = snippet.includeDebugInformation;
        checkBoxDebug.Checked += OnDebugChanged;
        checkBoxDebug.Unchecked += OnDebugChanged;

        // Hiding the checkbox keeps its value, so UpdateSnippet still writes the snippet's stored
        // debug setting back unchanged.
        if (!Limits.IsProfessionalEdition())
        {
            checkBoxDebug.Visibility = Visibility.Collapsed;
        }

        codeEditorHost.Content = codeEditor.GetUIControl();

        helpLink.Click += OnHelp;

        textBoxCompilation.MouseDoubleClick += OnCompilerErrorDoubleClick;

        textBoxName.Focus();

        // The title is computed with modified cleared, so a freshly opened editor shows no
        // asterisk.
        modified = false;
        UpdateTitle();

        // Captured after the editor is hosted, so the first tick compares against the loaded code.
        lastCodeEditorText = codeEditor.GetText();

        codeChangesMonitorTimer = new DispatcherTimer();
        // An edit can take up to a second to show the asterisk. Close does a final comparison to
        // cover that gap.
        codeChangesMonitorTimer.Interval = TimeSpan.FromMilliseconds(1000);
        codeChangesMonitorTimer.Tick += OnCodeChangesMonitorTimerTick;
        codeChangesMonitorTimer.Start();
    }

    public string GetTitle()
    {
        return currentTitle;
    }

    /// <summary>
    /// Stops polling and compares the code once more before the save prompt, so an edit made
    /// since the last tick counts. Saving with controlClosed set leaves the modified state and
    /// title alone, because the control is going away.
    /// </summary>
    public void Close()
    {
        codeChangesMonitorTimer.Stop();
        codeChangesMonitorTimer.Tick -= OnCodeChangesMonitorTimerTick;
        if (codeEditor.GetText() != lastCodeEditorText)
        {
            modified = true;
        }

        helpLink.Click -= OnHelp;

        // Editor is being closed.
        if (modified)
        {
            // Ask again if he really wants to cancel changes.
            if (MessageBox.Show("Do you want to save the changes?",
                    snippet.name + " has changed",
                    MessageBoxButton.YesNo, MessageBoxImage.Warning)
                == MessageBoxResult.Yes)
            {
                DoSave(true);
            }
        }
    }

    private void InitLanguage()
    {
        // C# 6 needs the Roslyn compiler both enabled by Limits and supported by vsVersion, and C#
        // 8 also needs IsCS8. For example, Roslyn without CS8 offers C# 4 and C# 6.
        bool roslynCompilerAvail = Limits.EnableRoslynCompiler() && vsVersion.IsRoslynCompiler();
        bool cs8Version = Limits.EnableRoslynCompiler() && vsVersion.IsRoslynCompiler() && vsVersion.IsCS8();
        // && binds tighter than ||, so this reads as v6 without Roslyn, or v8 without CS8. A v4
        // snippet always passes.
        if (snippet.langVersion == LanguageVersion.v6 && !roslynCompilerAvail ||
            snippet.langVersion == LanguageVersion.v8 && !cs8Version)
        {
            throw new ApplicationException(
                LanguageUI.ToString(MideDex.VisualCommander.Language.CS, snippet.langVersion) + " is not available in this edition.");
        }
        // When the language is locked, only versions of the snippet's own language are listed. VB
        // then has a single entry, which leaves the combo disabled.
        if (allowChangeLanguage)
        {
            LanguageUI.FillComboBox(comboBoxLanguage, roslynCompilerAvail, cs8Version);
        }
        else
        {
            if (snippet.lang == MideDex.VisualCommander.Language.CS)
            {
                comboBoxLanguage.Items.Add(LanguageUI.ToString(MideDex.VisualCommander.Language.CS, LanguageVersion.v4));
                if (roslynCompilerAvail)
                {
                    comboBoxLanguage.Items.Add(LanguageUI.ToString(MideDex.VisualCommander.Language.CS, LanguageVersion.v6));
                }
                if (cs8Version)
                {
                    comboBoxLanguage.Items.Add(LanguageUI.ToString(MideDex.VisualCommander.Language.CS, LanguageVersion.v8));
                }
            }
            if (snippet.lang == MideDex.VisualCommander.Language.VB)
            {
                comboBoxLanguage.Items.Add(LanguageUI.ToString(MideDex.VisualCommander.Language.VB, LanguageVersion.v4));
            }
        }

        comboBoxLanguage.IsEnabled = comboBoxLanguage.Items.Count > 1;

        // Selection matches by display string, so LanguageUI.ToString must produce the same text
        // used to fill the items. The handler is attached afterwards, so this initial selection
        // doesn't fire OnLanguageChanged.
        comboBoxLanguage.SelectedValue = LanguageUI.ToString(snippet.lang, snippet.langVersion);
        comboBoxLanguage.SelectionChanged += OnLanguageChanged;
    }

    private void OnHelp(object sender, RoutedEventArgs args)
    {
        try {
            string path;
            // Each snippet type opens its own help page. An unknown type goes to the exception
            // handler, and nothing is opened.
            switch (snippet.type) {
                case SnippetType.Command:
                    path = "commands.html";
                    break;
                case SnippetType.Extension:
                    path = "extensions.html";
                    break;
                case SnippetType.CommonCode:
                    path = "professional_edition.html#CommonCode";
                    break;
                default:
                    throw ExceptionHandler.FailException();
            }

            System.Diagnostics.Process.Start("https://vendor.example/visual-commander/" + path);
        } catch(Exception ex) {
            ExceptionHandler.UnhandledException(ex);
        }
    }

    private void OnTextChangedArgs(object sender, TextChangedEventArgs args)
    {
        try {
            OnTextChanged();
        } catch(Exception ex) {
            ExceptionHandler.UnhandledException(ex);
        }
    }

    private void OnTextChanged()
    {
        try {
            SetModified();
        } catch(Exception ex) {
            ExceptionHandler.UnhandledException(ex);
        }
    }

    /// <summary>
    /// Only the first change updates the title, so repeated keystrokes don't raise TitleChanged
    /// again.
    /// </summary>
    private void SetModified()
    {
        if (!modified) {
            modified = true;
            UpdateTitle();
        }
    }

    private void OnDebugChanged(object sender, RoutedEventArgs args)
    {
        try {
            SetModified();
        } catch(Exception ex) {
            ExceptionHandler.UnhandledException(ex);
        }
    }

    private void OnLanguageChanged(object sender, SelectionChangedEventArgs a)
    {
        try {
            // UpdateSnippet has already copied the new combo choice into the snippet, so comparing
            // with oldLang tells a language switch from a version change. A switch replaces the
            // code with the default template for the new language and type, rebuilds the editor
            // UI, and resets the baseline so the template isn't seen as an edit. A version-only
            // change keeps the code. Either way the snippet is marked modified.
            Language oldLang = snippet.lang;
            UpdateSnippet();
            if (snippet.lang != oldLang) {
                snippet.code = DefaultTemplates.GetTemplate(snippet.lang, snippet.type);
                codeEditor.ResetSnippet(snippet);
                codeEditorHost.Content = codeEditor.GetUIControl();
                lastCodeEditorText = codeEditor.GetText();
            }
            SetModified();
        }
        catch (Exception ex) {
            ExceptionHandler.UnhandledException(ex);
        }
    }

    private void buttonSave_Click(object sender, RoutedEventArgs a)
    {
        try {
            DoSave();
        }
        catch (Exception ex) {
            ExceptionHandler.UnhandledException(ex);
        }
    }

    private void buttonCompile_Click(object sender, RoutedEventArgs a)
    {
        try {
            // Compile works on the saved snippet, so the control saves first. It clears the output
            // box and pumps messages with DoEvents, so the old result disappears before a possibly
            // slow compile.
            DoSave();
            textBoxCompilation.Text = "";
            // Force updating the textBoxCompilation display
            System.Windows.Forms.Application.DoEvents();
            if (Compile != null) {
                try {
                    Compile(snippet);
                    compilationException = null;
                    textBoxCompilation.Text = "Success";
                } catch (CompilationException ex) {
                    compilationException = ex;
                    // Errors can come from another snippet, such as a common code module. Its name
                    // is then prefixed so the user sees which snippet they come from.
                    textBoxCompilation.Text = (IsThisSnippetError() ? "" : (compilationException.snippet.name + " ")) +
                        compilationException.errors.AsString();
                }
            }
        }
        catch (Exception ex) {
            ExceptionHandler.UnhandledException(ex);
        }
    }

    private bool IsThisSnippetError()
    {
        // A snippet is identified by type plus id, so the same id under another type counts as a
        // different snippet.
        return compilationException.snippet.type == snippet.type && compilationException.snippet.id == snippet.id;
    }

    private void buttonRun_Click(object sender, RoutedEventArgs a)
    {
        try {
            DoSave();
            if (Run != null) {
                Run(snippet);
            }
        }
        catch (Exception ex) {
            ExceptionHandler.UnhandledException(ex);
        }
    }

    private void buttonReferences_Click(object sender, RoutedEventArgs a)
    {
        try {
            ReferencesDialog dlg = new ReferencesDialog(snippet.referencedAssemblies);
            dlg.Owner = Application.Current.MainWindow;
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Only an accepted dialog changes the references. The editor is then given the new
            // list so its references match.
            if (dlg.ShowDialog() == true) {
                snippet.referencedAssemblies = dlg.GetReferences();
                SetModified();
                codeEditor.UpdateSnippetReferences(snippet.referencedAssemblies);
            }
        }
        catch (Exception ex) {
            ExceptionHandler.UnhandledException(ex);
        }
    }

    private void DoSave(bool controlClosed = false)
    {
        UpdateSnippet();
        if (Save != null) {
            Save(snippet);
        }
        if (!controlClosed) {
            modified = false;
            // The saved code is the new baseline, so the next tick or Close doesn't count it as an
            // edit.
            lastCodeEditorText = snippet.code;
            UpdateTitle();
            // Keeps the editor's own change marker in step with the saved state.
            codeEditor.ClearModified();
        }
    }

    private void UpdateSnippet()
    {
        // The only place the controls are copied into the snippet, so every path that hands the
        // snippet out calls this first.
        snippet.name = textBoxName.Text;
        snippet.code = codeEditor.GetText();
        string selectedLanguage = comboBoxLanguage.SelectedValue as string;
        snippet.lang = LanguageUI.LangFromString(selectedLanguage);
        snippet.langVersion = LanguageUI.LangVersionFromString(selectedLanguage);
        snippet.includeDebugInformation = checkBoxDebug.IsChecked.Value;
    }

    private void UpdateTitle()
    {
        // Example: a command with id 7 named Foo gives "Command07 - Foo", or "Command07 - Foo*"
        // when modified. As an example it gives "Example Command - Foo". An id of 0 or below, or
        // any other type, gives just the name.
        currentTitle = example ? "Example " : "";
        if (snippet.type == SnippetType.Command) {
            if (snippet.id > 0) {
                currentTitle += "Command" + (example ? "" : snippet.id.ToString("D2")) + " - " + snippet.name;
            } else {
                currentTitle += snippet.name;
            }
        } else {
            currentTitle += snippet.name;
        }
        if (modified) {
            currentTitle += "*";
        }
        if (TitleChanged != null) {
            TitleChanged();
        }
    }

    private void OnCodeChangesMonitorTimerTick(object sender, EventArgs a)
    {
        try {
            string codeEditorText = codeEditor.GetText();
            if (codeEditorText != lastCodeEditorText) {
                // The baseline moves with each detected change, so one edit fires once instead of
                // on every later tick.
                lastCodeEditorText = codeEditorText;
                OnTextChanged();
            }
        } catch(Exception ex) {
            ExceptionHandler.UnhandledException(ex);
        }
    }

    private void OnCompilerErrorDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (compilationException == null || compilationException.errors == null) {
            return;
        }
        // Errors from another snippet can't be located in this editor, so the user is only told
        // which module they come from.
        if (!IsThisSnippetError()) {
            MessageBox.Show("This is the error from the common code module " + compilationException.snippet.name + ".", "Compilation error", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        int lineIndex = textBoxCompilation.GetLineIndexFromCharacterIndex(textBoxCompilation.CaretIndex);
        if (lineIndex < 0 || lineIndex >= compilationException.errors.GetCount()) {
            return;
        }
        var error = compilationException.errors.GetError(lineIndex);
        // Line numbers start at 0 in the source editor
        codeEditor.NavigateTo(error.GetLine() > 0 ? error.GetLine() - 1 : 0, error.GetColumn() > 0 ? error.GetColumn() - 1 : 0);
    }
}

} // namespace
