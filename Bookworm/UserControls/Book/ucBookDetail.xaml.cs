/*
 * Shows the detail page for one library e-book and drives borrowing, holds, returns, renewals,
 * downloads and comments for it through the current library's web service. LoadDataBookDetail
 * fetches the product into currentBookData and the bindable properties, which reach the XAML
 * through DataContext = this. ConfigButtonControl, LoadStatusButton and ActionConfigButtonControl
 * turn the server's borrow status into the visible action buttons. Borrow, renew and download
 * share one recovery path: when the server answers LG02, the stored credentials are sent to
 * /loginrs/, the new token is saved and the action is retried. Downloads share the static
 * MainApp.ListCacheDownloadBook queue: only its first entry is downloading, and the completion and
 * timeout handlers remove that head and start the next.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Bookworm.AppCode;
using Bookworm.Properties;
using Bookworm.Utils;
using CustomEntity;
using static CustomEntity.Common;
using CustomEntity.Model;
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bookworm.UserControls.ListBookByLib;
using Bookworm.UserControls.Library;
using Bookworm.UserControls.ListBook;
using Bookworm.UserControls.ListBookByLib.PopUp;
using System.IO;

namespace Bookworm.UserControls.Book
{
    /// <summary>
    /// Interaction logic for ucBookDetail.xaml
    /// </summary>
    public partial class ucBookDetail : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Id of the product on display. It is set by the constructors and replaced by
        /// Card_PreviewMouseDown when a recommended card is clicked, and it is put into every
        /// service URL, so changing it redirects all later requests to the new product.
        /// </summary>
        private int _productID;
        private MainApp _mainApp;
        /// <summary>
        /// Device key from AppUtils.getUniqueKey, assigned only in Init. It is used as a path
        /// segment in the borrow, check and download URLs.
        /// </summary>
        private String _uniqueNameDevice;
        /// <summary>
        /// Parsed from the product's EdataQuota in LoadDataBookDetail. A value that is not an
        /// integer makes int.Parse throw, which LoadDataBookDetail's catch logs, and the steps
        /// after it in that method are then skipped.
        /// </summary>
        private int _productQuantity;
        /// <summary>
        /// Page this detail was opened from, set only by the three-argument constructor.
        /// UcHeader_BtnBack_OnClick checks its type to decide where to go back.
        /// </summary>
        private UserControl _parentForm;
        /// <summary>
        /// Tag passed to every UtilContants.LogError call in this control.
        /// </summary>
        String TAG = "ucBookDetail";
        private string _progressColor;
        private string _productCover;
        private string _productTitle;
        private string _author;
        private string _categoryName;
        private string _categoryType;
        private string _publisherName;
        private string _nameAuthorTutor;
        private string _kyHieu;
        private string _ngayBanHanh;
        private string _ngayHieuLuc;
        private string _coQuanBanHanh;
        private string _publisher;
        private string _location;
        private string _pagesize;
        private string _productTime;
        private string _activeButtonBackground;
        /// <summary>
        /// Button that setActiveButton last highlighted. The next call with isUnactiveCurrent true
        /// gives it the inactive brushes again.
        /// </summary>
        Button ActiveButton;
        /// <summary>
        /// Last product returned by LoadDataBookDetail, and null until a load succeeds. The open,
        /// return, download, save and see-all handlers read it, and the same object is what gets
        /// queued for download.
        /// </summary>
        ProductDetail currentBookData;
        /// <summary>
        /// Renew-alert value copied from the group policy in LoadUserPolicy.
        /// </summary>
        private int renewAlert;
        /// <summary>
        /// Each bindable property below stores its value and raises PropertyChanged with its own
        /// name. The string must match the property name exactly, or the XAML binding against
        /// DataContext = this will not refresh.
        /// </summary>
        public string ActiveButtonBackground
        {
            get { return _activeButtonBackground; }
            set
            {
                _activeButtonBackground = value;
                OnPropertyChanged("ActiveButtonBackground");
            }
        }
        public string Author
        {
            get { return _author; }
            set
            {
                _author = value;
                OnPropertyChanged("Author");
            }
        }
        public string NameAuthorTutor
        {
            get { return _nameAuthorTutor; }
            set
            {
                _nameAuthorTutor = value;
                OnPropertyChanged("NameAuthorTutor");
            }
        }
        public string KyHieu
        {
            get { return _kyHieu; }
            set
            {
                _kyHieu = value;
                OnPropertyChanged("KyHieu");
            }
        }
        public string NgayBanHanh
        {
            get { return _ngayBanHanh; }
            set
            {
                _ngayBanHanh = value;
                OnPropertyChanged("NgayBanHanh");
            }
        }
        public string NgayHieuLuc
        {
            get { return _ngayHieuLuc; }
            set
            {
                _ngayHieuLuc = value;
                OnPropertyChanged("NgayHieuLuc");
            }
        }
        public string CoQuanBanHanh
        {
            get { return _coQuanBanHanh; }
            set
            {
                _coQuanBanHanh = value;
                OnPropertyChanged("CoQuanBanHanh");
            }
        }
        public string Publisher
        {
            get { return _publisher; }
            set
            {
                _publisher = value;
                OnPropertyChanged("Publisher");
            }
        }
        public string Location
        {
            get { return _location; }
            set
            {
                _location = value;
                OnPropertyChanged("Location");
            }
        }
        public string PageSize
        {
            get { return _pagesize; }
            set
            {
                _pagesize = value;
                OnPropertyChanged("PageSize");
            }
        }
        public string CategoryName
        {
            get { return _categoryName; }
            set
            {
                _categoryName = value;
                OnPropertyChanged("CategoryName");
            }
        }
        public string CategoryType
        {
            get { return _categoryType; }
            set
            {
                _categoryType = value;
                OnPropertyChanged("CategoryType");
            }
        }
        public string ProductCover
        {
            get { return _productCover; }
            set
            {
                _productCover = value;
                OnPropertyChanged("ProductCover");
            }
        }
        public string ProductTime
        {
            get { return _productTime; }
            set
            {
                _productTime = value;
                OnPropertyChanged("ProductTime");
            }
        }
        public string ProductTitle
        {
            get { return _productTitle; }
            set
            {
                _productTitle = value;
                OnPropertyChanged("ProductTitle");
            }
        }
        public string ProgressColor
        {
            get { return _progressColor; }
            set
            {
                _progressColor = value;
                OnPropertyChanged("ProgressColor");
            }
        }
        public string PublisherName
        {
            get { return _publisherName; }
            set
            {
                _publisherName = value;
                OnPropertyChanged("PublisherName");
            }
        }
        /// <summary>
        /// One download worker per control instance. Init attaches its events, and CallDownload
        /// refills its Files list and settings before each Start.
        /// </summary>
        DownloadBackgroundWorker downloadbg = new DownloadBackgroundWorker();

        /// <summary>
        /// Lighter constructor: it does not set DataContext, subscribe to header events or call
        /// Init. No data is loaded, no download events are wired and _uniqueNameDevice stays unset.
        /// </summary>
        public ucBookDetail(MainApp mainApp)
        {
            _mainApp = mainApp;
            InitializeComponent();
        }

        /// <summary>
        /// Full constructor for navigation from a list or shelf page. BienChung.DataID is set
        /// before InitializeComponent. The header's deleteLoginSuccess runs before this control
        /// subscribes its own login and logout handlers. DataContext is assigned before Init, so
        /// the property setters called while loading already update bound controls.
        /// </summary>
        public ucBookDetail(MainApp mainApp, int productID, UserControl parentForm)
        {
            BienChung.DataID = productID;
            InitializeComponent();
            _mainApp = mainApp;
            if (_mainApp.ucHeader != null)
            {
                _mainApp.ucHeader.deleteLoginSuccess();
            }
            _productID = productID;
            _parentForm = parentForm;
            _mainApp.ucHeader.LoginSuccess += UcHeader_LoginSuccess;
            _mainApp.ucHeader.LogoutSuccess += UcHeader_LogoutSuccess;
            // Records this control's type name on the header as the active page.
            _mainApp.ucHeader.ActivedUC = GetType().Name;

            // The comment panel is shown only when a login token exists.
            if (!string.IsNullOrEmpty(MainApp.LoggedUserToken))
            {
                pnlComment.Visibility = Visibility.Visible;
            }
            DataContext = this;
            Init();
        }
        /// <summary>
        /// Same setup as the three-argument constructor, except that BienChung.DataID and
        /// _parentForm are not set. With no parent, UcHeader_BtnBack_OnClick matches none of its
        /// branches.
        /// </summary>
        public ucBookDetail(MainApp mainApp, int productID)
        {
            InitializeComponent();
            _mainApp = mainApp;
            if (_mainApp.ucHeader != null)
            {
                _mainApp.ucHeader.deleteLoginSuccess();
            }
            _productID = productID;
            _mainApp.ucHeader.LoginSuccess += UcHeader_LoginSuccess;
            _mainApp.ucHeader.LogoutSuccess += UcHeader_LogoutSuccess;
            _mainApp.ucHeader.ActivedUC = GetType().Name;
            if (!string.IsNullOrEmpty(MainApp.LoggedUserToken))
            {
                pnlComment.Visibility = Visibility.Visible;
            }
            DataContext = this;
            Init();
        }

        /// <summary>
        /// Chooses the action buttons from the borrow-date response. Every button is hidden first,
        /// so only the ones chosen here end up visible. With VMCode BD01 and Status false or null,
        /// the book is treated as not borrowed: Borrow is shown and highlighted, and then Cancel or
        /// Order is shown. With Status true, the local SQLite record decides between Download and
        /// Open, Return is shown, and Renew appears only when the history request returns entries.
        /// Any other VMCode leaves only Borrow.
        /// </summary>
        public void ActionConfigButtonControl(GetBorrowsDateResult getBorrowsDateResult, String checkReader)
        {
            this.hideAllButton();
            if (getBorrowsDateResult.BorrowsDateResult.ValidateMessage.VMCode.Equals("BD01"))
            {
                // Status is a nullable bool, so both false and a missing value take the
                // not-borrowed path.
                if (getBorrowsDateResult.BorrowsDateResult.Status == false || !getBorrowsDateResult.BorrowsDateResult.Status.HasValue)
                {
                    btnBorrow.Visibility = Visibility.Visible;
                    setActiveButton(btnBorrow, true);
                    // Fetches the user's place holdings. If _productID is among the held books,
                    // Cancel is shown; otherwise Order is shown, including when the response or
                    // its list is missing.
                    ViewPlaceHoldingResult viewPlaceHoldingResult = Bookworm.Utils.UtilContants.GetDataFromServices<ViewPlaceHoldingResult>(MainApp.currentLibrary.Domain + "/cbs/products/get.json/GetPlaceHolding/" + MainApp.LoggedUserToken, RequestMethod.GET, "");
                    PlaceHolding placeHolding = viewPlaceHoldingResult != null ? viewPlaceHoldingResult.PlaceHoldingResult : null;
                    (placeHolding != null && placeHolding.Books != null && placeHolding.Books.Exists(x => x.BookId == _productID) ? btnCancel : btnOrder).Visibility = Visibility.Visible;
                }
                else
                {
                    // Stores the local record in the shared BienChung.Book. A missing record or
                    // IsDownload false counts as not downloaded yet, so Download keeps the plain
                    // label and gets the highlight.
                    BienChung.Book = MainApp.dBSqlite.GetBook(_productID);
                    btnDownload.Visibility = Visibility.Visible;
                    if (BienChung.Book == null || BienChung.Book.IsDownload == false)
                    {
                        setTextBtnRedownload(false);
                        setActiveButton(btnDownload, true);
                        btnOpenBook.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        btnOpenBook.Visibility = Visibility.Visible;
                        setActiveButton(btnOpenBook, true);
                        setTextBtnRedownload(true);

                    }
                    btnPay.Visibility = Visibility.Visible;
                    // checkReader is the GetHistory URL built in ConfigButtonControl. Renew is
                    // shown only when that list has at least one entry.
                    GetViewHistoryResult history_libraryResults = Bookworm.Utils.UtilContants.GetDataFromServices<GetViewHistoryResult>(checkReader, RequestMethod.GET, "");
                    if (history_libraryResults != null && history_libraryResults.ViewHistoryResult.HistoryList != null && history_libraryResults.ViewHistoryResult.HistoryList.Count > 0)
                    {
                        btnRenew.Visibility = Visibility.Visible;
                    }
                }
            }
            else
            {
                btnBorrow.Visibility = Visibility.Visible;
                setActiveButton(btnBorrow, true);
                btnOpenBook.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Sends the borrow request and refreshes the buttons in every case. The URL is the domain,
        /// then /cbs/User/Payment/, then token/productID/device/DonViID/libraryID. For example,
        /// token T, product 5, device K, unit 2 and library 3 give .../cbs/User/Payment/T/5/K/2/3.
        /// Only VMCode MS01 stores the local record; any other answer shows the server's message,
        /// or empty text when the response is missing.
        /// </summary>
        private void borrowBook()
        {
            string url = string.Format("{0}{1}{2}/{3}/{4}/{5}/{6}", MainApp.currentLibrary.Domain.ToString(), "/cbs/User/Payment/", MainApp.LoggedUserToken, _productID, _uniqueNameDevice, MainApp.currentLibrary.DonViID, MainApp.currentLibrary.ID);
            BookBorrowsServiceResult bookBorrowService = Bookworm.Utils.UtilContants.GetDataFromServices<BookBorrowsServiceResult>(url, RequestMethod.GET, "");
            if (bookBorrowService == null || bookBorrowService.BookBorrowsResult == null || !bookBorrowService.BookBorrowsResult.VMCode.Equals("MS01"))
            {
                MessageBox.Show(Application.Current.MainWindow, bookBorrowService?.BookBorrowsResult?.Message ?? string.Empty);
            }
            else
            {
                saveBookAfterBorrow();
            }
            ConfigButtonControl();
        }

        /// <summary>
        /// Runs after a login from the borrow dialog. The header is updated through
        /// loginSucessCallback first, then the borrow is sent with the new token.
        /// </summary>
        private void BorrowBookAfterSuccess(Object sender, EventArgs e)
        {
            _mainApp.ucHeader.loginSucessCallback();
            borrowBook();
        }

        /// <summary>
        /// Borrow button with three outcomes. With no token, a modal login form opens and the
        /// borrow continues only from its LoginSuccess event. MS01 saves the local record and
        /// refreshes the buttons. LG02 leads to an automatic or confirmed re-login. The retry goes
        /// through borrowBook rather than back through this handler, so one borrow attempt follows
        /// each re-login.
        /// </summary>
        private void BtnBorrow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(MainApp.LoggedUserToken))
                {
                    ucLoginForm loginForm = new ucLoginForm();
                    loginForm.LoginSuccess += BorrowBookAfterSuccess;
                    loginForm.ShowDialog();
                }
                else
                {
                    string url = string.Format("{0}{1}{2}/{3}/{4}/{5}/{6}", MainApp.currentLibrary.Domain.ToString(), "/cbs/User/Payment/", MainApp.LoggedUserToken, _productID, _uniqueNameDevice, MainApp.currentLibrary.DonViID, MainApp.currentLibrary.ID);
                    BookBorrowsServiceResult bookBorrowService = Bookworm.Utils.UtilContants.GetDataFromServices<BookBorrowsServiceResult>(url, RequestMethod.GET, "");
                    if (bookBorrowService != null && bookBorrowService.BookBorrowsResult != null && bookBorrowService.BookBorrowsResult.VMCode.Equals("MS01"))
                    {
                        saveBookAfterBorrow();
                        ConfigButtonControl();
                    }
                    else if (bookBorrowService == null || bookBorrowService.BookBorrowsResult == null || !bookBorrowService.BookBorrowsResult.VMCode.Equals("LG02"))
                    {
                        MessageBox.Show(Application.Current.MainWindow, bookBorrowService.BookBorrowsResult.Message, "Thông báo");
                    }
                    else if (MainApp.IsKeepLoggedIn || Bookworm.Utils.UtilContants.ShowMessage(bookBorrowService.BookBorrowsResult.Message, "Đăng nhập lại", "Hủy bỏ"))
                    {
                        // EscapeDataString keeps characters such as '/' or spaces in the name or
                        // password from splitting the URL path into extra segments.
                        url = string.Format("{0}{1}{2}/{3}", MainApp.currentLibrary.Domain.ToString(), "/loginrs/", Uri.EscapeDataString(MainApp.LoggedUserName), Uri.EscapeDataString(MainApp.UserPassword));
                        AccountResult result = Bookworm.Utils.UtilContants.GetDataFromServices<AccountResult>(url, RequestMethod.GET, "");
                        if (!result.Account.Message.VMCode.Equals("LG01"))
                        {
                            MessageBox.Show(Application.Current.MainWindow, result.Account.Message.MessageContent, "Thông báo");
                        }
                        else
                        {
                            // The new token is written both to SQLite and to
                            // MainApp.LoggedUserToken, because borrowBook reads the static value
                            // when it builds its URL.
                            MainApp.dBSqlite.UpdateUserToken(result.Account.UserID, result.Account.Token);
                            MainApp.LoggedUserToken = result.Account.Token;
                            borrowBook();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Bookworm.Utils.UtilContants.LogError(TAG, ex.Message, true);
            }
        }
        /// <summary>
        /// Builds the local borrow record from currentBookData and the current library and inserts
        /// it as a one-element list. RemainDate comes from a separate borrow-date request made in
        /// GetRemainDateData. A null currentBookData throws here, and the exception goes to the
        /// caller's handling.
        /// </summary>
        private void saveBookAfterBorrow()
        {
            var book = new CustomEntity.Book()
            {
                BookId = currentBookData.ID,
                BookName = currentBookData.ProductTitle,
                BookCode = currentBookData.ProductCode,
                BookCover = currentBookData.ProductCover,
                Author = currentBookData.Author,
                LibraryId = MainApp.currentLibrary.ID,
                LibraryDomain = MainApp.currentLibrary.Domain,
                LibraryName = MainApp.currentLibrary.Name,
                UserName = MainApp.LoggedUserName,
                DonViId = MainApp.currentLibrary.DonViID,
                WithImage = "170",
                HeightImage = "228",
                RemainDate = GetRemainDateData(),
            };
            var books = new List<CustomEntity.Book>();
            books.Add(book);
            MainApp.dBSqlite.InsertBooks(books);
        }

        /// <summary>
        /// Cancels the user's hold on this product; nothing happens without a token. Any non-null
        /// result counts as handled. The buttons are refreshed before the modal message, so the
        /// dialog already sits over the updated state.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(MainApp.LoggedUserToken))
                {
                    string url = string.Format("{0}{1}{2}/{3}/{4}", MainApp.currentLibrary.Domain.ToString(), "/cbs/products/CancelPlaceHold/", MainApp.LoggedUserToken, _productID, MainApp.currentLibrary.DonViID);
                    CancelPlacingHoldServiceResult cancelPlacingHoldServiceResult = Bookworm.Utils.UtilContants.GetDataFromServices<CancelPlacingHoldServiceResult>(url, RequestMethod.GET, "");
                    if (cancelPlacingHoldServiceResult != null && cancelPlacingHoldServiceResult.CancelPlacingHoldResult != null)
                    {
                        ConfigButtonControl();
                        MessageBox.Show(Application.Current.MainWindow, cancelPlacingHoldServiceResult.CancelPlacingHoldResult.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Bookworm.Utils.UtilContants.LogError(TAG, ex.Message, true);
            }
        }

        /// <summary>
        /// Posts a comment. Without a token it shows a message and stops, and an empty text box
        /// does nothing.
        /// </summary>
        private void BtnComment_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(MainApp.LoggedUserToken))
                {
                    MessageBox.Show("Vui lòng đăng nhập trước khi bình luận");
                    return;
                }

                if (!string.IsNullOrEmpty(txtComment.Text))
                {
                    var urlPostComment = string.Format("{0}{1}", MainApp.currentLibrary.Domain, "/InsertEdataComment");
                    // JSON body sent to InsertEdataComment: the product id as EDATA_FILE_ID, the
                    // logged-in user id, the fixed title "edata" and the text.
                    dynamic data = new JObject();
                    data.EDATA_FILE_ID = _productID;
                    data.PATRON_ID = MainApp.LoggedUserID;
                    data.TITLE = "edata";
                    data.CONTENT = txtComment.Text;
                    ServiceResult result = UtilContants.GetDataFromServices<ServiceResult>(urlPostComment, RequestMethod.POST, JsonConvert.SerializeObject(data));
                    // Only EC02 counts as success. The form is then hidden and the list reloads in
                    // the background. On failure the form stays open with the text kept, so the
                    // user can send it again.
                    if (result != null && result.VMCode.Equals("EC02"))
                    {
                        SnbResult.IsActive = true;
                        frmCmt.Visibility = Visibility.Collapsed;
                        snbMessage.Content = "Gửi bình luận thành công";
                        GetCommentBook(_productID);
                    }
                    else
                    {
                        SnbResult.IsActive = true;
                        snbMessage.Content = "Gửi bình luận không thành công";
                    }
                }

            }
            catch (Exception ex)
            {
                Bookworm.Utils.UtilContants.LogError(TAG, ex.Message, true);
            }
        }

        /// <summary>
        /// Disables every action button so nothing else starts while the check and queueing run,
        /// then shows the preparing status. DownloadProcess runs on the UI thread, so these Invoke
        /// calls execute directly.
        /// </summary>
        private void BtnDownload_Click(object sender, RoutedEventArgs e)
        {
            btnDownload.Dispatcher.Invoke(() =>
            {
                disableAllButton();
            });
            txtDownloadStatus.Dispatcher.Invoke(() => txtDownloadStatus.Visibility = Visibility.Visible);
            txtDownloadStatus.Dispatcher.Invoke(() => txtDownloadStatus.Text = "Đang chuẩn bị file");
            DownloadProcess();
        }

        /// <summary>
        /// Opens the downloaded book in the reader. The current code and title are stored in
        /// MainApp statics, the main panel is cleared and the new ucEreader is added. In between,
        /// the book becomes the current reading book and an existing bookshelf refreshes its
        /// reading entry. Errors are shown to the user instead of being logged.
        /// </summary>
        private void BtnOpenBook_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (currentBookData != null)
                {
                    ProductDetail product = currentBookData;
                    MainApp.currentProCode = product.ProductCode;
                    MainApp.currentProName = product.ProductTitle;

                    ucEreader ereader = new ucEreader(_mainApp);
                    _mainApp.mainPanel.Children.Clear();

                    var book = new CustomEntity.Book()
                    {
                        BookId = product.ID,
                        BookCode = product.ProductCode,
                        BookName = product.ProductTitle,
                        BookCover = product.ProductCover,
                        LibraryName = MainApp.currentLibrary.Name,
                        UserName = MainApp.LoggedUserName,
                        LibraryDomain = MainApp.currentLibrary.Domain,
                        LibraryId = MainApp.currentLibrary.ID
                    };

                    // The reading-book record carries only identity and library fields; author and
                    // remaining days are not filled in here.
                    UtilContants.setCurrentReadingBook(_mainApp, book);

                    if (_mainApp.ucHeader.UCBookShelf != null)
                    {
                        ((ucBookShelf)_mainApp.ucHeader.UCBookShelf).GetReadingBook();
                    }

                    _mainApp.mainPanel.Children.Add(ereader);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Application.Current.MainWindow, "Có lỗi xảy ra: (" + ex.Message + ")", "Thông báo");
            }
        }

        /// <summary>
        /// Places a hold on the product, following the same pattern as BtnCancel_Click. Any
        /// non-null result refreshes the buttons and then shows the server message.
        /// </summary>
        private void BtnOrder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(MainApp.LoggedUserToken))
                {
                    string url = string.Format("{0}{1}{2}/{3}/{4}", MainApp.currentLibrary.Domain.ToString(), "/cbs/products/BookPlaceHold/", MainApp.LoggedUserToken, _productID, MainApp.currentLibrary.DonViID);
                    BookPlacingHoldServiceResult bookPlacingHoldServiceResult = Bookworm.Utils.UtilContants.GetDataFromServices<BookPlacingHoldServiceResult>(url, RequestMethod.GET, "");
                    if (bookPlacingHoldServiceResult != null && bookPlacingHoldServiceResult.BookPlacingHoldResult != null)
                    {
                        ConfigButtonControl();
                        MessageBox.Show(Application.Current.MainWindow, bookPlacingHoldServiceResult.BookPlacingHoldResult.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Bookworm.Utils.UtilContants.LogError(TAG, ex.Message, true);
            }
        }

        /// <summary>
        /// Only sets the worker flag. Downloadbg_IsPausedChanged swaps the pause and resume buttons
        /// when the worker reports the change.
        /// </summary>
        private void BtnPaused_Click(object sender, RoutedEventArgs e)
        {
            downloadbg.IsPaused = true;
        }

        /// <summary>
        /// Returns the book after an OK/Cancel confirmation. Local cleanup comes first: the borrow
        /// record is deleted from SQLite, the reading-book setting is cleared if it points at this
        /// product code, and the unzip folder is deleted. Then the return is sent to the server.
        /// The local steps run whatever the server later answers.
        /// </summary>
        private void BtnPay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBox.Show(Application.Current.MainWindow, "Bạn có chắc chắn muốn trả sách?", "Xác nhận", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                {
                    return;
                }

                if (currentBookData != null)
                {
                    ProductDetail product = currentBookData;
                    MainApp.dBSqlite.DeleteBorrowBook(product.ProductCode);
                    string findFilePath = String.Format("{0}{1}", FOLDER_UNZIP, product.ProductCode);
                    if (Settings.Default.ReadingBook != null && Settings.Default.ReadingBook.BookCode.Equals(product.ProductCode))
                    {
                        UtilContants.setCurrentReadingBook(_mainApp, null);
                    }
                    // Errors while deleting the folder are ignored, so a locked file does not stop
                    // the server return that follows.
                    try
                    {
                        if (Directory.Exists(findFilePath))
                        {
                            Bookworm.Utils.UtilContants.DeleteDirectory(findFilePath);
                        }
                    }
                    catch (Exception)
                    {

                    }
                    // Unlike the other account calls, ReturnUN takes the user name rather than the
                    // token, so no re-login handling is needed here.
                    string url = string.Format("{0}{1}{2}/{3}/{4}", MainApp.currentLibrary.Domain.ToString(), "/cbs/User/ReturnUN/", MainApp.LoggedUserName, _productID, MainApp.currentLibrary.DonViID);
                    BookReturnUNServiceResult bookReturnUNServiceResult = Bookworm.Utils.UtilContants.GetDataFromServices<BookReturnUNServiceResult>(url, RequestMethod.GET, "");
                    if (bookReturnUNServiceResult != null && bookReturnUNServiceResult.BookReturnUNResult != null)
                    {
                        ConfigButtonControl();
                        MessageBox.Show(Application.Current.MainWindow, bookReturnUNServiceResult.BookReturnUNResult.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // This handler logs with false as the last argument, where the others pass true.
                Bookworm.Utils.UtilContants.LogError(TAG, ex.Message, false);
            }
        }

        /// <summary>
        /// Renews the loan. Any answer other than LG02 shows the server message. GT01 also rewrites
        /// the local record so it gets a fresh RemainDate, and then the buttons are refreshed. For
        /// LG02, a successful re-login calls this handler again with the new token, so each
        /// successful re-login leads to one more renew attempt.
        /// </summary>
        private void BtnRenew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(MainApp.LoggedUserToken))
                {
                    string url = string.Format("{0}{1}{2}/{3}/{4}/{5}", MainApp.currentLibrary.Domain.ToString(), "/cbs/User/Extend/", MainApp.LoggedUserToken, _productID, MainApp.currentLibrary.DonViID, MainApp.currentLibrary.ID);
                    BookextendServiceResult bookextendService = Bookworm.Utils.UtilContants.GetDataFromServices<BookextendServiceResult>(url, RequestMethod.GET, "");
                    if (bookextendService == null || bookextendService.BookextendResult == null || !bookextendService.BookextendResult.VMCode.Equals("LG02"))
                    {
                        MessageBox.Show(bookextendService.BookextendResult.Message);
                        if (bookextendService.BookextendResult.VMCode.Equals("GT01"))
                        {
                            saveBookAfterBorrow();
                        }
                        ConfigButtonControl();
                    }
                    else if (MainApp.IsKeepLoggedIn || Bookworm.Utils.UtilContants.ShowMessage(bookextendService.BookextendResult.Message, "Đăng nhập lại", "Hủy bỏ"))
                    {
                        url = string.Format("{0}{1}{2}/{3}", MainApp.currentLibrary.Domain.ToString(), "/loginrs/", Uri.EscapeDataString(MainApp.LoggedUserName), Uri.EscapeDataString(MainApp.UserPassword));
                        AccountResult result = Bookworm.Utils.UtilContants.GetDataFromServices<AccountResult>(url, RequestMethod.GET, "");
                        if (!result.Account.Message.VMCode.Equals("LG01"))
                        {
                            MessageBox.Show(Application.Current.MainWindow, result.Account.Message.MessageContent, "Thông báo");
                        }
                        else
                        {
                            MainApp.dBSqlite.UpdateUserToken(result.Account.UserID, result.Account.Token);
                            MainApp.LoggedUserToken = result.Account.Token;
                            BtnRenew_Click(sender, e);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Bookworm.Utils.UtilContants.LogError(TAG, ex.Message, true);
            }
        }

        private void BtnResume_Click(object sender, RoutedEventArgs e)
        {
            downloadbg.IsPaused = false;
        }

        /// <summary>
        /// Fills the worker's file list for one product and starts it. It relies on InsertBookurl
        /// having set HaveZip and Forder on the same ProductPdf objects, which DownloadProcess does
        /// before queueing. Every link is the base URL followed by
        /// code/device/APPWINDOW.1.0/token/user/libraryID/DonViID; for example, base B/, code C1,
        /// device K, token T, user u, library 3 and unit 2 give B/C1/K/APPWINDOW.1.0/T/u/3/2.
        /// </summary>
        private void CallDownload(ProductDetail product)
        {
            downloadbg.Files.Clear();
            try
            {
                for (int i = 0; i < product.ProductPdfs.Count; i++)
                {
                    String url_datazip, url_metadata, url_exer, linkDataZip;
                    // HaveZip 0 means one PDF taken from Url. Otherwise each Link entry is
                    // classified by a lower-cased key, checked in the order pdf, json, data. A key
                    // such as pdf_link therefore counts as PDF, and keys matching none of the
                    // three are skipped.
                    if (product.ProductPdfs[i].HaveZip == 0)
                    {
                        string linkDownload = string.Format("{0}{1}/{2}/{3}/{4}/{5}/{6}/{7}", product.ProductPdfs[i].Url,
                                product.ProductCode, _uniqueNameDevice, "APPWINDOW.1.0", MainApp.LoggedUserToken, MainApp.LoggedUserName, MainApp.currentLibrary.ID, MainApp.currentLibrary.DonViID);
                        downloadbg.LocalDirectory = string.Format("{0}{1}/", FOLDER_DOWLOAD_PRODUCT, product.ProductCode);
                        pnlProgressDownload.Visibility = Visibility.Visible;
                        downloadbg.urlfilenamePDF = string.Format("{0}{1}/{1}.PDF", FOLDER_DOWLOAD_PRODUCT, product.ProductCode);
                        downloadbg.ProductCode = product.ProductCode;
                        // The progress bar, status text and buttons are handed to the worker so
                        // that it can update them directly.
                        downloadbg.pgPercent = pgbDownloadBook;
                        downloadbg.txtDownloadStatus = txtDownloadStatus;
                        downloadbg.btnDownload = btnDownload;
                        downloadbg.btnOpenBook = btnOpenBook;
                        downloadbg.Files.Add(new DownloadBackgroundWorker.FileInfo(linkDownload, product.ProductCode + ".pdf", "pdf", product.ProductPdfs[i].Forder));
                    }

                    else
                    {

                        foreach (KeyValuePair<string, string> link in product.ProductPdfs[i].Link)
                        {
                            string linkDownload = string.Format("{0}{1}/{2}/{3}/{4}/{5}/{6}/{7}", link.Value,
                                product.ProductCode, _uniqueNameDevice, "APPWINDOW.1.0", MainApp.LoggedUserToken, MainApp.LoggedUserName, MainApp.currentLibrary.ID, MainApp.currentLibrary.DonViID);
                            downloadbg.LocalDirectory = string.Format("{0}{1}/", FOLDER_DOWLOAD_PRODUCT, product.ProductCode);
                            pnlProgressDownload.Visibility = Visibility.Visible;
                            downloadbg.ProductCode = product.ProductCode;
                            downloadbg.pgPercent = pgbDownloadBook;
                            downloadbg.txtDownloadStatus = txtDownloadStatus;
                            downloadbg.btnDownload = btnDownload;
                            downloadbg.btnOpenBook = btnOpenBook;
                            if (link.Key.ToLower().Contains("pdf"))
                            {
                                downloadbg.urlfilenamePDF = string.Format("{0}{1}/{1}.PDF", FOLDER_DOWLOAD_PRODUCT, product.ProductCode);
                                downloadbg.Files.Add(new DownloadBackgroundWorker.FileInfo(linkDownload, product.ProductCode + ".pdf", "pdf", product.ProductPdfs[i].Forder));
                            }
                            else if (link.Key.ToLower().Contains("json"))
                            {
                                downloadbg.urlfilenameJson = FOLDER_DOWLOAD_PRODUCT + product.ProductCode + @"\" + product.ProductCode + "_json.ZIP";
                                string file_name = product.ProductCode + "_json.ZIP";
                                downloadbg.Files.Add(new DownloadBackgroundWorker.FileInfo(linkDownload, file_name, "zip", product.ProductPdfs[i].Forder));
                            }
                            else if (link.Key.ToLower().Contains("data"))
                            {
                                string file_name = product.ProductCode + ".ZIP";
                                downloadbg.Files.Add(new DownloadBackgroundWorker.FileInfo(linkDownload, file_name, "zip", product.ProductPdfs[i].Forder));
                            }
                        }


                    }
                    url_datazip = string.Empty;
                    url_metadata = string.Empty;
                    url_exer = string.Empty;
                    // Extra files depend on this control's checkboxes at the moment CallDownload
                    // runs. That includes queued products started later from the completion
                    // handler.
                    if (this.pnlExtendFile.Visibility == Visibility.Visible)
                    {
                        if (this.chkExtendDatas.IsChecked ?? false)
                        {
                            url_metadata = (product.ProductDatas.FirstOrDefault(x => x.Type.Equals("Metadata/Zip")) != null) ? product.ProductDatas.FirstOrDefault(x => x.Type.Equals("Metadata/Zip")).Url : string.Empty;
                            url_datazip = (product.ProductDatas.FirstOrDefault(x => x.Type.Equals("Data/Zip")) != null) ? product.ProductDatas.FirstOrDefault(x => x.Type.Equals("Data/Zip")).Url : string.Empty;
                        }
                        if (this.chkQuiz.IsChecked ?? false)
                        {
                            downloadbg.urlfilenameZip = FOLDER_DOWLOAD_PRODUCT + @"\" + product.ProductCode + @"\" + product.ProductCode + ".ZIP";
                            url_exer = (product.ProductDatas.FirstOrDefault(x => x.Type.Equals("Quiz/Zip")) != null) ? product.ProductDatas.FirstOrDefault(x => x.Type.Equals("Quiz/Zip")).Url : string.Empty;
                        }
                    }
                    linkDataZip = string.Empty;
                    // The metadata zip is queued only when the Metadata/Zip entry exists, and the
                    // data zip is queued together with it.
                    if (!string.IsNullOrEmpty(url_metadata))
                    {
                        linkDataZip = string.Format("{0}{1}/{2}/{3}/{4}/{5}/{6}/{7}", url_datazip, product.ProductCode, _uniqueNameDevice, "APPWINDOW.1.0", MainApp.LoggedUserToken, MainApp.LoggedUserName, MainApp.currentLibrary.ID, MainApp.currentLibrary.DonViID);
                        string linkEXD = string.Format("{0}{1}/{2}/{3}/{4}/{5}/{6}/{7}", url_metadata, product.ProductCode, _uniqueNameDevice, "APPWINDOW.1.0", MainApp.LoggedUserToken, MainApp.LoggedUserName, MainApp.currentLibrary.ID, MainApp.currentLibrary.DonViID);
                        String file_name_exd = product.ProductCode + "_json.ZIP";
                        downloadbg.urlfilenameJson = FOLDER_DOWLOAD_PRODUCT + product.ProductCode + @"\" + product.ProductCode + "_json.ZIP";
                        downloadbg.Files.Add(new DownloadBackgroundWorker.FileInfo(linkEXD, file_name_exd, "json", product.ProductPdfs[i].Forder));
                        string zip_name = product.ProductCode + ".ZIP";
                        downloadbg.urlfilenameZip = FOLDER_DOWLOAD_PRODUCT + @"\" + product.ProductCode + @"\" + product.ProductCode + ".ZIP";
                        downloadbg.Files.Add(new DownloadBackgroundWorker.FileInfo(linkDataZip, zip_name, "zip", product.ProductPdfs[i].Forder));
                    }
                    if (!string.IsNullOrEmpty(url_exer))
                    {
                        // Quiz links use a shorter URL: base, "Exer" plus the code, device,
                        // APPWINDOW.1.0 and token, with no user or library segments.
                        string url_zip = string.Format("{0}{1}/{2}/{3}/{4}",
                            url_exer, "Exer" + product.ProductCode, _uniqueNameDevice, "APPWINDOW.1.0", MainApp.LoggedUserToken);
                        string urlfilenameQuizZip = FOLDER_DOWLOAD_PRODUCT + @"\Exer" + product.ProductCode + ".ZIP";
                        string file_name = "Exer" + product.ProductCode + ".ZIP";
                        downloadbg.urlfileQuizZip = urlfilenameQuizZip;
                        downloadbg.Files.Add(new DownloadBackgroundWorker.FileInfo(url_zip, file_name, "quiz", product.ProductPdfs[i].Forder));
                    }
                }

                downloadbg.Start();
            }
            catch (Exception)
            {
                throw;
            }

        }

        private void Card_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Clicking a recommended card reloads this same control for the other product instead of
        /// navigating. The card's DataContext must be a Product, and other clicks are ignored.
        /// </summary>
        private void Card_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (((FrameworkElement)sender).DataContext is Product)
                {
                    Product product = (Product)((FrameworkElement)sender).DataContext;
                    MainApp.currentProCode = product.ProductCode;
                    _productID = product.ID;
                    BienChung.DataID = product.ID;
                    LoadDataBookDetail();
                }
            }
            catch (Exception ex)
            {
                Bookworm.Utils.UtilContants.LogError(TAG, ex.Message, true);
            }
        }

        /// <summary>
        /// Builds the borrow-date and history URLs, both from user name and product id, and passes
        /// them to LoadStatusButton. Without a user name the URLs still go out, just with an empty
        /// segment.
        /// </summary>
        public void ConfigButtonControl()
        {
            try
            {
                String url = MainApp.currentLibrary.Domain.ToString() + "/cbs/User/Payment/Date/" + MainApp.LoggedUserName + "/" + _productID;
                String checkReader = MainApp.currentLibrary.Domain.ToString() + "/cbs/users/GetHistory/" + MainApp.LoggedUserName + "/" + _productID;
                object[] args = new object[] {
                    url,
                    checkReader,
                };
                LoadStatusButton(args);
            }
            catch (Exception ex)
            {
                Bookworm.Utils.UtilContants.LogError(TAG, ex.Message, true);
            }
        }

        private void Downloadbg_Canceled(object sender, EventArgs e)
        {
            pgbDownloadBook.Value = 0;
        }

        /// <summary>
        /// Runs when the worker finishes the current product. UI changes go through the Dispatcher
        /// because the worker can raise this off the UI thread. The finished head of the shared
        /// queue is removed, and the new head, if any, is started.
        /// </summary>
        private void Downloadbg_Completed(object sender, EventArgs e)
        {
            txtQueu.Dispatcher.Invoke(() => this.txtQueu.Visibility = Visibility.Collapsed);
            pgbDownloadBook.Dispatcher.Invoke(() => this.pgbDownloadBook.Visibility = Visibility.Collapsed);
            btnDownload.Dispatcher.Invoke(() =>
            {
                EnableAllButton();
            });
            btnResume.Dispatcher.Invoke(() => this.btnResume.Visibility = Visibility.Collapsed);
            btnPaused.Dispatcher.Invoke(() => this.btnPaused.Visibility = Visibility.Collapsed);
            btnOpenBook.Dispatcher.Invoke(() => this.btnOpenBook.Visibility = Visibility.Visible);
            setActiveButton(btnOpenBook, true);
            setTextBtnRedownload(true);

            try
            {

                // Remove deletes the first matching entry, which is the head that just finished.
                // The catch ignores the exception thrown when the queue is already empty.
                MainApp.ListCacheDownloadBook.Remove(MainApp.ListCacheDownloadBook[0]);
            }
            catch
            {

            }
            if (MainApp.ListCacheDownloadBook.Count > 0)
                CallDownload(MainApp.ListCacheDownloadBook[0]);
        }

        private void Downloadbg_FileDownloadStarted(object sender, EventArgs e)
        {
            btnPaused.Dispatcher.Invoke(() => this.btnPaused.Visibility = Visibility.Visible);
        }

        /// <summary>
        /// Acts only when the worker reports a request timeout. The head of the queue is dropped,
        /// that product's unzip folder is deleted, the progress UI is reset and the next queued
        /// product is started. Stops for any other reason leave everything unchanged.
        /// </summary>
        private void Downloadbg_FileDownloadStopped(object sender, EventArgs e)
        {
            if (downloadbg.IsTimeoutRequest)
            {
                MainApp.ListCacheDownloadBook.Remove(MainApp.ListCacheDownloadBook[0]);
                // Folder layout assumed here: FOLDER_UNZIP\ProductCode\.
                string toDeleteFolder = String.Format(@"{0}\{1}\", FOLDER_UNZIP, downloadbg.ProductCode);
                if (Directory.Exists(toDeleteFolder))
                {
                    UtilContants.DeleteDirectory(toDeleteFolder);
                }
                btnDownload.IsEnabled = true;
                btnPaused.Visibility = Visibility.Collapsed;
                btnResume.Visibility = Visibility.Collapsed;
                pnlProgressDownload.Visibility = Visibility.Collapsed;
                txtDownloadStatus.Visibility = Visibility.Collapsed;
                pgbDownloadBook.Value = 0;
                if (MainApp.ListCacheDownloadBook.Count > 0)
                    CallDownload(MainApp.ListCacheDownloadBook[0]);
            }

        }

        private void Downloadbg_IsPausedChanged(object sender, EventArgs e)
        {
            if (downloadbg.IsPaused == false)
            {
                btnPaused.Dispatcher.Invoke(() => this.btnPaused.Visibility = Visibility.Visible);
                btnResume.Dispatcher.Invoke(() => this.btnResume.Visibility = Visibility.Collapsed);
            }
            else
            {
                btnPaused.Dispatcher.Invoke(() => this.btnPaused.Visibility = Visibility.Collapsed);
                btnResume.Dispatcher.Invoke(() => this.btnResume.Visibility = Visibility.Visible);
            }
        }

        /// <summary>
        /// Shows the current file's percentage as a whole number; 57.8 becomes 57. Any error while
        /// reading or setting it is ignored.
        /// </summary>
        private void Downloadbg_ProgressChanged(object sender, EventArgs e)
        {
            try
            {
                pgbDownloadBook.Value = (int)(downloadbg.CurrentFilePercentage());
            }
            catch
            {

            }
        }

        /// <summary>
        /// Asks the server whether this device may download the product, then queues it. The check
        /// URL is built from the first ProductPdf: its Url when Format is empty, otherwise
        /// Link["pdf_link"]. For example, base B, code C1, device K, token T, user u, library 3 and
        /// unit 2 give B/C1/K/APPWINDOW.1.0/T/u/3/2/check. A missing pdf_link key throws, and the
        /// catch then re-enables the buttons.
        /// </summary>
        void DownloadProcess()
        {
            try
            {
                String url = "";

                ProductDetail product = currentBookData;
                if (product.ProductPdfs[0].Format == "")
                {
                    url = string.Format("{0}/{1}/{2}/APPWINDOW.1.0/{3}/{4}/{5}/{6}/check", product.ProductPdfs[0].Url, product.ProductCode, _uniqueNameDevice, MainApp.LoggedUserToken, MainApp.LoggedUserName, MainApp.currentLibrary.ID, MainApp.currentLibrary.DonViID);
                }
                else
                {
                    url = string.Format("{0}/{1}/{2}/APPWINDOW.1.0/{3}/{4}/{5}/{6}/check", product.ProductPdfs[0].Link["pdf_link"], product.ProductCode, _uniqueNameDevice, MainApp.LoggedUserToken, MainApp.LoggedUserName, MainApp.currentLibrary.ID, MainApp.currentLibrary.DonViID);
                }

                CheckDownloadServiceResult checkDownloadServiceResult = Bookworm.Utils.UtilContants.GetDataFromServices<CheckDownloadServiceResult>(url, RequestMethod.GET, "");
                // DL01 allows the download: the URLs are stored locally and the product is queued.
                // LG02 triggers a re-login and a recursive retry, and any other code only shows
                // the server message.
                if (checkDownloadServiceResult.CheckDownloadsResult.VMCode.Equals("DL01"))
                {
                    InsertBookurl(product.ProductPdfs, product);
                    PrepareBookToDownload();
                }
                else if (!checkDownloadServiceResult.CheckDownloadsResult.VMCode.Equals("LG02"))
                {
                    MessageBox.Show(Application.Current.MainWindow, checkDownloadServiceResult.CheckDownloadsResult.Message, "Thông báo");
                }
                else if (MainApp.IsKeepLoggedIn || Bookworm.Utils.UtilContants.ShowMessage(checkDownloadServiceResult.CheckDownloadsResult.Message, "Đăng nhập lại", "Hủy bỏ"))
                {
                    url = string.Format("{0}{1}{2}/{3}", MainApp.currentLibrary.Domain.ToString(), "/loginrs/", Uri.EscapeDataString(MainApp.LoggedUserName), Uri.EscapeDataString(MainApp.UserPassword));
                    AccountResult result = Bookworm.Utils.UtilContants.GetDataFromServices<AccountResult>(url, RequestMethod.GET, "");
                    if (!result.Account.Message.VMCode.Equals("LG01"))
                    {
                        MessageBox.Show(Application.Current.MainWindow, result.Account.Message.MessageContent, "Thông báo");
                    }
                    else
                    {
                        MainApp.dBSqlite.UpdateUserToken(result.Account.UserID, result.Account.Token);
                        MainApp.LoggedUserToken = result.Account.Token;
                        DownloadProcess();
                    }
                }
            }
            catch (Exception ex)
            {
                Bookworm.Utils.UtilContants.LogError(TAG, ex.Message, true);
                EnableAllButton();
                txtDownloadStatus.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Replaces this product's stored URL rows in SQLite. Each ProductPdf is given its own
        /// unzip folder, numbered from 1, which is created if missing. Entries with Format
        /// "interactive" get HaveZip 1, so CallDownload reads their Link dictionary instead of Url.
        /// These changes are made on the objects passed in, which are the same objects later
        /// queued.
        /// </summary>
        private void InsertBookurl(List<ProductPdf> items, ProductDetail product)
        {
            MainApp.dBSqlite.DelelteBookUrl(product.ID);
            int k = 1;
            foreach (ProductPdf product_pdf in items)
            {
                if (product_pdf.Format == "interactive")
                {
                    product_pdf.HaveZip = 1;
                }
                product_pdf.Forder = (FOLDER_UNZIP + "/" + product.ProductCode + "/" + product.ProductCode + "_" + k + "/").Replace(@"\/", @"\").Replace(@"/\", @"\");
                if (!Directory.Exists(product_pdf.Forder))
                    Directory.CreateDirectory(product_pdf.Forder);
                k++;
            }
            MainApp.dBSqlite.BulkInsertBookUrl(items, product.ID);
        }

        /// <summary>
        /// Loads related books on a background thread. "0" stands in for the token when nobody is
        /// logged in. The list is replaced only when at least one product comes back, and errors
        /// are logged.
        /// </summary>
        async Task GetBookRecommend(object bookID)
        {
            await Task.Run(() =>
            {
                try
                {
                    string userToken = !string.IsNullOrEmpty(MainApp.LoggedUserToken) ? MainApp.LoggedUserToken : "0";
                    String getBookRecommendUrl = String.Format("{0}{1}{2}/{3}", MainApp.currentLibrary.Domain, "/cbs/products/get.json/GetTopRelationBook/", bookID.ToString(), userToken);
                    GetBookRecommendResult result = UtilContants.GetDataFromServices<GetBookRecommendResult>(getBookRecommendUrl, RequestMethod.GET, "");
                    if (result.BookRecommendResult != null && result.BookRecommendResult.Products != null && result.BookRecommendResult.Products.Count > 0)
                    {
                        lvBook.Dispatcher.Invoke(() => lvBook.ItemsSource = result.BookRecommendResult.Products);
                    }
                }
                catch (Exception ex)
                {
                    Bookworm.Utils.UtilContants.LogError(TAG, ex.Message, true);
                }
            });
        }
        /// <summary>
        /// Loads the first page of up to 20 comments for _productID on a background thread and
        /// assigns the result through the Dispatcher, even when it is null. Errors are swallowed
        /// silently.
        /// </summary>
        async Task GetCommentBook(object bookID)
        {
            await Task.Run(() =>
            {
                try
                {
                    string urlGetComment = string.Format("{0}{1}", MainApp.currentLibrary.Domain, "/GetAllEdataComment");
                    dynamic data = new JObject();
                    data.EDATA_FILE_ID = _productID;

                    data.PAGE_SIZE = 20;
                    data.PAGE_INDEX = 0;

                    List<Comment> comments = UtilContants.GetDataFromServices<List<Comment>>(urlGetComment, RequestMethod.POST, JsonConvert.SerializeObject(data));
                    lvComment.Dispatcher.Invoke(() => lvComment.ItemsSource = comments);
                }
                catch { }
            });
        }

        /// <summary>
        /// Collapses all seven action buttons; ActionConfigButtonControl and the logout handler
        /// then show the ones they need.
        /// </summary>
        private void hideAllButton()
        {
            btnBorrow.Visibility = Visibility.Collapsed;
            btnDownload.Visibility = Visibility.Collapsed;
            btnPay.Visibility = Visibility.Collapsed;
            btnRenew.Visibility = Visibility.Collapsed;
            btnOrder.Visibility = Visibility.Collapsed;
            btnCancel.Visibility = Visibility.Collapsed;
            btnOpenBook.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Disables without hiding, which keeps the layout stable during a download.
        /// EnableAllButton below undoes this.
        /// </summary>
        private void disableAllButton()
        {
            btnBorrow.IsEnabled = false;
            btnDownload.IsEnabled = false;
            btnPay.IsEnabled = false;
            btnRenew.IsEnabled = false;
            btnOrder.IsEnabled = false;
            btnCancel.IsEnabled = false;
            btnOpenBook.IsEnabled = false;
        }

        private void EnableAllButton()
        {
            btnBorrow.IsEnabled = true;
            btnDownload.IsEnabled = true;
            btnPay.IsEnabled = true;
            btnRenew.IsEnabled = true;
            btnOrder.IsEnabled = true;
            btnCancel.IsEnabled = true;
            btnOpenBook.IsEnabled = true;
        }

        /// <summary>
        /// Sets the highlight colour from the saved theme, or from a fixed colour when there is
        /// none; ProgressColor is set only in the theme case. It then reads the device key and
        /// loads the product before wiring the worker events, and finally shows the comment form
        /// only for a logged-in user.
        /// </summary>
        private void Init()
        {
            if (Settings.Default.CurrentTheme == null)
            {
                ActiveButtonBackground = "#2A7062";
            }
            else
            {
                var color = Settings.Default.CurrentTheme.HomeToolBarBackgroundColor;
                ActiveButtonBackground = color;
                ProgressColor = color;
            }
            _uniqueNameDevice = AppUtils.getUniqueKey();
            LoadDataBookDetail();
            downloadbg.ProgressChanged += Downloadbg_ProgressChanged;
            downloadbg.FileDownloadStarted += Downloadbg_FileDownloadStarted;
            downloadbg.Completed += Downloadbg_Completed;
            downloadbg.Canceled += Downloadbg_Canceled;
            downloadbg.IsPausedChanged += Downloadbg_IsPausedChanged;
            downloadbg.FileDownloadStopped += Downloadbg_FileDownloadStopped;

            if (!string.IsNullOrEmpty(MainApp.LoggedUserToken))
            {
                frmCmt.Visibility = Visibility.Visible;
                txtUserName.Text = MainApp.LoggedUserName;
            }
            else
            {
                frmCmt.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Opens the full list for the product's category and clears the header's previous page.
        /// </summary>
        private void Link_SeeAll_Click(object sender, RoutedEventArgs e)
        {
            if (currentBookData != null)
            {
                _mainApp.RedirectToListBookDetail(currentBookData.CategoryID);
                _mainApp.ucHeader.PreviousUserControl = null;
            }
        }

        /// <summary>
        /// Loads everything for _productID. The user policy is fetched first when logged in, then
        /// the product info. A null response makes the ProductDetailResult access throw, which is
        /// logged. Each optional field is assigned, and its row made visible, only when the value
        /// is not empty. The extra-files panel appears only when ProductDatas has entries. Buttons
        /// are configured only for a logged-in user, and recommendations and comments load without
        /// being awaited.
        /// </summary>
        private void LoadDataBookDetail()
        {
            try
            {
                String strUrl = MainApp.currentLibrary.Domain + "/cbs/products/getinfo.json/" + _productID + "/" + MainApp.currentLibrary.DonViID;

                string policyUrl = MainApp.currentLibrary.Domain + "/cbs/User/Policy.json/" + MainApp.LoggedUserName;
                if (!string.IsNullOrEmpty(MainApp.LoggedUserToken))
                {
                    LoadUserPolicy(policyUrl);
                }

                ProductDetail result = Bookworm.Utils.UtilContants.GetDataFromServices<GetProductByIDResult>(strUrl, RequestMethod.GET, "").ProductDetailResult;
                if (result != null)
                {
                    currentBookData = result;
                    ProductCover = result.ProductCover;
                    ProductTitle = result.ProductTitle;
                    if (result.Author != "" && result.Author != null) { Author = result.Author; bAuthor.Visibility = Visibility.Visible; };
                    if (result.NameAuthorTutor != "" && result.NameAuthorTutor != null) { NameAuthorTutor = result.NameAuthorTutor; bNameAuthorTutor.Visibility = Visibility.Visible; };
                    if (result.KyHieu != "" && result.KyHieu != null) { KyHieu = result.KyHieu; bKyHieu.Visibility = Visibility.Visible; };
                    if (result.NgayBanHanh != "" && result.NgayBanHanh != null) { NgayBanHanh = result.NgayBanHanh; bNgayBanHanh.Visibility = Visibility.Visible; };
                    if (result.NgayHieuLuc != "" && result.NgayHieuLuc != null) { NgayHieuLuc = result.NgayHieuLuc; bNgayHieuLuc.Visibility = Visibility.Visible; };
                    if (result.CoQuanBanHanh != "" && result.CoQuanBanHanh != null) { CoQuanBanHanh = result.CoQuanBanHanh; bCoQuanBanHanh.Visibility = Visibility.Visible; };
                    if (result.PublisherName != "" && result.PublisherName != null) { Publisher = result.PublisherName; bPublisher.Visibility = Visibility.Visible; };
                    if (result.Location != "" && result.Location != null) { Location = result.Location; bLocation.Visibility = Visibility.Visible; };
                    if (result.Date != null && result.Date != "") { ProductTime = result.Date; bProductTime.Visibility = Visibility.Visible; };
                    if (result.PageSize != null && result.PageSize != "") { PageSize = result.PageSize; bPageSize.Visibility = Visibility.Visible; };
                    CategoryName = result.CategoryName;
                    CategoryType = result.CategoryType;
                    // The description arrives as HTML and is converted to plain text for the text
                    // block.
                    if (!string.IsNullOrEmpty(result.ProductDescription))
                    {
                        HtmlToText htt = new HtmlToText();
                        txtDescription.Text = htt.Convert(result.ProductDescription);
                    }
                    if (result.ProductDatas == null || result.ProductDatas.Count <= 0)
                    {
                        pnlExtendFile.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        pnlExtendFile.Visibility = Visibility.Visible;
                        // The metadata and quiz checkboxes appear only when a matching
                        // ProductDatas type exists, and CallDownload reads the same type names.
                        if (result.ProductDatas.Any(x => x.Type.Equals("Metadata/Zip")))
                        {
                            chkExtendDatas.Visibility = Visibility.Visible;
                        }
                        if (result.ProductDatas.Any(x => x.Type.Equals("Quiz/Zip")))
                        {
                            chkQuiz.Visibility = Visibility.Visible;
                        }
                    }
                    if (!string.IsNullOrEmpty(result.EdataQuota))
                    {
                        _productQuantity = int.Parse(result.EdataQuota);
                    }
                    if (!string.IsNullOrEmpty(MainApp.LoggedUserToken))
                    {
                        ConfigButtonControl();
                    }
                    GetBookRecommend(result.ID);
                    GetCommentBook(result.ID);
                }
            }
            catch (Exception ex)
            {
                Bookworm.Utils.UtilContants.LogError(TAG, ex.Message, true);
            }
        }

        /// <summary>
        /// Unpacks the two URLs from ConfigButtonControl and fetches the borrow status. If the
        /// response, its result or its ValidateMessage is missing, nothing changes and the buttons
        /// keep their previous state.
        /// </summary>
        private void LoadStatusButton(object args)
        {
            String url = ((object[])args)[0].ToString();
            String checkReader = ((object[])args)[1].ToString();

            GetBorrowsDateResult getBorrowsDateResult = Bookworm.Utils.UtilContants.GetDataFromServices<GetBorrowsDateResult>(url, RequestMethod.GET, "");
            if ((getBorrowsDateResult != null) && (getBorrowsDateResult.BorrowsDateResult != null) && (getBorrowsDateResult.BorrowsDateResult.ValidateMessage != null))
            {
                ActionConfigButtonControl(getBorrowsDateResult, checkReader);
            }
        }

        /// <summary>
        /// Fetches the borrow-date result again to get the days left. A missing or empty value
        /// gives 0. Parsing uses the current culture, so a value such as "2.5" must match the
        /// machine's decimal separator.
        /// </summary>
        private double GetRemainDateData()
        {
            string remainDate = "0.0";
            string url = MainApp.currentLibrary.Domain.ToString() + "/cbs/User/Payment/Date/" + MainApp.LoggedUserName + "/" + _productID;
            GetBorrowsDateResult borrowsDateResult = Bookworm.Utils.UtilContants.GetDataFromServices<GetBorrowsDateResult>(url, RequestMethod.GET, "");

            if (borrowsDateResult != null && borrowsDateResult.BorrowsDateResult != null && !string.IsNullOrEmpty(borrowsDateResult.BorrowsDateResult.RemainDate))
            {
                remainDate = borrowsDateResult.BorrowsDateResult.RemainDate;
            }

            return double.Parse(remainDate);
        }

        /// <summary>
        /// Fills the four policy texts. A negative value shows the unlimited text, and any other
        /// value is followed by its unit; for example, EdataQuota 5 shows "5 quyển" and -1 shows
        /// "Không giới hạn".
        /// </summary>
        private void LoadUserPolicy(string url)
        {
            GetGroupPolicyResult policyResult = Bookworm.Utils.UtilContants.GetDataFromServices<GetGroupPolicyResult>(url, RequestMethod.GET, "");
            if (policyResult != null && policyResult.GroupPolicyResult != null)
            {
                renewAlert = policyResult.GroupPolicyResult.EdataRenewAlert;

                if (policyResult != null && policyResult.GroupPolicyResult != null)
                {
                    Policy policy = policyResult.GroupPolicyResult;
                    txtMaxbookCanBorrow.Text = policy.EdataQuota < 0 ? "Không giới hạn" : policy.EdataQuota + " quyển";
                    txtMaximumBorrowTime.Text = policy.EdataTimeView < 0 ? "Không giới hạn" : policy.EdataTimeView + " ngày";
                    txtMaxRenewTime.Text = policy.EdataRenewTime < 0 ? "Không giới hạn" : policy.EdataRenewTime + " lần";
                    txtRenewDays.Text = policy.EdataRenewTimeOut < 0 ? "Không giới hạn" : policy.EdataRenewTimeOut + " ngày";
                }
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Appends the loaded product to the shared queue. If it is the only entry, the download
        /// starts at once. Otherwise the queue notice is shown and the product starts later from
        /// the completion or timeout handler. For example, with one book already downloading, the
        /// count becomes 2 and the notice appears.
        /// </summary>
        private void PrepareBookToDownload()
        {
            if (currentBookData != null)
            {
                MainApp.ListCacheDownloadBook.Add(currentBookData);
                if (MainApp.ListCacheDownloadBook.Count > 0)
                {
                    if (MainApp.ListCacheDownloadBook.Count != 1)
                    {
                        pnlProgressDownload.Visibility = Visibility.Visible;
                        txtQueu.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        CallDownload(MainApp.ListCacheDownloadBook[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the active brushes to the given button and, when asked, the inactive brushes to
        /// the previously active one. FindResource throws if a key is missing, and the as-cast
        /// yields null when the resource is not a SolidColorBrush.
        /// </summary>
        private void setActiveButton(Button button, bool isUnactiveCurrent)
        {
            button.Foreground = this.FindResource("activeButtonForeground") as SolidColorBrush;
            button.Background = this.FindResource("activeButtonBackground") as SolidColorBrush;
            if (isUnactiveCurrent && ActiveButton != null)
            {
                ActiveButton.Foreground = this.FindResource("inActiveButtonForeground") as SolidColorBrush;
                ActiveButton.Background = this.FindResource("inActiveButtonBackground") as SolidColorBrush;
            }
            ActiveButton = button;
        }

        /// <summary>
        /// The download button is labelled "Tải" when the book has not been downloaded and "Tải
        /// lại" when a downloaded copy exists.
        /// </summary>
        private void setTextBtnRedownload(bool redown)
        {
            if (!redown)
            {
                btnDownload.Content = "Tải";
            }
            else
            {
                btnDownload.Content = "Tải lại";
            }
        }

        /// <summary>
        /// Snackbar action after a comment is sent: it reopens an empty comment form if it was
        /// hidden, then closes the snackbar.
        /// </summary>
        private void SnbMessage_ActionClick(object sender, RoutedEventArgs e)
        {
            if (frmCmt.Visibility == Visibility.Collapsed)
            {
                frmCmt.Visibility = Visibility.Visible;
                txtComment.Text = string.Empty;
            }

            SnbResult.IsActive = false;
        }

        private void StackPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Goes back according to the parent page's type. The two list parents need
        /// currentBookData, while the bookshelf parent does not.
        /// </summary>
        private void UcHeader_BtnBack_OnClick(object sender, RoutedEventArgs e)
        {
            if (_parentForm is ucListBookDetail && currentBookData != null)
            {
                _mainApp.RedirectToListBookDetail(currentBookData.CategoryID);
            }
            if (_parentForm is ucListBook && currentBookData != null)
            {
                _mainApp.RedirectToListBook();
            }
            if (_parentForm is ucBookShelf)
            {
                _mainApp.ShowData();
            }
        }

        /// <summary>
        /// After a header login, the whole product is reloaded so the policy texts and buttons
        /// reflect the new user, and the comment form shows that user's name.
        /// </summary>
        private void UcHeader_LoginSuccess(object sender, EventArgs e)
        {
            LoadDataBookDetail();
            frmCmt.Visibility = Visibility.Visible;
            txtUserName.Text = MainApp.LoggedUserName;
        }

        /// <summary>
        /// After logout, only Borrow is left visible, the policy texts are cleared and the comment
        /// form is hidden.
        /// </summary>
        private void UcHeader_LogoutSuccess(object sender, EventArgs e)
        {
            hideAllButton();
            btnBorrow.Visibility = Visibility.Visible;
            txtMaxbookCanBorrow.Text = string.Empty;
            txtMaximumBorrowTime.Text = string.Empty;
            txtMaxRenewTime.Text = string.Empty;
            txtRenewDays.Text = string.Empty;
            frmCmt.Visibility = Visibility.Collapsed;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Finds the ScrollViewer inside the recommendations list and scrolls it one line left;
        /// BtnTurnRight_Click does the same to the right.
        /// </summary>
        private void BtnTurnLeft_Click(object sender, RoutedEventArgs e)
        {
            var item = Bookworm.Utils.UtilContants.SearchVisualTree<ScrollViewer>(lvBook);
            item.LineLeft();
        }

        private void BtnTurnRight_Click(object sender, RoutedEventArgs e)
        {
            var item = Bookworm.Utils.UtilContants.SearchVisualTree<ScrollViewer>(lvBook);
            item.LineRight();
        }

        /// <summary>
        /// Turns wheel movement into a vertical offset. Delta is positive when the wheel is rolled
        /// away from the user, so a 120 notch at offset 300 moves to 180, scrolling up.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollviewer = sender as ScrollViewer;

            var delta = e.Delta;
            var vertical = scrollviewer.VerticalOffset;
            scrollviewer.ScrollToVerticalOffset(vertical - delta);
        }

        /// <summary>
        /// Forwards wheel movement over the list to the scrollviewer element named in XAML, using
        /// the same offset arithmetic, unless an inner element has already handled the event.
        /// </summary>
        private void ListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!e.Handled)
            {
                var delta = e.Delta;
                var vertical = scrollviewer.VerticalOffset;
                scrollviewer.ScrollToVerticalOffset(vertical - delta);
            }
        }

    }
}
