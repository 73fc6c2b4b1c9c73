/*
 * Opens a URL in an embedded Chromium browser window for quizzes and lets that page call into .NET
 * objects from JavaScript. The constructor turns on legacy JavaScript binding, registers five .NET
 * objects under fixed names, prepares the temp folders and only then sets the address. This order
 * means the objects exist when the page script first runs. Window_Loaded centers the window over
 * the main window.
 */
using System.Data.SQLite;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using CefSharp;
using CefSharp.Wpf;
using Newtonsoft.Json;
using Bookworm.AppCode;
using Bookworm.Model;
using Bookworm.Utils;
using QuizApp;
namespace Bookworm.UserControls.Ereader.Popup
{
    /// <summary>
    /// Interaction logic for BrowserForm.xaml
    /// </summary>
    public partial class BrowserForm : Window
    {
        public BrowserForm(string url)
        {
            // Legacy binding must be turned on before the browser is built by InitializeComponent,
            // or RegisterJsObject has no effect.
            CefSharp.CefSharpSettings.LegacyJavascriptBindingEnabled = true;
            InitializeComponent();
            Owner = Application.Current.MainWindow;

            // Each object becomes a global of the same name in the page's JavaScript, so these
            // names must match what the quiz pages call.
            QuizBrowser.RegisterJsObject("storage", new QuizApp.LocalStorage());
            QuizBrowser.RegisterJsObject("filemanager", new QuizApp.FileUtils());
            QuizBrowser.RegisterJsObject("txobj", new QuizApp.cs.SqlitePlugin());
            QuizBrowser.RegisterJsObject("mlog", new QuizApp.cs.Log());
            QuizBrowser.RegisterJsObject("mediacontrol", new QuizApp.cs.MediaPlayerControl());
            AppUtils.initTempFolders();
            // The address is set last so the page loads after the bindings and temp folders are
            // ready.
            QuizBrowser.Address = url;
            this.Title = "Bài tập";
            QuizBrowser.IsBrowserInitializedChanged += QuizBrowser_IsBrowserInitializedChanged;
        }
        private void QuizBrowser_IsBrowserInitializedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var newValue = e.NewValue as bool?;
            if (newValue == true)
            {

            }
        }
        #region Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // get the main app window
            Window mainWindow = Application.Current.MainWindow;

            //set the child window in the center
            Left = mainWindow.Left + (mainWindow.Width - this.ActualWidth) / 2;
            Top = mainWindow.Top + (mainWindow.Height - this.ActualHeight) / 2;
        }
        #endregion
    }
}
