/*
 * Login dialog for the current library: it sends the typed account name and password to the
 * library's loginrs endpoint and, on the code LG01, stores the returned user id, name and token in
 * MainApp's static fields and saves the account through MainApp.dBSqlite.InsertAccount under the
 * library's ID. Both the login button and the Enter key go through loginUser. After a successful
 * login the window closes with DialogResult true and raises LoginSuccess once. Toolbar colors come
 * from the saved theme through the LibraryTheme setter.
 */
using Bookworm.AppCode;
using Bookworm.Utils;
using static CustomEntity.Common;
using CustomEntity.Model;
using Ionic.Zip;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Bookworm.UserControls.ListBookByLib.PopUp
{
    /// <summary>
    /// Interaction logic for ucLoginForm.xaml
    /// </summary>
    public partial class ucLoginForm : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged
    {
        private string TAG = "ucLoginForm";

        public ucLoginForm()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            // Puts the caret in the account box so the user can type straight away.
            txtAccount.Focus();


            DataContext = this;
            LibraryTheme = Properties.Settings.Default.CurrentTheme;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }

        private void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            loginUser();
        }

        private void loginUser()
        {
            try
            {
                string UserName = txtAccount.Text;
                string UserPass = txtPassword.Password;
                // An empty name or password stops here with a message and no request is sent.
                if (string.IsNullOrEmpty(UserName) || string.IsNullOrEmpty(UserPass))
                {
                    System.Windows.MessageBox.Show(Application.Current.MainWindow, "Vui lòng nhập đủ Tên đăng nhập và mật khẩu", "Thông báo");
                }
                else
                {
                    // Each value is escaped as a path segment, so a password such as a/b travels
                    // as a%2Fb instead of adding an extra segment.
                    var result = UtilContants.GetDataFromServices<AccountResult>($"{MainApp.currentLibrary.Domain}/loginrs/{Uri.EscapeDataString(UserName)}/{Uri.EscapeDataString(UserPass)}", RequestMethod.GET, "");
                    // LG01 is the only code treated as success; a null result or Account throws
                    // here and ends in the catch below.
                    if (result.Account.Message.VMCode.Equals("LG01"))
                    {
                        MainApp.LoggedUserID = result.Account.UserID;
                        MainApp.LoggedUserName = result.Account.UserName;
                        MainApp.LoggedUserToken = result.Account.Token;
                        MainApp.UserPassword = UserPass;
                        // IsChecked is a nullable bool; null counts as not staying logged in.
                        MainApp.IsKeepLoggedIn = chkRememberLogIn.IsChecked != null ? (bool)chkRememberLogIn.IsChecked : false;

                        // The password is kept in the saved record only when the user chose to
                        // stay logged in, and KeepLoggedIn mirrors that choice as 1 or 0.
                        result.Account.UserPassword = MainApp.IsKeepLoggedIn ? UserPass : null;
                        result.Account.KeepLoggedIn = chkRememberLogIn.IsChecked == true ? 1 : 0;
                        MainApp.dBSqlite.InsertAccount(result.Account, MainApp.currentLibrary.ID);
                        // Setting DialogResult needs a window opened with ShowDialog; otherwise
                        // WPF throws and the catch logs it before LoginSuccess is raised.
                        Window.GetWindow(this).DialogResult = true;
                        Window.GetWindow(this).Close();

                        // The event fires after the window has closed and is then cleared, so each
                        // handler runs at most once for this instance.
                        if (LoginSuccess != null)
                        {
                            LoginSuccess(this, new EventArgs());
                            LoginSuccess = null;
                        }
                    }
                    else
                    {
                        // Any other code shows the server's own message text and leaves the window
                        // open.
                        System.Windows.MessageBox.Show(Application.Current.MainWindow, result.Account.Message.MessageContent, "Thông báo");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is only logged under TAG; the window stays open for another try.
                UtilContants.LogError(TAG, ex.Message, true);
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private string _backgroundToolbarColor;

        public string BackgroundToolbarColor
        {
            get
            {
                return _backgroundToolbarColor;
            }
            set
            {
                _backgroundToolbarColor = value;
                OnPropertyChanged("BackgroundToolbarColor");
            }
        }

        private string _fontColorToolbar;
        public string FontColorToolbar
        {
            get
            {
                return _fontColorToolbar;
            }
            set
            {
                _fontColorToolbar = value;
                OnPropertyChanged("FontColorToolbar");
            }
        }

        private Theme _libraryTheme;

        public Theme LibraryTheme
        {
            get
            {
                return _libraryTheme;
            }
            set
            {
                _libraryTheme = value;

                // A null theme or a ToolBarForegroundIcon other than 1 gives the fixed light
                // background with grey text; 1 gives the theme's home toolbar color with white
                // text.
                if (_libraryTheme == null || _libraryTheme.ToolBarForegroundIcon != 1)
                {
                    BackgroundToolbarColor = "#CAE4CD";
                    FontColorToolbar = "#565656";
                }
                else
                {
                    BackgroundToolbarColor = _libraryTheme.HomeToolBarBackgroundColor;
                    FontColorToolbar = "#FFFFFF";
                }
            }
        }

        /// <summary>
        /// Releasing Enter anywhere in the window logs in, the same as pressing the login button.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                loginUser();
            }
        }

        /// <summary>
        /// Raised after a successful login; the handler list is emptied after the first raise.
        /// </summary>
        public event EventHandler LoginSuccess;
    }
}
