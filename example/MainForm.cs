/*
 * Wires a catalogue database adapter and a runtime frame to a ProjectView and two catalogue
 * controls, and acts as the environment and help-context map that the views call back into. The
 * frame holds the open file, and the ProjectView holds the open project. Commands close the
 * current project through CloseProject before loading another, and Show hands each opened project
 * to the view, releasing it if the view fails. Every menu command runs inside Run, so an exception
 * appears in ExceptionDialog instead of leaving the click handler. Ask and AskFile are modal
 * prompts that return null on Cancel.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MELVIRIX.FDConfigurator.ViewControls;
using OEMFDTContainer.Controls;
using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.Callbacks;
using SydaRio.FdtContainer.DbAdapter;

namespace FdtContainer.Example
{
    /// <summary>
    /// The application's part: the database adapter, the runtime, the main environment and a main
    /// window with ProjectView and a File menu calling what the parts offer.
    /// </summary>
    public class MainForm : Form, IEnvironment, IEnvironmentCommChannels, IHelpContextMap
    {
        private readonly DBAdapter2 _adapter;
        private readonly RuntimeFrame _frame;
        private readonly ProjectView _projectView = new ProjectView { Dock = DockStyle.Fill };
        private readonly QueryTreeCatalogueCtrl _queryTree = new QueryTreeCatalogueCtrl { Dock = DockStyle.Fill };
        private readonly DTMCatalogCtrl _queryCombo = new DTMCatalogCtrl { Dock = DockStyle.Fill };
        /// <summary>
        /// Maps dialog object-type names to help context ids. The constructor fills it with each
        /// name mapped to itself, and SetContextId can replace any entry.
        /// </summary>
        private readonly Dictionary<string, string> _helpContexts = new Dictionary<string, string>();
        /// <summary>
        /// Per-user folder under LocalApplicationData that holds the catalogue, the bulk data and
        /// the error report file.
        /// </summary>
        private readonly string _data;
        /// <summary>
        /// Command-line file and project, opened in OnLoad. Either may be null.
        /// </summary>
        private readonly string _startFile;
        private readonly string _startProject;

        public MainForm(string file, string project)
        {
            // Every data path derives from this folder, e.g. the catalogue is read from
            // <LocalApplicationData>/FdtContainerExample/Catalog/DtmCatalog.xml.
            _data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FdtContainerExample");
            _adapter = new DBAdapter2(Path.Combine(_data, "Catalog", "DtmCatalog.xml"));
            _adapter.BulkDataPath = Path.Combine(_data, "BulkData");
            _adapter.SetSupportProjectVersion(1, 1);
            // The frame is built on the adapter after the adapter is configured, and it is the
            // same adapter that Database returns to the views.
            _frame = new RuntimeFrame(_adapter, new UserInformation());
            _frame.EnvironmentProtocols.Add(StandInProtocols.Hart);
            _startFile = file;
            _startProject = project;

            Text = "FDT Container Example";
            ClientSize = new System.Drawing.Size(980, 600);
            // Exit only calls Close, so it goes through OnFormClosing and stays open if the
            // project refuses to close.
            Menu = new MainMenu(new[] { new MenuItem("&File", new[]
            {
                new MenuItem("&New project...", (s, e) => Run(NewProject)),
                new MenuItem("&Open...", (s, e) => Run(() => OpenFile(AskFile(new OpenFileDialog()), null))),
                new MenuItem("&Save", (s, e) => Run(Save)),
                new MenuItem("Save &as...", (s, e) => Run(SaveAs)),
                new MenuItem("&Close", (s, e) => Run(() => CloseProject())),
                new MenuItem("&Delete project...", (s, e) => Run(DeleteProject)),
                new MenuItem("-"),
                new MenuItem("&Import topology...", (s, e) => Run(() => ImportExport(true))),
                new MenuItem("&Export topology...", (s, e) => Run(() => ImportExport(false))),
                new MenuItem("-"),
                new MenuItem("Open in project &window...", (s, e) => Run(OpenInProjectViewDialog)),
                new MenuItem("-"),
                new MenuItem("E&xit", (s, e) => Close()),
            }), new MenuItem("&Help", new[]
            {
                new MenuItem("Send &error report...", (s, e) => Run(SendErrorReport)),
            }) });

            // The DTM catalogue beside the project view, by query tree and by query combo.
            var catalog = _frame.GetDTMCatalog(DataAccessModeEnum.ReadOnly, null);
            // Initialise and the catalogue setters are called through the IDTMCatalogueControl
            // interface. Initialise comes before the catalogue is set.
            IDTMCatalogueControl queryTree = _queryTree;
            queryTree.Initialise();
            queryTree.SetDtmCatalogue(catalog);
            queryTree.SetQueryResultsListContextMenu(new ContextMenu(new[] { new MenuItem("&Properties...", (s, e) => Run(ShowDeviceTypeProperties)) }));
            _queryCombo.SetDataControl(catalog, null, CultureInfo.CurrentUICulture);
            // Filling the query types waits until the combo has a window handle.
            _queryCombo.HandleCreated += (s, e) => _queryCombo.FillQueryType();
            var tabs = new TabControl { Dock = DockStyle.Fill };
            tabs.TabPages.Add(new TabPage("Catalogue") { Controls = { _queryTree } });
            tabs.TabPages.Add(new TabPage("Query") { Controls = { _queryCombo } });
            var split = new SplitContainer { Dock = DockStyle.Fill };
            split.Panel1.Controls.Add(tabs);
            split.Panel2.Controls.Add(_projectView);
            Controls.Add(split);
            // The splitter is placed on Load, after the split container has been docked into the
            // 980-pixel client area.
            Load += (s, e) => split.SplitterDistance = 500;

            // Context help of the dialogs: their names map onto topics of the example's help page.
            foreach (var dialog in new[] { "DTMSelectionDialog", "DTMChannelSelectionDialog", "DTMChannelDisplayDialog", "ProjectPropertiesDialog" })
                _helpContexts[dialog] = dialog;
            // The help page is found relative to the assembly, at <assembly
            // folder>/Help/FdtContainerExample.html, and this form is passed as the context map
            // that GetContextId answers.
            UtilityManager.SetHelpData(Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "Help", "FdtContainerExample.html"), this);

            // The view gets this form as its IEnvironment, which supplies the adapter and this
            // form as the comm-channels object.
            _projectView.Initialize(this, CultureInfo.CurrentUICulture);
            // DTM user interfaces open modeless and are owned by the main window. The handler
            // returns true after showing one.
            _projectView.ShowDtmUIEvent += dtmUI => { dtmUI.Show(this); return true; };
        }

        #region IEnvironment: the main environment handed to the views

        public IDBAdapter2 Database { get { return _adapter; } }
        /// <summary>
        /// These optional services are not offered: each of these getters returns null.
        /// </summary>
        public IEnvironmentGui EnvironmentGui { get { return null; } }
        public IEnvironmentCommChannels EnvironmentCommChannels { get { return this; } }
        public IMultiUserEnvironment MultiUserEnvironment { get { return null; } }
        public IDTMCallbackInterceptor CallbackInterceptor { get { return null; } }
        public IClrExtensionManager ClrExtensionManager { get { return null; } }
        public ICustomBusAddressProvider CustomBusAddressProvider { get { return null; } }

        #endregion

        #region IHelpContextMap: help topics of the dialogs

        public string GetContextId(string objectType)
        {
            string id;
            // A null objectType returns null before TryGetValue, which would throw on a null key.
            // Unknown types also return null.
            return objectType != null && _helpContexts.TryGetValue(objectType, out id) ? id : null;
        }

        public void SetContextId(string objectType, string contextID)
        {
            // Adds or overwrites an entry. A null objectType throws from the dictionary.
            _helpContexts[objectType] = contextID;
        }

        #endregion

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Run shows a failure to open the start file in a dialog, and the window still opens.
            if (_startFile != null)
                Run(() => OpenFile(_startFile, _startProject));
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Closing is cancelled when CloseProject returns false, so the window stays open with
            // its project.
            e.Cancel = !CloseProject();
            base.OnFormClosing(e);
        }

        /// <summary>The temporary files named by cooperation values of the command line go when the example ends.</summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            new DTMSetExecuteCooperateParam().DeleteExecuteCooperateFiles();
        }

        /// <summary>
        /// A new project in the open file; with no file open, the new project file is asked for first
        /// (Cancel makes no project), so that ProjectView's save writes into it.
        /// </summary>
        private void NewProject()
        {
            // Cancel gives null and an empty entry gives "", and both stop here.
            var name = Ask("New project", "Project name:", null);
            // The project closes but the file stays open, so the new project goes into the current
            // file.
            if (string.IsNullOrEmpty(name) || !CloseProject(false))
                return;
            // With no file open, SaveFileAs first creates the file the project will be saved into.
            // Cancelling the file dialog makes no project.
            if (_frame.FileName == null)
            {
                var file = AskFile(new SaveFileDialog());
                if (file == null)
                    return;
                _frame.SaveFileAs(file);
            }
            Show(_frame.CreateProject(name, _projectView));
        }

        private void OpenFile(string file, string project)
        {
            if (file == null || !CloseProject(true))
                return;
            // A read-only file is opened ReadOnly and any other valid file Exclusive. An invalid
            // file, or a failed OpenFile, leaves a message and nothing open.
            var state = DBAdapter2.CheckProjectFile(file);
            if (state == ProjectFileState.Invalid || !_frame.OpenFile(file, state == ProjectFileState.ReadOnly ? DataAccessModeEnum.ReadOnly : DataAccessModeEnum.Exclusive))
            {
                MessageBox.Show(this, "'" + file + "' is no project file.", Text);
                return;
            }
            // Only the projects of the version the adapter supports are offered.
            var names = _adapter.SupportProjectNames;
            // A project from the command line is used as given, and a single supported project
            // opens without asking. If the prompt is cancelled or the list is empty, nothing
            // opens, but the file stays open.
            project = project ?? (names.Count == 1 ? names[0] : Ask("Open project", "Project:", names));
            if (!string.IsNullOrEmpty(project))
                Show(_frame.OpenProject(project, _projectView));
        }

        private void Save()
        {
            // With no project open, Save does nothing.
            if (_projectView.FrameProject != null)
                _projectView.SaveProject();
        }

        private void SaveAs()
        {
            // With no project open, file stays null and SaveAs ends here.
            var file = _projectView.FrameProject == null ? null : AskFile(new SaveFileDialog());
            if (file == null)
                return;
            // The new file gets what was saved; the project then writes its changes into it.
            _frame.SaveFileAs(file);
            _projectView.SaveProject();
        }

        /// <summary>Closes the project (ProjectView asks whether to save it) and, with closeFile, the file.</summary>
        private bool CloseProject(bool closeFile = true)
        {
            // ProjectView decides whether the project closes. Any result other than Success keeps
            // both the project and the file open.
            if (_projectView.CloseProject() != OEMFDTContainer.Controls.ImportExportRequestResult.Success)
                return false;
            // The file closes only when closeFile is true and a file is actually open.
            if (closeFile && _frame.FileName != null)
                _frame.CloseFile();
            return true;
        }

        private void DeleteProject()
        {
            // With no file open, name is null and nothing is asked. The choices are all of the
            // file's projects, from ProjectNames.
            var name = _frame.FileName == null ? null : Ask("Delete project", "Project:", _frame.ProjectNames);
            // Deleting the project shown in the view closes it first, keeping the file open. A
            // refused close stops the deletion.
            if (string.IsNullOrEmpty(name) || (_projectView.ProjectName == name && !CloseProject(false)))
                return;
            _frame.DeleteProject(name);
            // The deletion is written to the file at once.
            _frame.SaveFile();
        }

        private void ImportExport(bool import)
        {
            if (_projectView.FrameProject == null)
                return;
            // The cast gives both branches of the conditional one type, FileDialog. Topology files
            // use the XML filter in place of the default project filter.
            var file = AskFile(import ? (FileDialog)new OpenFileDialog() : new SaveFileDialog(), "Topology files (*.xml)|*.xml");
            if (file == null)
                return;
            // Supplies the captions and message formats the view uses for import and export,
            // looked up by key. ProductName takes the window title.
            var texts = new Dictionary<string, string>
            {
                { "ImportFuncName", "Import" }, { "ExportFuncName", "Export" }, { "ImportExportProgressTitle", "{0} topology" },
                { "ImportProgressValue", "Imported {0} of {1}" }, { "ExportProgressValue", "Exported {0} of {1}" }, { "CancelButton", "Cancel" },
                { "ImportCompleteMessage", "The topology was imported." }, { "ExportCompleteMessage", "The topology was exported." },
                { "ImportErrNothingDTM", "The file holds no DTM." }, { "ImportErrExceedMax", "The file holds too many DTMs." },
                { "dtmExceptionMessageFormat", "{0} error: {1}" }, { "ProductName", Text },
            };
            if (import)
                _projectView.Import(file, texts);
            else
                _projectView.Export(file, texts);
        }

        private void OpenInProjectViewDialog()
        {
            // The open project moves into the dialog: it is closed in the main view (the file
            // stays open), opened a second time for the dialog, and reopened in the main view
            // after the dialog closes.
            var name = _projectView.ProjectName;
            if (string.IsNullOrEmpty(name) || !CloseProject(false))
                return;
            using (var dialog = new ProjectViewDialog(this, true))
            using (var template = new StreamReader(typeof(ProjectView).Assembly.GetManifestResourceStream("MELVIRIX.FDConfigurator.ViewControls.Resources.DtmMenuTemplate.xml")))
            {
                // The DTM menu template is an embedded resource read whole as XML text.
                dialog.OpenProject(_frame.OpenProject(name, dialog), _frame, name, template.ReadToEnd());
                dialog.ShowDialog(this);
            }
            // If anything above throws, this step is skipped and the project stays closed in the
            // main view, while Run shows the error.
            Show(_frame.OpenProject(name, _projectView));
        }

        /// <summary>Opens the project in ProjectView; a project the view could not open is released.</summary>
        private void Show(IFrameProject project)
        {
            try
            {
                // On failure, the project is released with DisposeRequest(true), and the exception
                // is rethrown to Run.
                _projectView.OpenProject(project, _frame);
            }
            catch
            {
                project.DisposeRequest(true);
                throw;
            }
        }

        private void ShowDeviceTypeProperties()
        {
            // Null when no device is selected in the query tree, in which case no dialog opens.
            var entry = ((IDTMCatalogueControl)_queryTree).GetCurrentlySelectedDevice();
            if (entry != null)
                ((IPropertiesManager)new DialogPropertiesManager()).DisplayDeviceProperties(true, entry, this);
        }

        /// <summary>Mails an error report with the open project file through the reporter.</summary>
        private void SendErrorReport()
        {
            // Only Cancel stops the report. An empty text returns "" and is still sent.
            var text = Ask("Send error report", "What went wrong?", null);
            if (text == null)
                return;
            var reporter = new Reporter(true);
            // The report is labelled with the window title and the assembly version and uses
            // ErrorReport.txt in the data folder.
            reporter.SetInformations(Text + " " + typeof(MainForm).Assembly.GetName().Version, Path.Combine(_data, "ErrorReport.txt"));
            // The open project file, if there is one, is attached.
            var attachments = _frame.FileName == null ? new string[0] : new[] { _frame.FileName };
            MessageBox.Show(this, reporter.Send(text, attachments) ? "The error report was sent." : "The error report was not sent.", Text);
        }

        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // Any exception from a command, including those rethrown by Show, ends here and
                // the window keeps running.
                ExceptionDialog.Show(ex, this);
            }
        }

        private string AskFile(FileDialog dialog, string filter = "Project files (*.sdf)|*.sdf")
        {
            // The dialog passed in is disposed here, so every caller passes a new one.
            using (dialog)
            {
                dialog.Filter = filter;
                return dialog.ShowDialog(this) == DialogResult.OK ? dialog.FileName : null;
            }
        }

        /// <summary>Asks for a text, or for one of the choices when there are any.</summary>
        private string Ask(string title, string label, IEnumerable<string> choices)
        {
            using (var form = new Form { Text = title, FormBorderStyle = FormBorderStyle.FixedDialog, ClientSize = new System.Drawing.Size(300, 90), StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false })
            {
                // With no choices the box takes free text. With choices, DropDownList limits the
                // answer to one of them.
                var box = new ComboBox { Left = 10, Top = 30, Width = 280, DropDownStyle = choices == null ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList };
                if (choices != null)
                    box.Items.AddRange(choices.Cast<object>().ToArray());
                var ok = new Button { Text = "OK", Left = 130, Top = 60, DialogResult = DialogResult.OK };
                var cancel = new Button { Text = "Cancel", Left = 215, Top = 60, DialogResult = DialogResult.Cancel };
                form.Controls.AddRange(new Control[] { new Label { Text = label, Left = 10, Top = 8, Width = 280 }, box, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                // OK returns the box text, which may be empty. Cancel or closing the prompt
                // returns null.
                return form.ShowDialog(this) == DialogResult.OK ? box.Text : null;
            }
        }
    }
}
