/*
 * Shows the content linked to a click in the reader in a popup window, chosen by a numeric type.
 * Type 6 shows an image. Types 2 and 109 rewrite an HTML file into a shared Temp.htm and open it
 * in the browser control, using the same paths as AdditionalContentViewer, so opening either
 * viewer overwrites the other's Temp.htm. Type 110 shows the url argument itself as plain text.
 * ShowData runs from the constructor without a try/catch, so file errors are thrown out to whoever
 * creates the window.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using CustomEntity;
using Bookworm.Utils;


namespace Bookworm.UserControls.Ereader.Popup
{
    /// <summary>
    /// Interaction logic for ClickContentViewer.xaml
    /// </summary>
    public partial class ClickContentViewer : Window
    {
        private string _url = string.Empty;
        private bool _autoStart = false;
        private int _type = 0;
        private string _title = string.Empty;
        /// <summary>
        /// Optional root for the Temp.htm copy; when it is empty, Common.FOLDER_UNZIP plus the
        /// product code is used.
        /// </summary>
        private string _forder = string.Empty;

        #region Constructor
        public ClickContentViewer()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
        }

        /// <summary>
        /// This overload does not set Owner, unlike the parameterless constructor.
        /// </summary>
        public ClickContentViewer(string url, bool autoStart, int type, string title, string forder = "")
        {
            InitializeComponent();
            _url = url;
            _autoStart = autoStart;
            _type = type;
            _title = title;
            _forder = forder;
            ShowData();
        }
        #endregion
        #region Methods

        private void ShowData()
        {

            // Any type other than 6, 2, 109 or 110 leaves every content control as the XAML sets
            // it.
            switch (this._type)
            {
                case 6:
                    imgAdditionalContent.Visibility = Visibility.Visible;
                    imgAdditionalContent.Source = UtilContants.CreateImageSource(this._url);
                    break;
                case 2:
                case 109:
                    string newurl = string.Empty;
                    string str = string.Empty;
                    string strfilecontent = System.IO.File.ReadAllText(_url, System.Text.Encoding.UTF8);
                    // For code "ABC" this gives FOLDER_UNZIP + "ABC\ABC\media\html\Temp.htm"; a
                    // non-empty _forder gives _forder + "\ABC\media\html\Temp.htm".
                    newurl = CustomEntity.Common.FOLDER_UNZIP + MainApp.currentProCode + @"\" + MainApp.currentProCode + @"\" + @"media\html\Temp.htm";
                    if (_forder != "")
                    {
                        newurl = _forder + @"\" + MainApp.currentProCode + @"\" + @"media\html\Temp.htm";
                    }
                    // Removes the backslash added after a folder that already ends in "/", for
                    // example "root/\ABC" becomes "root/ABC".
                    newurl = newurl.Replace(@"/\", "/");

                    if (!System.IO.File.Exists(newurl))
                    {
                        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(newurl));
                    }
                    // Plain text replacement over the whole file, applied in chain order; each
                    // listed extension in the page is renamed to its replacement suffix.
                    str = strfilecontent.Replace(".flv", ".clsbv00").Replace(".mp4", ".clsbv01").Replace(".mpg", ".clsbv02").Replace(".avi", ".clsbv03").Replace(".swf", ".swf").Replace(".mp3", ".clsbs10")
                        .Replace(".wav", ".clsbs11").Replace(".png", ".clsbi20").Replace(".jpg", ".clsbi21");
                    System.IO.File.WriteAllText(newurl, str, System.Text.Encoding.UTF8);
                    wbSample.Visibility = Visibility.Visible;
                    wbSample.Navigate(newurl);
                    break;
                case 110:
                    txtAdditionalContent.Visibility = Visibility.Visible;
                    // For type 110 the url argument holds the text to show, not a location.
                    txtAdditionalContent.Text = _url;
                    break;
            }
        }
        #endregion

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
