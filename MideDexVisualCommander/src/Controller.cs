/*
 * Connects the menu commands, the five snippet list controls and the snippet editor windows to one
 * shared Model, and compiles and runs snippets when asked. The constructor loads the registration
 * and stored data, subscribes handlers to menu and list events, creates the compile and run
 * helpers in OnDteReady, and queues the install of enabled extensions at background priority.
 * Every model Update saves the snippets, refreshes all the lists, rebuilds the common code,
 * refreshes command status and resets the command runner. OpenEditorsManager keeps one editor tool
 * window per snippet and example flag. The editor control and adapter created most recently stay
 * in fields that the getters expose.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Microsoft.VisualStudio.Shell;
using VisualCommanderExt;

namespace MideDex.VisualCommander
{
  class Controller
  {
    VSServices vs;
    MacroRecorder macroRecorder;
    /// <summary>
    /// Set only by SetProfessionalEdition and shown by OnProfessionalEdition.
    /// </summary>
    string registeredName;
    Model model;
    MenuManager menuManager;
    SnippetsListControl commandsControl;
    SnippetsListControl extensionsControl;
    SnippetsListControl commonCodeControl;
    SnippetsListControl commandExamplesControl;
    SnippetsListControl extensionExamplesControl;
    UserAssembliesResolver userAssembliesResolver;
    FriendlyCommandNames friendlyCommandNames;
    /// <summary>
    /// This field and the helpers down to commandsRunner are created in OnDteReady, except for
    /// searchListener, which may stay null.
    /// </summary>
    SatelliteAssembliesResolver assembliesResolver;
    CommandListener commandListener;
    /// <summary>
    /// Stays null when the VS version has no search monitor, so recording checks it before Start
    /// and Stop.
    /// </summary>
    SearchListener searchListener;
    ReferenceManager referenceManager;
    CommonCodeManager commonCodeManager;
    ExtensionsRunner extensionsRunner;
    CommandsRunner commandsRunner;
    /// <summary>
    /// Each new editor overwrites this field and the adapter below. They are set before the
    /// editor's tool window is created.
    /// </summary>
    EditSnippetControl currentSnippetControl;
    ICodeEditorAdapter currentCodeEditorAdapter;
    /// <summary>
    /// Maps a snippet and its example flag to its open tool window, so a second edit request
    /// activates the window instead of opening another.
    /// </summary>
    OpenEditorsManager openEditorsManager;

    public Controller(Package package)
    {
      vs = new VSServices(package);

      macroRecorder = new MacroRecorder();
      openEditorsManager = new OpenEditorsManager();

      // Runs before InitModel so that Limits already reflects a stored registration when the
      // loaded snippet counts are checked against it.
      LoadRegistration();
      
      InitModel();
      // OnModelUpdate uses commonCodeManager and commandsRunner, which exist only after OnDteReady
      // runs further down.
      model.Update += OnModelUpdate;

      menuManager = new MenuManager(vs, model);

      menuManager.Commands += OnCommands;
      menuManager.Extensions += OnExtensions;
      menuManager.CommandExamples += OnCommandExamples;
      menuManager.ExtensionExamples += OnExtensionExamples;
      menuManager.CommonCode += OnCommonCode;

      menuManager.Import += OnImport;
      menuManager.Export += OnExport;

      menuManager.ProfessionalEdition += OnProfessionalEdition;

      menuManager.Command += OnCommand;

      menuManager.StartRecording += OnStartMacroRecording;
      menuManager.StopRecording += OnStopMacroRecording;
      menuManager.RunMacro += OnRunMacro;
      menuManager.EditMacro += OnEditMacro;
      menuManager.SaveMacro += OnSaveMacro;

      // The second argument is false for the three editable lists and true for the two example
      // lists.
      commandsControl = new SnippetsListControl(SnippetType.Command, false, vs.GetVSVersion());

      commandsControl.Add += OnAddCommand;
      commandsControl.Edit += OnEditCommand;
      commandsControl.Delete += OnDeleteCommand;
      commandsControl.Sort += OnSortCommands;
      commandsControl.Reorder += OnReorderCommands;
      commandsControl.Run += OnCommand;

      extensionsControl = new SnippetsListControl(SnippetType.Extension, false, vs.GetVSVersion());

      extensionsControl.Add += OnAddExtension;
      extensionsControl.Edit += OnEditExtension;
      extensionsControl.Delete += OnDeleteExtension;
      extensionsControl.ChangeStatus += OnChangeExtensionStatus;
      extensionsControl.Sort += OnSortExtensions;
      extensionsControl.Reorder += OnReorderExtensions;

      commonCodeControl = new SnippetsListControl(SnippetType.CommonCode, false, vs.GetVSVersion());

      commonCodeControl.Add += OnAddCommonCode;
      commonCodeControl.Edit += OnEditCommonCode;
      commonCodeControl.Delete += OnDeleteCommonCode;
      commonCodeControl.Sort += OnSortCommonCode;
      commonCodeControl.Reorder += OnReorderCommonCode;
      
      commandExamplesControl = new SnippetsListControl(SnippetType.Command, true, vs.GetVSVersion());

      commandExamplesControl.Run += OnRunExampleCommand;
      commandExamplesControl.Save += OnSaveExampleCommand;
      commandExamplesControl.Edit += OnEditExampleCommand;

      extensionExamplesControl = new SnippetsListControl(SnippetType.Extension, true, vs.GetVSVersion());

      extensionExamplesControl.Save += OnSaveExampleExtension;
      extensionExamplesControl.ChangeStatus += OnChangeExampleExtensionStatus;
      extensionExamplesControl.Edit += OnEditExampleExtension;

      // Fills the lists from the data loaded above. Later refreshes come through OnModelUpdate.
      UpdateListControls();

      // Must exist before OnDteReady, which passes it to both runners.
      userAssembliesResolver = new UserAssembliesResolver();
      CreateFriendlyCommandNames();

      OnDteReady();

      // Installing extensions compiles each one, so this is queued to run after the constructor
      // returns. InstallExtensionsFromBackground reports any exception.
      Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => InstallExtensionsFromBackground()));
    }

    /// <summary>
    /// Null checks guard the helpers made in OnDteReady. userAssembliesResolver and vs are created
    /// earlier in the constructor.
    /// </summary>
    public void Close()
    {
      if (extensionsRunner != null) extensionsRunner.Close();
      if (commonCodeManager != null) commonCodeManager.Close();
      if (commandListener != null) commandListener.Close();
      if (assembliesResolver != null) assembliesResolver.Close();
      userAssembliesResolver.Close();
      vs.Close();
    }

    public SnippetsListControl GetCommandsControl()
    {
      return commandsControl;
    }

    public SnippetsListControl GetExtensionsControl()
    {
      return extensionsControl;
    }

    public SnippetsListControl GetCommandExamplesControl()
    {
      return commandExamplesControl;
    }

    public SnippetsListControl GetExtensionExamplesControl()
    {
      return extensionExamplesControl;
    }

    public SnippetsListControl GetCommonCodeControl()
    {
      return commonCodeControl;
    }

    public MacroRecorder GetMacroRecorder()
    {
      return macroRecorder;
    }

    public EditSnippetControl GetEditSnippetControl() 
    {
      return currentSnippetControl;
    }

    public ICodeEditorAdapter GetCodeEditorAdapter() 
    {
      return currentCodeEditorAdapter;
    }

    public OpenEditorsManager GetOpenEditorsManager()
    {
      return openEditorsManager;
    }

    public VSVersion GetVSVersion()
    {
      return vs.GetVSVersion();
    }

    public GlobalSettings GetGlobalSettings()
    {
      return model.GetGlobalSettings();
    }

    /// <summary>
    /// Global settings are saved at once through their own storage call, apart from the snippet
    /// save in OnModelUpdate.
    /// </summary>
    public void SetGlobalSettings(GlobalSettings settings)
    {
      model.SetGlobalSettings(settings);
      Storage.SaveGlobalSettings(model);
    }
    /// <summary>
    /// commonCodeManager is filled with the loaded common code before the runners are created, and
    /// both runners share userAssembliesResolver.
    /// </summary>
    void OnDteReady()
    {
      assembliesResolver = new SatelliteAssembliesResolver(vs.GetVSVersion());
      commandListener = new CommandListener(vs.GetDTE(), macroRecorder, VlasovStudio.VSInterop.Factory.Create(vs.GetPackage()));
      if (vs.GetVSVersion().IsSearchMonitorAvailable())
      {
        searchListener = new SearchListener(vs.GetDTE(), macroRecorder);
      }
      referenceManager = new ReferenceManager(vs.GetVSVersion());
      commonCodeManager = new CommonCodeManager(referenceManager);
      commonCodeManager.Update(model.GetCommonCode());
      extensionsRunner = new ExtensionsRunner(userAssembliesResolver);
      commandsRunner = new CommandsRunner(userAssembliesResolver, referenceManager);
    }

    void OnCommands()
    {
      vs.ShowToolWindow(typeof(CommandsToolWindow));
    }

    void OnExtensions()
    {
      vs.ShowToolWindow(typeof(ExtensionsToolWindow));
    }

    void OnCommandExamples()
    {
      vs.ShowToolWindow(typeof(CommandExamplesToolWindow));
    }

    void OnExtensionExamples()
    {
      vs.ShowToolWindow(typeof(ExtensionExamplesToolWindow));
    }

    void OnCommonCode()
    {
      vs.ShowToolWindow(typeof(CommonCodeToolWindow));
    }

    /// <summary>
    /// Also the Run handler of commandsControl. Only CompilationException is caught and shown;
    /// other exceptions propagate.
    /// </summary>
    void OnCommand(uint id)
    {
      try
      {
        commandsRunner.Run(model.GetCommand(id), vs.GetDTE(), vs.GetPackage(), commonCodeManager.GetAssemblies());
      }
      catch (CompilationException e)
      {
        ShowCompilationErrors(e);
      }
    }

    void OnRunMacro()
    {
      try
      {
        commandsRunner.Run(model.GetMacro(), vs.GetDTE(), vs.GetPackage(), commonCodeManager.GetAssemblies());
      }
      catch (CompilationException e)
      {
        ShowCompilationErrors(e);
      }
    }

    void OnRunExampleCommand(uint id)
    {
      RunExampleSnippet(model.GetExampleCommand(id));
    }

    void OnAddCommand()
    {
      AddSnippet(model.GetNewCommandID(), SnippetType.Command);
    }

    void OnAddExtension()
    {
      AddSnippet(model.GetNewExtensionID(), SnippetType.Extension);
    }

    void OnAddCommonCode()
    {
      AddSnippet(model.GetNewCommonCodeID(), SnippetType.CommonCode);
    }

    /// <summary>
    /// Creates a snippet with the default language, version and template, adds it to the model and
    /// opens it with the language changeable. For example, id 3 gives the name "Unnamed 3".
    /// </summary>
    void AddSnippet(uint id, SnippetType type)
    {
      Snippet s = new Snippet();
      s.id = id;
      s.name = "Unnamed " + id;
      s.type = type;
      s.lang = GetGlobalSettings().defaultLang;
      s.langVersion = GetGlobalSettings().defaultLangVersion;
      s.code = DefaultTemplates.GetTemplate(s.lang, s.type);
      // Added before the editor opens, so a later save from the editor goes to UpdateSnippet for
      // an entry that already exists.
      model.AddSnippet(s);
      EditSnippet(s, true);
    }

    void OnEditCommand(uint id)
    {
      EditSnippet(model.GetCommand(id), false);
    }

    void OnEditExtension(uint id)
    {
      EditSnippet(model.GetExtension(id), false);
    }

    void OnEditCommonCode(uint id)
    {
      EditSnippet(model.GetCommonCode(id), false);
    }

    void OnEditExampleCommand(uint id)
    {
      EditExampleSnippet(model.GetExampleCommand(id));
    }

    void OnEditExampleExtension(uint id)
    {
      EditExampleSnippet(model.GetExampleExtension(id));
    }

    void OnEditMacro()
    {
      EditSnippet(model.GetMacro(), true);
    }

    /// <summary>
    /// Works on a clone, so the recorded macro itself is left unchanged while the copy becomes a
    /// new command with a fresh command ID.
    /// </summary>
    void OnSaveMacro()
    {
      Snippet s = model.GetMacro().Clone();
      s.id = model.GetNewCommandID();
      s.name = "New recording";
      s.type = SnippetType.Command;
      model.AddSnippet(s);
      EditSnippet(s, false);
    }

    void OnSaveExampleCommand(uint id)
    {
      Snippet s = model.GetExampleCommand(id).Clone();
      s.id = model.GetNewCommandID();
      model.AddSnippet(s);
      EditSnippet(s, false);
    }

    void OnSaveExampleExtension(uint id)
    {
      Snippet s = model.GetExampleExtension(id).Clone();
      s.id = model.GetNewExtensionID();
      // A saved example extension starts disabled, so it is not installed until the user enables
      // it.
      s.enabled = false;
      model.AddSnippet(s);
      EditSnippet(s, false);
    }

    /// <summary>
    /// Activates the open window for this snippet if there is one. Otherwise it builds an editor
    /// and registers a new tool window for it.
    /// </summary>
    void EditSnippet(Snippet s, bool allowChangeLanguage)
    {
      OpenEditorsManager.SnippetInfo snippetInfo = new OpenEditorsManager.SnippetInfo(s, false);
      if (openEditorsManager.IsOpen(snippetInfo))
      {
        vs.ActivateToolWindow(openEditorsManager.GetWindow(snippetInfo));
      }
      else
      {
        // The code editor is built from the snippet itself while the control gets a clone, so
        // edits reach the model only through the Save handler. The final false marks a non-example
        // editor.
        currentSnippetControl = new EditSnippetControl(CreateNewCodeEditorAndAdapter(s), s.Clone(), allowChangeLanguage, vs.GetVSVersion(), false);

        currentSnippetControl.Save += OnEditSave;
        currentSnippetControl.Compile += OnEditCompile;
        currentSnippetControl.Run += OnEditRun;

        openEditorsManager.Add(snippetInfo, CreateEditSnippetToolWindow());
      }
    }

    /// <summary>
    /// Same flow as EditSnippet for examples, with the language fixed, the example flag true, and
    /// save and run going to the example handlers.
    /// </summary>
    void EditExampleSnippet(Snippet s)
    {
      OpenEditorsManager.SnippetInfo snippetInfo = new OpenEditorsManager.SnippetInfo(s, true);
      if (openEditorsManager.IsOpen(snippetInfo))
      {
        vs.ActivateToolWindow(openEditorsManager.GetWindow(snippetInfo));
      }
      else
      {
        currentSnippetControl = new EditSnippetControl(CreateNewCodeEditorAndAdapter(s), s.Clone(), false, vs.GetVSVersion(), true);

        currentSnippetControl.Save += OnEditExampleSave;
        currentSnippetControl.Compile += OnEditCompile;
        currentSnippetControl.Run += OnEditExampleRun;

        openEditorsManager.Add(snippetInfo, CreateEditSnippetToolWindow());
      }
    }

    /// <summary>
    /// Styles currentSnippetControl, so callers must assign it before calling this.
    /// </summary>
    ToolWindowPane CreateEditSnippetToolWindow()
    {
      Styler.ApplyVSStyle(currentSnippetControl);
      return vs.CreateNewToolWindow(typeof(EditSnippetToolWindow));
    }

    void OnDeleteCommand(uint id)
    {
      // Any open editor is closed before the snippet is removed from the model.
      CloseEditor(model.GetCommand(id));
      model.DeleteCommand(id);
    }

    void OnDeleteExtension(uint id)
    {
      CloseEditor(model.GetExtension(id));
      // Uninstalls the running extension by its ID before the model drops it.
      extensionsRunner.Delete(id);
      model.DeleteExtension(id);
    }

    void OnDeleteCommonCode(uint id)
    {
      CloseEditor(model.GetCommonCode(id));
      model.DeleteCommonCode(id);
    }

    /// <summary>
    /// Does nothing when no editor is open for this snippet. The default example flag is false.
    /// </summary>
    void CloseEditor(Snippet s, bool example = false)
    {
      OpenEditorsManager.SnippetInfo snippetInfo = new OpenEditorsManager.SnippetInfo(s, example);
      if (openEditorsManager.IsOpen(snippetInfo))
      {
        vs.CloseToolWindow(openEditorsManager.GetWindow(snippetInfo));
      }
    }

    void OnSortCommands()
    {
      model.SortCommands();
    }

    void OnReorderCommands(int sourceIndex, int targetIndex)
    {
      model.ReorderCommands(sourceIndex, targetIndex);
    }

    void OnSortExtensions()
    {
      model.SortExtensions();
    }

    void OnReorderExtensions(int sourceIndex, int targetIndex)
    {
      model.ReorderExtensions(sourceIndex, targetIndex);
    }

    void OnSortCommonCode()
    {
      model.SortCommonCode();
    }

    void OnReorderCommonCode(int sourceIndex, int targetIndex)
    {
      model.ReorderCommonCode(sourceIndex, targetIndex);
    }

    /// <summary>
    /// Enabling compiles and installs the model's copy of the extension; disabling uninstalls it by
    /// ID.
    /// </summary>
    void OnChangeExtensionStatus(uint id, bool enabled)
    {
      model.ChangeExtensionStatus(id, enabled);
      if (enabled)
      {
        RunSnippet(model.GetExtension(id));
      }
      else
      {
        extensionsRunner.Delete(id);
      }
    }

    void OnChangeExampleExtensionStatus(uint id, bool enabled)
    {
      model.ChangeExampleExtensionStatus(id, enabled);
      if (enabled)
      {
        RunExampleSnippet(model.GetExampleExtension(id));
      }
      else
      {
        // Uses the shifted ID that RunExampleSnippet installed the example under.
        extensionsRunner.Delete(ExampleIDForExtensionsRunner(id));
      }
    }

    /// <summary>
    /// A command with ID 0 is stored as the recorded macro; any other snippet replaces its model
    /// entry. A clone is stored, so the editor keeps its own copy.
    /// </summary>
    void OnEditSave(Snippet s)
    {
      if (s.type == SnippetType.Command && s.id == 0)
      {
        model.SetMacro(s.Clone());
      }
      else
      {
        model.UpdateSnippet(s.Clone(), false);
      }
    }

    void OnEditExampleSave(Snippet s)
    {
      model.UpdateSnippet(s.Clone(), true);
    }

    /// <summary>
    /// The compile result is discarded and any exception goes back to the editor control that
    /// raised the event.
    /// </summary>
    void OnEditCompile(Snippet s)
    {
      using (new WaitCursor())
      {
        Compiler.CompileInMemory(s.Clone(), GetAllReferences(s));
      }
    }

    List<string> GetAllReferences(Snippet s)
    {
      return referenceManager.GetAllReferences(s.referencedAssemblies, GetCommonCodeReferences(s));
    }

    List<string> GetCommonCodeReferences(Snippet s)
    {
      // An ordinary snippet gets all the common code assemblies, while a common code module gets
      // only what commonCodeManager returns for its own ID.
      return s.type != SnippetType.CommonCode ? commonCodeManager.GetAssemblies() : commonCodeManager.GetReferencedAssemblies(s.id);
    }

    void OnEditRun(Snippet s)
    {
      RunSnippet(s.Clone());
    }

    void OnEditExampleRun(Snippet s)
    {
      RunExampleSnippet(s.Clone());
    }

    /// <summary>
    /// Only extensions are remapped. A clone takes the shifted ID, so the example itself keeps its
    /// ID.
    /// </summary>
    void RunExampleSnippet(Snippet s)
    {
      if (s.type == SnippetType.Extension)
      {
        Snippet s1 = s.Clone();
        s1.id = ExampleIDForExtensionsRunner(s1.id);
        RunSnippet(s1);
      }
      else
      {
        RunSnippet(s);
      }
    }

    /// <summary>
    /// Moves example IDs up by AbsoluteMaxExtensions to keep them apart from user extension IDs
    /// below that limit. For example, a limit of 100 maps example 5 to 105.
    /// </summary>
    uint ExampleIDForExtensionsRunner(uint exampleExtensionID)
    {
      return exampleExtensionID + (uint) Limits.AbsoluteMaxExtensions();
    }

    /// <summary>
    /// Compiles in memory with every reference, then runs a command once or installs an extension.
    /// Compile errors show a message and stop here. Other snippet types are only compiled.
    /// </summary>
    void RunSnippet(Snippet s)
    {
      ICompilerResults r = null;
      try
      {
        using (new WaitCursor())
        {
          r = Compiler.CompileInMemory(s, GetAllReferences(s));
        }
      }
      catch (CompilationException e)
      {
        ShowCompilationErrors(e);
        return;
      }

      if (s.type == SnippetType.Command)
      {
        ICommand command = Activator.CreateCommand(r.GetAssembly());
        // A null command from the compiled assembly is reported to the user instead of being run.
        if (command == null)
        {
          DialogHelper.ShowNoSnippetFound(s);
          return;
        }
        else
        {
          CommandsRunner.RunCommandWithReferences(command, vs.GetDTE(), vs.GetPackage(), s.name,
            CommonCodeManager.GetAllReferences(s, commonCodeManager.GetAssemblies()), userAssembliesResolver);
        }
      }

      if (s.type == SnippetType.Extension)
      {
        // The installed extension is stored under s.id, which is why uninstalling and the example
        // ID shift use the same key.
        extensionsRunner.Install(r.GetAssembly(), s, vs.GetDTE(), vs.GetPackage(), commonCodeManager.GetAssemblies());
      }
    }

    /// <summary>
    /// Saves first so storage matches the model, then refreshes the lists, rebuilds common code and
    /// command status, and resets commandsRunner last.
    /// </summary>
    void OnModelUpdate()
    {
      Save();
      UpdateListControls();
      commonCodeManager.Update(model.GetCommonCode());
      vs.UpdateCommandsStatus();
      commandsRunner.Reset();
    }

    void UpdateListControls()
    {
      // Each list receives its own snippets plus the current command and extension counts.
      commandsControl.Update(model.GetCommands(), model.GetCommandsCount(), model.GetExtensionsCount());
      extensionsControl.Update(model.GetExtensions(), model.GetCommandsCount(), model.GetExtensionsCount());
      commonCodeControl.Update(model.GetCommonCode(), model.GetCommandsCount(), model.GetExtensionsCount());
      commandExamplesControl.Update(model.GetCommandExamples(), model.GetCommandsCount(), model.GetExtensionsCount());
      extensionExamplesControl.Update(model.GetExtensionExamples(), model.GetCommandsCount(), model.GetExtensionsCount());
    }

    /// <summary>
    /// Called only when registration comes from the menu. At startup the constructor builds the
    /// lists and command names itself after registration.
    /// </summary>
    void OnProfessionalEditionStatusUpdate()
    {
      UpdateListControls();
      CreateFriendlyCommandNames();
      vs.UpdateCommandsStatus();
    }

    /// <summary>
    /// Only ApplicationException is shown here. The model keeps its changes even if the save fails.
    /// </summary>
    void Save()
    {
      try
      {
        Storage.Save(model.GetAllSnippets());
      }
      catch (ApplicationException e)
      {
        MessageBox.Show(e.Message, "[Visual Commander] Save settings", MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// Global settings, user snippets and examples load in separate try blocks, so a failure in one
    /// still lets the others load and each failure gets its own message.
    /// </summary>
    void InitModel()
    {
      model = new Model();

      // Stays false when loading throws or reports failure, which applies the defaults at the end.
      bool loaded = false;
      try
      {
        loaded = Storage.LoadGlobalSettings(model);
      }
      catch (ApplicationException e)
      {
        MessageBox.Show(e.ToString(), "[Visual Commander] Load global settings", MessageBoxButton.OK, MessageBoxImage.Error);
      }

      try
      {
        Snippets snippets = Storage.Load();
        // A null result skips both the limit check and InitAllSnippets.
        if (snippets != null)
        {
          // If more commands or extensions are loaded than fit into the hardcoded concrete limits, we show the registration dialog again
          if (snippets.GetCommands().Count > Limits.MaxCommands() || snippets.GetExtensions().Count > Limits.MaxExtensions() ||
            (!Limits.IsProfessionalEdition() && snippets.GetCommonCode().Count > 0))
          {
            StartRegistration(false);
          }
          // The snippets are loaded into the model whatever the registration dialog's outcome.
          model.InitAllSnippets(snippets);
        }
      }
      catch (ApplicationException e)
      {
        MessageBox.Show(e.Message, "[Visual Commander] Load settings", MessageBoxButton.OK, MessageBoxImage.Error);
      }

      try
      {
        model.InitExamples(Storage.LoadExamples());
      }
      catch (ApplicationException e)
      {
        MessageBox.Show(e.Message, "[Visual Commander] Load examples", MessageBoxButton.OK, MessageBoxImage.Error);
      }

      if (!loaded) // Main settings not loaded, so use default global settings
      {
        // The defaults are taken from the language and version of the model's current macro.
        GlobalSettings settings = model.GetGlobalSettings();
        settings.defaultLang = model.GetMacro().lang;
        settings.defaultLangVersion = model.GetMacro().langVersion;
        model.SetGlobalSettings(settings);
      }
    }

    /// <summary>
    /// Goes through the extensions in list order. RunSnippet catches compile errors, so one failing
    /// extension does not stop the rest.
    /// </summary>
    void InstallExtensions()
    {
      foreach (Snippet s in model.GetExtensions())
      {
        if (s.enabled)
        {
          RunSnippet(s);
        }
      }
    }

    /// <summary>
    /// Catches every exception because it runs from a dispatcher callback that has no caller to
    /// handle failures.
    /// </summary>
    void InstallExtensionsFromBackground()
    {
      try
      {
        InstallExtensions();
      }
      catch (Exception e)
      {
        ExceptionHandler.UnhandledException(e);
      }
    }

    void OnImport()
    {
      string fileName = DialogHelper.GetImportFileName();
      // A null file name ends the import without changes.
      if (fileName == null)
      {
        return;
      }

      Snippets snippets = null;
      try
      {
        snippets = Storage.Import(fileName);
      }
      catch (ApplicationException e)
      {
        MessageBox.Show(e.Message, "[Visual Commander] Import", MessageBoxButton.OK, MessageBoxImage.Error);
        return;
      }

      int oldCommandsCount = model.GetCommands().Count;
      int oldExtensionsCount = model.GetExtensions().Count;
      int oldCommonCodeCount = model.GetCommonCode().Count;
      model.Import(snippets);

      // The counts are before-and-after differences. For example, 4 commands before and 6 after
      // shows "New commands: 2.".
      MessageBox.Show("New commands: " + (model.GetCommands().Count - oldCommandsCount) + "." + Environment.NewLine +
        "New extensions: " + (model.GetExtensions().Count - oldExtensionsCount) + "." + Environment.NewLine +
        "New common code modules: " + (model.GetCommonCode().Count - oldCommonCodeCount) + ".", 
        "[Visual Commander] Import", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    void OnExport()
    {
      ExportDialog dlg = new ExportDialog(model.GetAllSnippets());
      dlg.Owner = Application.Current.MainWindow;
      dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
      // ShowDialog returns a nullable bool, so comparing with true also treats null as cancel.
      if (dlg.ShowDialog() == true)
      {
        try
        {
          Storage.Export(dlg.GetSelectedSnippets(), dlg.GetFileName());
        }
        catch (ApplicationException e)
        {
          MessageBox.Show(e.Message, "[Visual Commander] Export", MessageBoxButton.OK, MessageBoxImage.Error);
        }
      }
    }

    void OnProfessionalEdition()
    {
      if (Limits.IsProfessionalEdition())
      {
        MessageBox.Show("Registered to " + registeredName + ".", "Visual Commander Professional Edition", MessageBoxButton.OK, MessageBoxImage.Information);
      }
      else
      {
        StartRegistration(true);
      }
    }

    /// <summary>
    /// From the menu the dialog is owned by the main window. At startup, from LoadRegistration or
    /// InitModel, it is centered on the screen with no owner.
    /// </summary>
    void StartRegistration(bool registrationFromMenu)
    {
      RegistrationDialog dlg = new RegistrationDialog();
      if (registrationFromMenu)
      {
        dlg.Owner = Application.Current.MainWindow;
        dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
      }
      else
      {
        dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
      }

      if (dlg.ShowDialog() == true)
      {
        MessageBox.Show("Thank you for registering Visual Commander Professional!", "Registration", MessageBoxButton.OK, MessageBoxImage.Information);
        SetProfessionalEdition(dlg.GetRegistrationInformation());
        if (registrationFromMenu)
        {
          OnProfessionalEditionStatusUpdate();
        }
        try
        {
          // If saving fails, a message is shown but the edition stays set for this session.
          Storage.SaveRegistration(ProfessionalRegistration.Protect(dlg.GetRegistrationInformation()));
        }
        catch (ApplicationException e)
        {
          MessageBox.Show(e.Message, "[Visual Commander] Save registration", MessageBoxButton.OK, MessageBoxImage.Error);
        }
      }
    }

    /// <summary>
    /// Uses the VS code editor when Limits enables it and the version supports it, otherwise a
    /// plain text editor. Either way it sets currentCodeEditorAdapter as a side effect.
    /// </summary>
    ICodeEditor CreateNewCodeEditorAndAdapter(Snippet s) 
    {
      if (Limits.EnableVSCodeEditor() && vs.GetVSVersion().IsVSEditor()) 
      {
        VSCodeEditorAdapter vsCodeEditorAdapter = new VSCodeEditorAdapter(vs, s, GetAllReferences(s));
        currentCodeEditorAdapter = vsCodeEditorAdapter;

        return new VSCodeEditor(vsCodeEditorAdapter, referenceManager, GetCommonCodeReferences(s));
      }

      currentCodeEditorAdapter = new TextCodeEditorAdapter();
      return new TextCodeEditor(s);
    }

    void OnStartMacroRecording() 
    {
      // Closes any open macro editor before recording replaces the macro's code.
      CloseEditor(model.GetMacro());
      vs.SetStatusBarText("Recording macro...");
      macroRecorder.Start();
      if (searchListener != null) searchListener.Start();
    }

    /// <summary>
    /// Stops the listeners, then rebuilds the macro code from the recorded commands in the current
    /// default language and version.
    /// </summary>
    void OnStopMacroRecording() 
    {
      if (searchListener != null) searchListener.Stop();
      macroRecorder.Stop();
      Snippet s = model.GetMacro();
      s.lang = GetGlobalSettings().defaultLang;
      s.langVersion = GetGlobalSettings().defaultLangVersion;
      s.code = DefaultTemplates.InstantiateMacro(s.lang, macroRecorder.GetMacroCommands(s.lang));
      model.SetMacro(s);
      vs.SetStatusBarText("Recording macro done.");
    }

    /// <summary>
    /// A null stored value leaves the edition unchanged. Any failure in loading, unprotecting or
    /// verifying shows the error and reopens the registration dialog.
    /// </summary>
    void LoadRegistration()
    {
      try
      {
        ProtectedRegistrationInformation protectedInfo = Storage.LoadRegistration();
        if (protectedInfo != null)
        {
          RegistrationInformation info = ProfessionalRegistration.Unprotect(protectedInfo);
          ProfessionalRegistration.Verify(info.key);
          SetProfessionalEdition(info);
        }
      }
      catch (Exception e)
      {
        MessageBox.Show(e.Message + Environment.NewLine + Environment.NewLine + "Please re-enter your registration information.", 
          "[Visual Commander] Loading registration", MessageBoxButton.OK, MessageBoxImage.Error);
        StartRegistration(false);
      }
    }

    void SetProfessionalEdition(RegistrationInformation info)
    {
      Limits.SetProfessionalEdition();
      registeredName = info.name;
    }

    /// <summary>
    /// Created only for the professional edition, and again after registering from the menu.
    /// </summary>
    void CreateFriendlyCommandNames()
    {
      if (Limits.IsProfessionalEdition())
      {
        friendlyCommandNames = new FriendlyCommandNames(vs, model);
      }
    }

    static void ShowCompilationErrors(CompilationException e)
    {
      // The title carries the snippet name, so a snippet named Foo gives "Foo compilation errors".
      MessageBox.Show(e.errors.AsString(), e.snippet.name + " compilation errors", MessageBoxButton.OK, MessageBoxImage.Error);
    }
  }
}
