/*
 * Screen for choosing a library. On creation it marks itself as the active header screen, fetches
 * the library list from the service, saves it to the local SQLite store and binds it. It then
 * binds the libraries already chosen from that store. Clicking a library saves the choice,
 * switches the current library if it differs, updates the header's login state and goes to the
 * book list. Mouse handlers give the rows a green hover color.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CustomEntity;
using Bookworm.Utils;
using Bookworm.UserControls.ListBook;

namespace Bookworm.UserControls.Library
{
    /// <summary>
    /// Interaction logic for ucChoseLib.xaml
    /// </summary>
    public partial class ucChoseLib : UserControl
    {
        /// <summary>
        /// Tag passed to UtilContants.LogError for every error logged here.
        /// </summary>
        private string TAG = "ucListLibrary";
        #region Constructor
        MainApp mainApp;
        public ucChoseLib(MainApp _mainApp)
        {
            InitializeComponent();
            this.mainApp = _mainApp;
            // The header is told that this screen is active by its class name, "ucChoseLib".
            mainApp.ucHeader.ActivedUC = this.GetType().Name;
            GetLibraries();
            GetLibraryChoose();
        }
        #endregion


        #region Events

        private void DockPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            DockPanel dockPanel = (DockPanel)sender;
            dockPanel.Background = new SolidColorBrush(Colors.White);
        }

        /// <summary>
        /// Choose libraries.
        /// </summary>
        /// <param name="sender">Object sender.</param>
        /// <param name="e">Mouse event.</param>
        private void DockPanel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {

            var element = (FrameworkElement)sender;
            if (element.DataContext is CustomEntity.Library)
            {
                var library = (CustomEntity.Library)element.DataContext;
                // Saves the choice, then reloads the chosen list so the new library shows at once.
                MainApp.dBSqlite.UpdatetLibrariesChoosed(library);
                GetLibraryChoose();
                if (MainApp.currentLibrary == null || (library.ID != MainApp.currentLibrary.ID))
                {
                    if (mainApp.ucHeader.btnLibrary.Visibility == Visibility.Collapsed)
                    {
                        mainApp.ucHeader.btnLibrary.Visibility = Visibility.Visible;
                    }
                    if (mainApp.ucHeader.btnLogin.Visibility == Visibility.Collapsed)
                    {
                        mainApp.ucHeader.btnLogin.Visibility = Visibility.Visible;
                    }
                    UtilContants.setCurrentLibrary(this.mainApp, library);
                    // With no stored token the user menu is hidden and Login shown; with a token
                    // the header's login callback restores the logged-in view.
                    if (string.IsNullOrEmpty(MainApp.LoggedUserToken))
                    {
                        mainApp.ucHeader.cbxUserMenu.Visibility = Visibility.Hidden;
                        mainApp.ucHeader.btnLogin.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        mainApp.ucHeader.loginSucessCallback();
                    }
                    // Set so the header loads the theme of the new library.
                    mainApp.ucHeader.flagLoadTheme = true;
                }
                mainApp.RedirectToListBook();
            }

        }
        private void DockPanelLib_MouseEnter(object sender, MouseEventArgs e)
        {
            DockPanel dockPanel = (DockPanel)sender;
            dockPanel.Background = new SolidColorBrush(Color.FromRgb(202, 228, 205));
        }
        #endregion

        #region Methods

        /// <summary>
        /// Get libraries to server.
        /// </summary>
        private void GetLibraries()
        {
            try
            {
                var libraries = GetLibrariesFromService();
                InsertLibraryFromService(libraries);

                // An empty result leaves the list with its earlier items, or with none.
                if (libraries.Library.Count > 0)
                {
                    lvLibraries.ItemsSource = libraries.Library;
                }

            }
            catch (Exception ex)
            {
                UtilContants.LogError(TAG, ex.Message, true);
            }
        }
        public LibraryResult GetLibrariesFromService()
        {
            // The MainApp.haveIP flag is set to 2 before every directory request.
            MainApp.haveIP = 2;
            return UtilContants.GetDataFromServices<LibraryResult>(Properties.Settings.Default.LibraryDirectoryUrl, Common.RequestMethod.GET);
        }

        /// <summary>
        /// Get libraries data chose.
        /// </summary>
        private void GetLibraryChoose()
        {
            lvLibraryCurrent.ItemsSource = MainApp.dBSqlite.GetLibraries();
        }
        private void InsertLibraryFromService(LibraryResult libraryResult)
        {
            try
            {
                // Insert Library.
                MainApp.dBSqlite.InsertLibraries(libraryResult);
            }
            catch (Exception ex)
            {
                UtilContants.LogError(TAG, ex.Message, true);
            }
        }
        /// <summary>
        /// Removes the library by ID from the local store and reloads the chosen list; errors are
        /// logged without the third argument used elsewhere.
        /// </summary>
        private void BtnDeleteLib_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = (Button)sender;
                if (button.DataContext is CustomEntity.Library)
                {
                    var library = (CustomEntity.Library)button.DataContext;
                    MainApp.dBSqlite.DeleteLib(library.ID);
                    GetLibraryChoose();
                }
            }
            catch (Exception ex)
            {
                UtilContants.LogError(TAG, ex.Message);
            }


        }
        private void StackPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            StackPanel stackPanel = (StackPanel)sender;
            stackPanel.Background = new SolidColorBrush(Color.FromRgb(202, 228, 205));

        }

        private void StackPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            StackPanel stackPanel = (StackPanel)sender;
            stackPanel.Background = new SolidColorBrush(Colors.White);

        }
        #endregion



    }

}
