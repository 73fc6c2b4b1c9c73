/*
 * Implements the app's header toolbar, which switches the page shown in MainApp.mainPanel,
 * highlights the matching tab, applies the library theme's colors and icons, and shows the login
 * button or the user menu. Navigation handlers first call SetTabs, which stores the current page
 * (Children[0]) in a per-tab slot so that returning to a tab can reuse that instance. The
 * ActivedUC string is the shared state: its setter picks the tab highlight and back-button
 * visibility, SetTabs uses it to choose the cache slot, and BtnBack_Click uses it to choose the
 * page to go back to. Closing the reading book, logging in and logging out update MainApp's fields
 * and then raise this control's events.
 */
using Bookworm.UserControls.ListBook;
using Bookworm.UserControls.Book;
using Bookworm.UserControls.ListBookByLib;
using Bookworm.UserControls.ListBookByLib.PopUp;
using Bookworm.UserControls.Library;
using Bookworm.Utils;
using CefSharp;
using CustomEntity.Model;
using Ionic.Zip;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Bookworm.UserControls
{
    /// <summary>
    /// Interaction logic for ucHeaderApp.xaml
    /// </summary>
    public partial class ucHeaderApp : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for FontColor; XAML binds to it through DataContext = this, so changes
        /// must go through the property to raise PropertyChanged.
        /// </summary>
        private string _fontColor;
        /// <summary>
        /// Page instances cached by SetTabs, one slot per tab, so reselecting a tab can show the
        /// same instance again instead of a new one.
        /// </summary>
        private UIElement _ucBookShelf;
        private UIElement _ucListBook;
        private UIElement _ucReader;
        private string _logoImage;
        /// <summary>
        /// Book currently open in the reader; the ReadingBook setter also drives the reading tab's
        /// visibility and label.
        /// </summary>
        private CustomEntity.Book _readingBook;
        /// <summary>
        /// Theme applied by the LibraryTheme setter; the setActive methods treat null the same as
        /// any ToolBarForegroundIcon other than 1, meaning dark #565656 text.
        /// </summary>
        private Theme _libraryTheme;
        /// <summary>
        /// Type name of the page currently in the panel, such as "ucBookShelf"; it selects the tab
        /// highlight, the back target and the SetTabs cache slot.
        /// </summary>
        private string activedUC;
        /// <summary>
        /// One-shot request: while true, the next setActiveBtnLibrary reloads the library theme and
        /// then clears the flag.
        /// </summary>
        public bool flagLoadTheme;
        /// <summary>
        /// Library chooser page, created on the first BtnSelectLib_Click and reused after that.
        /// </summary>
        private UserControls.Library.ucChoseLib uc;

        /// <summary>
        /// Assigning a page name updates the toolbar at once. For example, "ucBookDetail"
        /// highlights the library tab and shows the back button, while "ucBookShelf" highlights the
        /// bookshelf tab and hides it.
        /// </summary>
        public string ActivedUC
        {
            get
            {
                return activedUC;
            }
            set
            {
                activedUC = value;
                // Only these five names are recognised; any other value, including "ucChoseLib",
                // only hides the back button and leaves the tab highlight unchanged.
                switch (activedUC)
                {
                    case "ucListBookDetail":
                        setActiveBtnLibrary();
                        btnBack.Visibility = Visibility.Visible;
                        break;
                    case "ucBookDetail":
                        setActiveBtnLibrary();
                        btnBack.Visibility = Visibility.Visible;
                        break;
                    // The bookshelf is a top-level tab, so it has no back target in BtnBack_Click
                    // and the button is hidden.
                    case "ucBookShelf":
                        setActiveButtonBookShelf();
                        btnBack.Visibility = Visibility.Collapsed;
                        break;
                    case "ucEreader":
                        setActiveReadingBook();
                        btnBack.Visibility = Visibility.Visible;
                        break;
                    case "ucListBook":
                        setActiveBtnLibrary();
                        btnBack.Visibility = Visibility.Collapsed;
                        break;
                    default:
                        btnBack.Visibility = Visibility.Collapsed;
                        break;
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged so bound text colors refresh when the theme switches between
        /// #FFFFFF and #565656.
        /// </summary>
        public string FontColor
        {
            get { return _fontColor; }
            set
            {
                _fontColor = value;
               OnPropertyChanged("FontColor");
            }
        }

        /// <summary>
        /// Applies a theme as soon as it is assigned. The setter reads the theme's fields directly,
        /// so the value must not be null.
        /// </summary>
        public Theme LibraryTheme
        {
            get
            {
                return _libraryTheme;
            }
            set
            {
                _libraryTheme = value;
                // BrushConverter parses a color string such as "#565656" into a SolidColorBrush; a
                // string it cannot parse makes the setter throw before the rest of the theme is
                // applied.
                this.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(_libraryTheme.HomeToolBarBackgroundColor);
               
                // A theme without a logo keeps the current logo, which is the default one set in
                // the constructor unless an earlier theme replaced it.
                if (!String.IsNullOrEmpty(_libraryTheme.LogoImage))
                {
                 LogoImage = _libraryTheme.LogoImage;
                }    
                  
                // A value of 1 selects white text and the "-w" icon set for a dark toolbar. Any
                // other value selects #565656 text and the plain icons.
                if(_libraryTheme.ToolBarForegroundIcon == 1)
                {
                    FontColor = "#FFFFFF";
                    this.imgBack.Source = UtilContants.CreateImageSource("pack://application:,,,/images/headericon/backButton-w.png");
                    this.imgBookShelf.Source = UtilContants.CreateImageSource("pack://application:,,,/images/headericon/giasach-w.png");
                    this.imgLib.Source = UtilContants.CreateImageSource("pack://application:,,,/images/headericon/thuvien-w.png");
                    this.imgBookReading.Source = UtilContants.CreateImageSource("pack://application:,,,/images/headericon/bookreading-w.png");
                    this.imgChoseLib.Source = UtilContants.CreateImageSource("pack://application:,,,/images/headericon/choseLib-w.png");
                    this.imgLogin.Source = UtilContants.CreateImageSource("pack://application:,,,/images/headericon/login-w.png");
                    this.icoClose.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF");
                }
                else
                {
                    FontColor = "#565656";
                    this.imgBack.Source = UtilContants.CreateImageSource("pack://application:,,,/images/backButton.png");
                    this.imgBookShelf.Source = UtilContants.CreateImageSource("pack://application:,,,/images/headericon/giasach.png");
                    this.imgLib.Source = UtilContants.CreateImageSource("pack://application:,,,/images/headericon/thuvien.png");
                    this.imgBookReading.Source = UtilContants.CreateImageSource("pack://application:,,,/images/headericon/bookreading.png");
                    this.imgChoseLib.Source = UtilContants.CreateImageSource("pack://application:,,,/images/choseLib.png");
                    this.imgLogin.Source = UtilContants.CreateImageSource("pack://application:,,,/images/login.png");
                    this.icoClose.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#565656");
                }

            }
        }

        /// <summary>
        /// Raises PropertyChanged so the bound logo image reloads.
        /// </summary>
        public string LogoImage { 
            get { return _logoImage; }
            set {
                _logoImage = value;
              OnPropertyChanged("LogoImage");
            }
        }

        /// <summary>
        /// Host window whose mainPanel, session fields and helpers the handlers use; it must be set
        /// before any button is clicked.
        /// </summary>
        public MainApp MainApp { get; set; }

        /// <summary>
        /// Page to restore when the reading book is closed; CloseReadingBookTab clears it after
        /// restoring it.
        /// </summary>
        public System.Windows.Controls.UserControl PreviousUserControl { get; set; }

        /// <summary>
        /// A null book hides the reading tab. Otherwise the tab is shown with the book name as its
        /// label and tooltip.
        /// </summary>
        public CustomEntity.Book ReadingBook
        {
            get { return _readingBook; }
            set
            {
                _readingBook = value;
                if (_readingBook == null)
                {
                    pnlReadingBook.Visibility = Visibility.Collapsed;
                }
                else
                {
                    pnlReadingBook.Visibility = Visibility.Visible;
                    txtReadingBook.Text = _readingBook.BookName;
                    pnlReadingBook.ToolTip = _readingBook.BookName;
                }
            }
        }

        /// <summary>
        /// Cache slot for the bookshelf page, filled by SetTabs.
        /// </summary>
        public UIElement UCBookShelf { get { return _ucBookShelf; } set { _ucBookShelf = value; } }

        /// <summary>
        /// Cache slot shared by ucListBook, ucBookDetail and ucListBookDetail, so the library tab
        /// returns to whichever of these was shown last.
        /// </summary>
        public UIElement UCListBook { get { return _ucListBook; } set { _ucListBook = value; } }

        /// <summary>
        /// Cache slot for the reader page; CloseReadingBookTab clears it.
        /// </summary>
        public UIElement UCReader { get { return _ucReader; } set { _ucReader = value; } }

        /// <summary>
        /// Raised at the end of CloseReadingBookTab, after the panel has been restored.
        /// </summary>
        public event EventHandler CloseReadingBook;
        public event EventHandler LoginSuccess;
        public event EventHandler LogoutSuccess;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sets DataContext to the control itself so the XAML bindings to FontColor and LogoImage
        /// resolve here. The defaults give dark text and the default logo until a theme is
        /// assigned.
        /// </summary>
        public ucHeaderApp()
        {
            InitializeComponent();
            this.DataContext = this;
            FontColor = "#565656";
            LogoImage = "/images/logoDefault.png";
        }
        /// <summary>
        /// Goes back one fixed step from the current page: list detail to a new ucListBook, book
        /// detail to a new ucListBookDetail(MainApp, 0, ""), and reader to the detail of book
        /// BienChung.DataID. On any other page nothing happens. The pages are new instances, not
        /// the cached ones.
        /// </summary>
        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            switch (activedUC)
            {
                case "ucListBookDetail":
                    this.MainApp.mainPanel.Children.Clear();
                    this.MainApp.mainPanel.Children.Add(new ucListBook(this.MainApp));
                    break;
                case "ucBookDetail":
                    this.MainApp.mainPanel.Children.Clear();
                    this.MainApp.mainPanel.Children.Add(new ListBookByLib.ucListBookDetail(this.MainApp, 0, ""));
                    break;
                case "ucEreader":
                    this.MainApp.mainPanel.Children.Clear();
                    this.MainApp.mainPanel.Children.Add(new ucBookDetail(this.MainApp, BienChung.DataID));
                    break;
            }
        }

        /// <summary>
        /// SetTabs runs first so the page being left is cached before the panel changes.
        /// </summary>
        private void BtnBookShelf_Click(object sender, RoutedEventArgs e)
        {
            SetTabs();
            if (_ucBookShelf != null)
            {
                // The cached shelf is reused, and GetListBook reloads its list so changes made
                // while it was hidden appear. The else branch builds a new shelf instead, without
                // setting ActivedUC.
                this.MainApp.RedirectToPage(this._ucBookShelf);
                ((ucBookShelf)_ucBookShelf).GetListBook();
                this.ActivedUC = "ucBookShelf";
            }
            else
            {
                this.MainApp.mainPanel.Children.Clear();
                this.MainApp.mainPanel.Children.Add(new ucBookShelf(this.MainApp));
            }
        }

        /// <summary>
        /// Resets the header state before telling MainApp to close the book.
        /// </summary>
        public void BtnCloseReadingBook_Click(object sender, RoutedEventArgs e)
        {
            CloseReadingBookTab();

            this.MainApp.closeReadingBook(sender, e);
        }

        /// <summary>
        /// Clears the reading book everywhere it is held: the stored current book,
        /// MainApp.readingBook, ReadingBook (which hides the tab again) and the cached reader. It
        /// then restores the previous page if there is one, calls ShowData if the reader was
        /// showing, and otherwise leaves the current page in place. CloseReadingBook is raised
        /// last.
        /// </summary>
        public void CloseReadingBookTab()
        {
            pnlReadingBook.Visibility = Visibility.Collapsed;
            UtilContants.setCurrentReadingBook(this.MainApp, null);
            MainApp.readingBook = null;
            ReadingBook = null;
            UCReader = null;

            if (PreviousUserControl != null)
            {
                this.MainApp.mainPanel.Children.Clear();
                this.MainApp.mainPanel.Children.Add(this.PreviousUserControl);
                // GetType().Name gives the class name, such as "ucBookShelf", which matches a case
                // in the ActivedUC setter, so the tab highlight follows the restored page.
                this.ActivedUC = PreviousUserControl.GetType().Name;
                this.PreviousUserControl = null;
            }
            else
            {
                // Only when the reader was the visible page does something else need to be shown;
                // any other visible page stays.
                if (this.activedUC == "ucEreader")
                {
                    this.MainApp.ShowData();
                }
            }
            if (CloseReadingBook != null)
            {
                CloseReadingBook(this, new EventArgs());
            }
        }

        /// <summary>
        /// Because UCListBook can hold any of three library pages, setting ActivedUC from its type
        /// name restores that page's highlight and back-button state. For example, a cached
        /// ucBookDetail comes back with the back button shown.
        /// </summary>
        private void BtnLibrary_Click(object sender, RoutedEventArgs e)
        {
            SetTabs();
            if (UCListBook != null)
            {
                this.MainApp.RedirectToPage(this.UCListBook);
                this.ActivedUC = UCListBook.GetType().Name;
            }
            else
            {
                // No library page has been cached yet, so MainApp builds the list itself.
                this.MainApp.RedirectToListBook();
            }
        }

        /// <summary>
        /// ShowDialog returns bool?, so comparing it to true treats both false and null as a
        /// cancelled login.
        /// </summary>
        private void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            ucLoginForm ucLogin = new ucLoginForm();
            if (ucLogin.ShowDialog() == true)
            {
                // Updates the header before LoginSuccess subscribers run, so they see the
                // logged-in state.
                loginSucessCallback();
                if (LoginSuccess != null)
                {
                    LoginSuccess(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Shows the reading book in one of three ways: the cached reader, a new ucEreader for the
        /// book stored in settings, or MainApp.readingBook. Each path that opens a reader first
        /// sets BienChung.DataID and MainApp.currentProCode and currentProName from the book being
        /// shown.
        /// </summary>
        private void BtnReadingBook_Click(object sender, RoutedEventArgs e)
        {
            SetTabs();
            // A cached reader implies ReadingBook is set, because its fields are read here without
            // a null check.
            if (UCReader != null)
            {
                BienChung.DataID = (int)ReadingBook.BookId;
                MainApp.currentProCode = ReadingBook.BookCode;
                MainApp.currentProName = ReadingBook.BookName;
                MainApp.RedirectToPage(UCReader);
                ActivedUC = "ucEreader";
                return;
            }
            // The reading book persisted in the application settings; when none is stored, the
            // click does nothing beyond SetTabs.
            CustomEntity.Book currentReadingBook = Bookworm.Properties.Settings.Default.ReadingBook;
            if (currentReadingBook != null)
            {
                // No live reader exists in MainApp, so a new ucEreader is built after the globals
                // it reads are set.
                if (MainApp.readingBook == null)
                {
                    BienChung.DataID = (int)currentReadingBook.BookId;
                    MainApp.currentProCode = currentReadingBook.BookCode;
                    MainApp.currentProName = currentReadingBook.BookName;
                    this.MainApp.mainPanel.Children.Clear();
                    this.MainApp.mainPanel.Children.Add(new ucEreader(this.MainApp));
                    return;
                }
                this.MainApp.mainPanel.Children.Clear();
                this.MainApp.mainPanel.Children.Add(MainApp.readingBook);
            }
        }

        /// <summary>
        /// Reuses the single chooser page. The highlight is set explicitly because the ActivedUC
        /// setter has no case for "ucChoseLib".
        /// </summary>
        private void BtnSelectLib_Click(object sender, RoutedEventArgs e)
        {
            SetTabs();
            if (uc == null)
            {
                uc = new UserControls.Library.ucChoseLib(MainApp);
            }
            this.setActiveButtonChoseLib();
            this.MainApp.mainPanel.Children.Clear();
            this.MainApp.mainPanel.Children.Add(uc);
            this.ActivedUC = uc.GetType().Name;

        }

        /// <summary>
        /// Hides the login button and user menu when no library is selected; with a library
        /// selected it leaves them as they are.
        /// </summary>
        public void configAfterInitCurrentLib()
        {
            if (MainApp.currentLibrary == null)
            {
                btnLogin.Visibility = Visibility.Collapsed;
                cbxUserMenu.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Sets the login controls from the session. With no library, the library tab, login button
        /// and user menu are all hidden. With a library but an empty user name, only the login
        /// button shows. With a user name, the user menu shows that name.
        /// </summary>
        public void ConfigControlLogin()
        {
            if (MainApp.currentLibrary == null)
            {
                this.btnLibrary.Visibility = Visibility.Collapsed;
                btnLogin.Visibility = Visibility.Collapsed;
                cbxUserMenu.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (string.IsNullOrEmpty(MainApp.LoggedUserName))
                {
                    btnLogin.Visibility = Visibility.Visible;
                    cbxUserMenu.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btnLogin.Visibility = Visibility.Collapsed;
                    hdUserName.Header = MainApp.LoggedUserName;
                    cbxUserMenu.Visibility = Visibility.Visible;
                }

            }
        }

        /// <summary>
        /// Reads MainApp.LoggedUserName, so the name must already be stored when this runs.
        /// </summary>
        public void loginSucessCallback()
        {
            btnLogin.Visibility = Visibility.Collapsed;
            hdUserName.Header = MainApp.LoggedUserName;
            cbxUserMenu.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Clears the in-memory credentials, swaps the user menu for the login button, deletes the
        /// stored account of the current library, then raises LogoutSuccess. MainApp.currentLibrary
        /// must be set because its ID is read.
        /// </summary>
        public void LogoutUser()
        {
            MainApp.LoggedUserID = 0L;
            MainApp.LoggedUserName = string.Empty;
            MainApp.LoggedUserToken = string.Empty;
            cbxUserMenu.Visibility = Visibility.Collapsed;
            btnLogin.Visibility = Visibility.Visible;
            MainApp.dBSqlite.DeleteAccount(MainApp.currentLibrary.ID);
            if (LogoutSuccess != null)
            {
                LogoutSuccess(this, new EventArgs());
            }
        }

        /// <summary>
        /// Shows the borrowed-books list; the tab highlight is left unchanged.
        /// </summary>
        private void MnBookBorrow_Click(object sender, RoutedEventArgs e)
        {
            SetTabs();
            this.MainApp.mainPanel.Children.Clear();
            this.MainApp.mainPanel.Children.Add(new ucBorrowBook(this.MainApp, CustomEntity.Common.UcBookMode.Borrowed));
        }

        /// <summary>
        /// Shows the reserved-books list with every tab shown as inactive, since this page belongs
        /// to no tab.
        /// </summary>
        private void MnBookPlaceHolding_Click(object sender, RoutedEventArgs e)
        {
            SetTabs();
            this.SetAllBtnInActive();
            this.MainApp.mainPanel.Children.Clear();
            this.MainApp.mainPanel.Children.Add(new ucBorrowBook(this.MainApp, CustomEntity.Common.UcBookMode.Reserved));
        }

        private void MnLogOut_Click(object sender, RoutedEventArgs e)
        {
            LogoutUser();
        }

        /// <summary>
        /// Copying the handler to a local means a subscriber removed between the null check and the
        /// call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Shows every tab as inactive. The text colors follow the theme, and the light-text theme
        /// also switches all tab icons to the "-w" set.
        /// </summary>
        private void SetAllBtnInActive()
        {
            this.btnBookShelf.Background = this.FindResource("TransparentBlack") as SolidColorBrush;
            this.pnlReadingBook.Background = this.FindResource("TransparentBlack") as SolidColorBrush;
            this.btnLibrary.Background = this.FindResource("TransparentBlack") as SolidColorBrush;
            this.btnSelectLib.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("Transparent");

          // Null theme or dark-text theme: the text goes dark and the method returns before the
          // icons and txtChoseLib are touched, so they keep their current look.
          if(this._libraryTheme == null || this._libraryTheme.ToolBarForegroundIcon!=1)
            {
                this.txtBookShelf.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#565656");
                this.txtLibName.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#565656");
                this.txtReadingBook.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#565656");
                this.icoClose.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#565656");
                return;
            }    
            this.txtBookShelf.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF");
            this.txtLibName.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF");
            this.txtReadingBook.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF");
            this.icoClose.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF");
            this.txtChoseLib.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF");

            imgBookShelf.Source = UtilContants.CreateImageSource("pack://application:,,,/images/headericon/giasach-w.png");
            imgLib.Source = UtilContants.CreateImageSource("pack://application:,,,/images/headericon/thuvien-w.png");
            imgBookReading.Source = UtilContants.CreateImageSource("pack://application:,,,/images/headericon/bookreading-w.png");
            imgChoseLib.Source = UtilContants.CreateImageSource("pack://application:,,,/images/headericon/choseLib-w.png");
        }

        /// <summary>
        /// Highlights the library tab. With the light-text theme, the active tab gets dark text and
        /// the plain icon while the other tabs stay white. The same pattern appears in the other
        /// setActive methods.
        /// </summary>
        public void setActiveBtnLibrary()
        {
            //Thay ảnh.
            if (flagLoadTheme)
            {
                // The reload runs before the color choice below, which reads _libraryTheme, and
                // the flag is cleared so it runs only once per request.
                UtilContants.GetThemeLibrary(this.MainApp, MainApp.currentLibrary);
                flagLoadTheme = false;
            }

            this.btnBookShelf.Background = this.FindResource("TransparentBlack") as SolidColorBrush;
            this.pnlReadingBook.Background = this.FindResource("TransparentBlack") as SolidColorBrush;
            this.btnLibrary.Background = this.FindResource("TransparentBlackActive") as SolidColorBrush;
            this.btnSelectLib.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("Transparent");

            // In the dark-text branch only text colors change; icons keep what the LibraryTheme
            // setter or a previous call set.
            if (this._libraryTheme == null || this._libraryTheme.ToolBarForegroundIcon != 1)
            {
                this.txtBookShelf.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#565656");
                this.txtLibName.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#565656");
                this.txtReadingBook.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#565656");
                this.icoClose.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#565656");
              return;
            }    
                
             this.txtBookShelf.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF");
             this.txtLibName.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#565656");
             this.txtReadingBook.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF");
             this.icoClose.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF");
             this.txtChoseLib.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF");

            imgBookShelf.Source = UtilContants.CreateImageSource("pack://application:,,,/images/headericon/giasach-w.png");
            imgLib.Source = UtilContants.CreateImageSource("pack://application:,,,/images/headericon/thuvien.png");
            imgBookReading.Source = UtilContants.CreateImageSource("pack://application:,,,/images/headericon/bookreading-w.png");
            imgChoseLib.Source = UtilContants.CreateImageSource("pack://application:,,,/images/headericon/choseLib-w.png");

        }

        /// <summary>
        /// Highlights the bookshelf tab, with the same dark-text-on-active rule for the light-text
        /// theme.
        /// </summary>
        public void setActiveButtonBookShelf()
        {
            this.pnlReadingBook.Background = this.FindResource("TransparentBlack") as SolidColorBrush;
            this.btnBookShelf.Background = this.FindResource("TransparentBlackActive") as SolidColorBrush;
            this.btnLibrary.Background = this.FindResource("TransparentBlack") as SolidColorBrush;
            this.btnSelectLib.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("Transparent");
            if (this._libraryTheme == null || this._libraryTheme.ToolBarForegroundIcon != 1)
            {
                this.txtBookShelf.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#565656");
                this.txtLibName.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#565656");
                this.txtReadingBook.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#565656");
                this.icoClose.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#565656");
                return;
            }
            this.txtBookShelf.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#565656");
            this.txtLibName.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF");
            this.txtReadingBook.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF");
            this.icoClose.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF");
            this.txtChoseLib.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF");

            imgBookShelf.Source = UtilContants.CreateImageSource("pack://application:,,,/images/headericon/giasach.png");
            imgLib.Source = UtilContants.CreateImageSource("pack://application:,,,/images/headericon/thuvien-w.png");
            imgBookReading.Source = UtilContants.CreateImageSource("pack://application:,,,/images/headericon/bookreading-w.png");
            imgChoseLib.Source = UtilContants.CreateImageSource("pack://application:,,,/images/headericon/choseLib-w.png");
        }


        #region Ham set mau nen cho ChoseLib
        /// <summary>
        /// Highlights the library chooser tab; only in the light-text theme do txtChoseLib and its
        /// icon turn dark.
        /// </summary>
        public void setActiveButtonChoseLib()
        {
            this.pnlReadingBook.Background = this.FindResource("TransparentBlack") as SolidColorBrush;
            this.btnBookShelf.Background = this.FindResource("TransparentBlack") as SolidColorBrush;
            this.btnLibrary.Background = this.FindResource("TransparentBlack") as SolidColorBrush;
            this.btnSelectLib.Background = this.FindResource("TransparentBlackActive") as SolidColorBrush;

            if (this._libraryTheme == null || this._libraryTheme.ToolBarForegroundIcon != 1)
            {
                this.txtBookShelf.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#565656");
                this.txtLibName.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#565656");
                this.txtReadingBook.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#565656");
                this.icoClose.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#565656");
                return;
            }
            this.txtBookShelf.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF");
            this.txtLibName.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF");
            this.txtReadingBook.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF");
            this.icoClose.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF");
            this.txtChoseLib.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#565656");
            imgBookShelf.Source = UtilContants.CreateImageSource("pack://application:,,,/images/headericon/giasach-w.png");
            imgLib.Source = UtilContants.CreateImageSource("pack://application:,,,/images/headericon/thuvien-w.png");
            imgBookReading.Source = UtilContants.CreateImageSource("pack://application:,,,/images/headericon/bookreading-w.png");
            imgChoseLib.Source = UtilContants.CreateImageSource("pack://application:,,,/images/choseLib.png");

        }
        #endregion


        /// <summary>
        /// Highlights the reading tab; in the light-text theme its text, close icon and book icon
        /// become the dark variants.
        /// </summary>
        public void setActiveReadingBook()
        {
            this.btnBookShelf.Background = this.FindResource("TransparentBlack") as SolidColorBrush;
            this.pnlReadingBook.Background = this.FindResource("TransparentBlackActive") as SolidColorBrush;
            this.btnLibrary.Background = this.FindResource("TransparentBlack") as SolidColorBrush;
    
            this.btnSelectLib.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("Transparent");

            if(this._libraryTheme == null || this._libraryTheme.ToolBarForegroundIcon!=1)
            {
                this.txtBookShelf.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#565656");
                this.txtLibName.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#565656");
                this.txtReadingBook.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#565656");
                this.icoClose.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#565656");
                return;
            }
            this.txtBookShelf.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF");
            this.txtLibName.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF");
            this.txtReadingBook.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#565656");
            this.icoClose.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#565656");
            this.txtChoseLib.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF");

            imgBookShelf.Source = UtilContants.CreateImageSource("pack://application:,,,/images/headericon/giasach-w.png");
            imgLib.Source = UtilContants.CreateImageSource("pack://application:,,,/images/headericon/thuvien-w.png");
            imgBookReading.Source = UtilContants.CreateImageSource("pack://application:,,,/images/headericon/bookreading.png");
            imgChoseLib.Source = UtilContants.CreateImageSource("pack://application:,,,/images/headericon/choseLib-w.png");

        }

        /// <summary>
        /// Stores the page now in the panel in the cache slot of the active tab. It must run before
        /// the panel is cleared, and for the names below the panel must hold a page at index 0. Any
        /// other name, including null or "ucChoseLib", caches nothing.
        /// </summary>
        public void SetTabs()
        {
            switch (this.ActivedUC)
            {
                case "ucBookShelf":
                    this.UCBookShelf = this.MainApp.mainPanel.Children[0];
                    break;
                case "ucListBook":
                // The three library pages share one slot. For example, leaving ucBookDetail for
                // the bookshelf stores the detail page, which the library tab later shows again.
                case "ucBookDetail":
                case "ucListBookDetail":
                    this.UCListBook = this.MainApp.mainPanel.Children[0];
                    break;
                case "ucEreader":
                    this.UCReader = this.MainApp.mainPanel.Children[0];
                    break;
            }
        }

        //Thu hồi sự kiện
        public void deleteCloseReadingBook()
        {
            // Assigning null to the event field removes every subscriber at once, which is
            // possible only from inside this class.
            CloseReadingBook = null;
        }

        public void deleteLoginSuccess()
        {
            // Removes every LoginSuccess subscriber at once.
            LoginSuccess = null;
        }

        private void ThongTin_Click_1(object sender, RoutedEventArgs e)
        {
            // Opens the thongtin window modally; the header waits until it closes.
            new thongtin().ShowDialog();
        }
    }
}
