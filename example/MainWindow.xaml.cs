/*
 * Starts the sample browser. Main sets the working folder to the program's base directory, then
 * sets the shared DMS provider, online project client and command observer from files under
 * "sample", and loads the project document. It then runs a MainWindow over that document. The
 * constructor binds the window to the document's browser view model and to a settings panel that
 * starts open. Once the native window exists, it passes the window's handle to
 * ProjectBrowserViewModel.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using PwdiProject;
using PwdiProjectPresentation.Editors;
using PwdiProjectPresentation.ProjectPresentation;
using PwdiProjectPresentationDms;

namespace PwdiProjectPresentation.Example
{
    /// <summary>
    /// The project browser over the sample, with the settings beside it.
    /// </summary>
    public partial class MainWindow : Window
    {
        [STAThread]
        public static void Main()
        {
            // The sample paths below are relative, so they must resolve against the program's
            // folder whichever directory it was started from.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Dms.Provider = new Dms(Path.Combine("sample", "dms"));
            ConnectClient.ConnectClient.Instance = new ConnectClient.ConnectClient(Path.Combine("sample", "projects.txt"));
            var host = new Host();
            ObservableCommand.Observer = host;
            var document = new ProjectPresentationDocument(new ProjectDocument(Path.Combine("sample", "project.xml")), host);
            new Application().Run(new MainWindow(document));
        }

        public MainWindow(ProjectPresentationDocument document)
        {
            InitializeComponent();
            DataContext = document.ProjectBrowserViewModel;
            settings.DataContext = new SettingsViewModel { SettingsShown = true };
            // The handle exists only once SourceInitialized fires; read in the constructor it
            // would still be zero.
            SourceInitialized += (s, e) => ProjectBrowserViewModel.MainWindow = new WindowInteropHelper(this).Handle;
        }
    }
}
