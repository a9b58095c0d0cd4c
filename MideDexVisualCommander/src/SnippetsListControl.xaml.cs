/*
 * Shows the snippets of one type in a list view and turns button clicks, double-clicks, checkbox
 * toggles and drag-and-drop into events. These events carry the selected snippet's ID or the moved
 * positions; the control never changes the snippets itself. The owner handles the events and calls
 * Update with the current snippets and counts, which rebuilds the rows and recomputes which
 * buttons are enabled. Columns and visible buttons are fixed in the constructor from the snippet
 * type and from whether the list shows examples. Sort and Reorder are raised only in the
 * professional edition.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace MideDex.VisualCommander
{
    public partial class SnippetsListControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Parameterless delegate that hides System.EventHandler inside this class, so Add and Sort
        /// handlers take no arguments.
        /// </summary>
        public delegate void EventHandler();
        public delegate void IDEventHandler(uint id);
        public delegate void StatusEventHandler(uint id, bool enabled);

        public event EventHandler Add;
        public event IDEventHandler Edit;
        public event IDEventHandler Delete;
        public event IDEventHandler Run;
        public event IDEventHandler Save;
        public event StatusEventHandler ChangeStatus;
        public event EventHandler Sort;
        public event DragDropHandler Reorder;

        SnippetType type;
        bool examples;
        VSVersion vsVersion;
        ListViewDragManager dragManager;

        /// <summary>
        /// Row model bound by the columns: ID to the # column, Name to the Name column and Enabled
        /// to the checkbox column.
        /// </summary>
        private class ListItem
        {
            public readonly string langVersion;
            bool enabled;

            public event StatusEventHandler ChangeStatus;

            /// <summary>
            /// The constructor writes the enabled field directly, so building rows in Update raises
            /// no ChangeStatus.
            /// </summary>
            public ListItem(uint id, string name, bool enabled, string langVersion)
            {
                ID = id;
                Name = name;
                this.enabled = enabled;
                this.langVersion = langVersion;
            }

            public uint ID { get; set; }
            public string Name { get; set; }

            public bool Enabled
            {
                get
                {
                    return enabled;
                }
                // ChangeStatus is raised on every set, even when the value is unchanged; the
                // checkbox binding calls this setter when the user toggles a row.
                set
                {
                    try
                    {
                        enabled = value;
                        if (ChangeStatus != null)
                        {
                            ChangeStatus(ID, enabled);
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.UnhandledException(ex);
                    }
                }
            }
        }

        public SnippetsListControl(SnippetType type, bool examples, VSVersion vsVersion)
        {
            this.type = type;
            this.examples = examples;
            this.vsVersion = vsVersion;
            this.InitializeComponent();

            GridView listViewLayout = new GridView();
            listView1.View = listViewLayout;

            listView1.SelectionChanged += OnSelectionChanged;
            listView1.MouseDoubleClick += OnDoubleClick;

            // The ID column appears only for the user's own commands, not in the examples list.
            if (type == SnippetType.Command && !examples)
            {
                DialogHelper.AddColumn(listViewLayout.Columns, "#", "ID");
            }

            if (type == SnippetType.Extension)
            {
                AddCheckboxColumn(listViewLayout.Columns, "Enabled", "Enabled");
            }

            DialogHelper.AddColumn(listViewLayout.Columns, "Name", "Name");

            // Examples can only be saved, not added or deleted, and Run exists only for commands.
            buttonAdd.Visibility = !examples ? Visibility.Visible : Visibility.Collapsed;
            buttonDelete.Visibility = !examples ? Visibility.Visible : Visibility.Collapsed;
            buttonSave.Visibility = examples ? Visibility.Visible : Visibility.Collapsed;
            buttonRun.Visibility = type == SnippetType.Command ? Visibility.Visible : Visibility.Collapsed;

            listView1.Focus();

            dragManager = new ListViewDragManager(listView1);
            dragManager.OnDragDrop += OnDragDrop;

            Styler.ApplyVSStyle(this);
        }

        public void Update(List<Snippet> snippets, int commandsCount, int extensionsCount)
        {
            // The counts are stored before UpdateButtonsStatus runs, because IsAddEnabled compares
            // them with the edition limits.
            this.commandsCount = commandsCount;
            this.extensionsCount = extensionsCount;
            // Rebuilding all rows drops the previous selection, so Edit, Delete and Run start out
            // disabled.
            listView1.Items.Clear();
            foreach (Snippet snippet in snippets)
            {
                ListItem item = new ListItem(snippet.id, snippet.name, snippet.enabled, snippet.langVersion);
                item.ChangeStatus += OnChangeStatus;
                listView1.Items.Add(item);
            }
            AutoSizeColumns();
            UpdateButtonsStatus();
        }

        private void OnChangeStatus(uint id, bool enabled)
        {
            try
            {
                if (ChangeStatus != null)
                {
                    ChangeStatus(id, enabled);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.UnhandledException(ex);
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateButtonsStatus();
        }

        private int commandsCount;
        private int extensionsCount;

        private void UpdateButtonsStatus()
        {
            // Because && short-circuits, IsLanguageSupported is reached only when an item is
            // selected, so the SelectedItem it casts is never null.
            buttonEdit.IsEnabled = listView1.SelectedIndex >= 0 && IsLanguageSupported();
            buttonDelete.IsEnabled = listView1.SelectedIndex >= 0;
            // Run's IsEnabled is computed even when the button is collapsed, because Save reads
            // it. Save therefore needs a selected, supported snippet and also room under the add
            // limit.
            buttonRun.IsEnabled = buttonEdit.IsEnabled;
            buttonAdd.IsEnabled = IsAddEnabled();
            buttonSave.IsEnabled = buttonRun.IsEnabled && buttonAdd.IsEnabled;
            reorderingControls.Visibility = Limits.IsProfessionalEdition() && !examples ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Version 6 entries need the Roslyn compiler and version 8 entries need C# 8 support;
        /// every other version passes. For example, with Roslyn available but no C# 8, roslyn is
        /// true and cs8 is false, so a v6 item passes and a v8 item fails.
        /// </summary>
        private bool IsLanguageSupported()
        {
            var roslyn = Limits.EnableRoslynCompiler() && vsVersion.IsRoslynCompiler();
            var cs8 = Limits.EnableRoslynCompiler() && vsVersion.IsRoslynCompiler() && vsVersion.IsCS8();
            var langVersion = (listView1.SelectedItem as ListItem).langVersion;
            return (roslyn || langVersion != LanguageVersion.v6) && (cs8 || langVersion != LanguageVersion.v8);
        }

        /// <summary>
        /// Commands and extensions are capped by the edition limits. With a limit of 10 and 10
        /// commands, the test 10 &lt; 10 is false and Add is disabled. Common code has no cap, and
        /// any other type throws.
        /// </summary>
        private bool IsAddEnabled()
        {
            switch (type)
            {
                case SnippetType.Command: return commandsCount < Limits.MaxCommands();
                case SnippetType.Extension: return extensionsCount < Limits.MaxExtensions();
                case SnippetType.CommonCode: return true;
                default: throw ExceptionHandler.FailException();
            }
        }

        private void AddCheckboxColumn(GridViewColumnCollection columns, string name, string bindingName)
        {
            GridViewColumn column = new GridViewColumn();
            column.Header = name;
            // The CheckBox template binds IsChecked to the row property. IsChecked binds two-way
            // by default, so a click writes into ListItem.Enabled and starts the ChangeStatus
            // chain.
            DataTemplate dataTemplate = new DataTemplate(typeof(bool));
            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(CheckBox));
            factory.SetBinding(CheckBox.IsCheckedProperty, new Binding(bindingName));
            dataTemplate.VisualTree = factory;
            column.CellTemplate = dataTemplate;
            columns.Add(column);
        }

        private void buttonAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Add != null)
                {
                    Add();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.UnhandledException(ex);
            }
        }

        /// <summary>
        /// Edit, Run and Save send the selected row's ID; their buttons are enabled only while a
        /// row is selected.
        /// </summary>
        private void buttonEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Edit != null)
                {
                    Edit((listView1.SelectedItem as ListItem).ID);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.UnhandledException(ex);
            }
        }

        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The confirmation names the selected snippet, and only a Yes answer lets Delete
                // be raised.
                MessageBoxResult ret = System.Windows.MessageBox.Show("Are you sure you want to delete " + (listView1.SelectedItem as ListItem).Name + "?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (ret != MessageBoxResult.Yes) return;

                if (Delete != null)
                {
                    Delete((listView1.SelectedItem as ListItem).ID);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.UnhandledException(ex);
            }
        }

        private void buttonRun_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Run != null)
                {
                    Run((listView1.SelectedItem as ListItem).ID);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.UnhandledException(ex);
            }
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Save != null)
                {
                    Save((listView1.SelectedItem as ListItem).ID);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.UnhandledException(ex);
            }
        }

        private void buttonSort_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The edition is checked here as well, so Sort is not raised outside the
                // professional edition even when a handler is attached.
                if (Sort != null && Limits.IsProfessionalEdition())
                {
                    Sort();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.UnhandledException(ex);
            }
        }

        private void OnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Run == null) return;

            // The DataContext of the clicked element identifies the row. A double-click on the
            // header or on empty space yields no ListItem and is ignored.
            ListItem item = (e.OriginalSource as FrameworkElement).DataContext as ListItem;
            if (item != null)
            {
                Run(item.ID);
            }
        }

        /// <summary>
        /// A GridView column with Width NaN sizes to its content only once. Each column is
        /// therefore given a concrete width and then NaN again, which makes it measure the new
        /// rows. A column already at NaN first gets its ActualWidth, so that the second assignment
        /// is a real change.
        /// </summary>
        private void AutoSizeColumns()
        {
            GridView view = listView1.View as GridView;
            foreach (GridViewColumn column in view.Columns)
            {
                if (double.IsNaN(column.Width))
                    column.Width = column.ActualWidth;
                column.Width = double.NaN;
            }
        }

        /// <summary>
        /// Forwards the drag manager's source and target row indexes as Reorder, only in the
        /// professional edition.
        /// </summary>
        private void OnDragDrop(int sourceIndex, int targetIndex)
        {
            if (Reorder != null && Limits.IsProfessionalEdition())
                Reorder(sourceIndex, targetIndex);
        }
    }

}
