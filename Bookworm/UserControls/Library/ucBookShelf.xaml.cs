/*
 * Shows the signed-in user's bookshelf: one leading entry that carries the current library's
 * details, followed by the borrowed books read from the local SQLite store through
 * MainApp.dBSqlite, plus a panel for the book saved in settings as being read. GetAllListBooks
 * builds the item list and works out each book's remaining-loan text from its stored RemainDate
 * and GetDataDate. Click and menu handlers then open a book's detail page or the ereader, renew or
 * return a loan on the library's service, or resync the loans. Resyncing fetches the history from
 * the service, replaces the local rows for the current library, and redraws the list. Most actions
 * read or change static state on MainApp (current library, logged user and token, reading book)
 * and on BienChung before they switch what mainPanel shows.
 */
namespace Bookworm.UserControls.Library
{
    #region using

    using Bookworm.UserControls.Book;
    using Bookworm.Utils;
    using CustomEntity;
    using CustomEntity.Model;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Data.SQLite;
    using System.IO;
    using Bookworm.Properties;
    using Newtonsoft.Json;

    #endregion using

    /// <summary>
    /// Interaction logic for ucBookShelf.xaml
    /// </summary>
    public partial class ucBookShelf : UserControl
    {
        /// <summary>
        /// Host window; its mainPanel, ucHeader and ProcessingDialog are what every handler below
        /// drives.
        /// </summary>
        private MainApp _mainApp;
        /// <summary>
        /// Passed both as the log tag and as the nameObject argument to GetBookBorrowed, so it
        /// takes part in the local query as well as in logging.
        /// </summary>
        private string TAG = "ucBookShelf";

        /// <summary>
        /// Hàm khởi tạo.
        /// </summary>
        /// <param name="mainApp">Đối tượng MainWindown.</param>
        public ucBookShelf(MainApp mainApp)
        {
            // Must be assigned before InitializeComponent and GetListBook, because GetAllListBooks
            // and validateBookReading use _mainApp.
            _mainApp = mainApp;
            this.InitializeComponent();
            // Fills ListBooks and the reading panel straight away; GetReadingBook runs again at
            // the end of the constructor after the header subscription.
            this.GetListBook();

            // Marks this control as the header's active page before the header's reading-book
            // handlers are reset.
            _mainApp.ucHeader.ActivedUC = this.GetType().Name;
            // deleteCloseReadingBook runs before this instance adds its own CloseReadingBook
            // handler below.
            if (_mainApp.ucHeader != null)
                _mainApp.ucHeader.deleteCloseReadingBook();

            // xóa bộ nhớ tạm
            GC.Collect();

            // When the header reports that the reading book was closed, the reading panel and the
            // list are rebuilt.
            _mainApp.ucHeader.CloseReadingBook += UcHeader_CloseReadingBook;

            this.GetReadingBook();
        }

        /// <summary>
        /// Reloads the reading panel first, then the list; the list rebuild can clear the saved
        /// reading book again through validateBookReading.
        /// </summary>
        private void UcHeader_CloseReadingBook(object sender, EventArgs e)
        {
            this.GetReadingBook();
            this.GetAllListBooks(TAG);
        }

        /// <summary>
        /// Opens a borrowed book after checking, in this order, login, a real BookId, a local loan
        /// record and the time left on the loan.
        /// </summary>
        private void btnBookBorrow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An 'as' cast followed by an 'is' test: a sender that is not a Button throws
                // here, and that exception is logged by the catch.
                if ((sender as Button).DataContext is CustomEntity.Book)
                {
                    CustomEntity.Book book = (CustomEntity.Book)(sender as Button).DataContext;
                    // The chosen book is stored in BienChung before any check, so it stays set
                    // even when the checks below fail.
                    BienChung.Book = book;
                    // Kiểm tra xem user đã đăng nhập chưa
                    if (MainApp.LoggedUserID != 0)
                    {
                        // Items with BookId 0 fall through with no action or message.
                        if (book.BookId != 0)
                        {
                            // A book that has no local loan row for this user is removed from the
                            // local list, and the user is asked to resync.
                            if (MainApp.dBSqlite.HaveBook(book.BookId, MainApp.LoggedUserName))
                            {
                                // Lấy thời điểm lấy dữ liệu
                                DateTime getDataDate = !string.IsNullOrEmpty(book.GetDataDate) ? DateTime.Parse(book.GetDataDate) : DateTime.Now;
                                // Tạo mới đối tượng Library
                                Library library = new Library
                                {
                                    ID = book.LibraryId,
                                    Name = book.LibraryName,
                                    Domain = book.LibraryDomain,
                                    DonViID = book.DonViId
                                };
                                // Seconds passed since the loan data was fetched; when GetDataDate
                                // is empty, it is measured from now and comes to about zero.
                                double elapsedSeconds = DateTime.Now.Subtract(getDataDate).TotalSeconds;
                                // The book opens when the loan has no limit (-1) or time is still
                                // left. Example: RemainDate 3600 and 4000 s elapsed gives a
                                // negative value, clamped to 0, so the loan is treated as expired.
                                // A null RemainDate throws on .Value and is caught below.
                                if (book.RemainDate.Value == -1 || (book.RemainDate.Value - elapsedSeconds >= 0 ? book.RemainDate.Value - elapsedSeconds : 0) != 0)
                                {
                                    // The book's own library becomes the current one before its
                                    // theme is loaded, so later pages use that library.
                                    UtilContants.setCurrentLibrary(_mainApp, library);
                                    // Lấy thông tin thư viện
                                    UtilContants.GetThemeLibrary(_mainApp, library);

                                    // Without a token the header shows the login button instead of
                                    // the user menu; with one, it runs the normal post-login
                                    // setup.
                                    if (string.IsNullOrEmpty(MainApp.LoggedUserToken))
                                    {
                                        _mainApp.ucHeader.cbxUserMenu.Visibility = Visibility.Hidden;
                                        _mainApp.ucHeader.btnLogin.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        _mainApp.ucHeader.loginSucessCallback();
                                    }

                                    // A book that has not been downloaded cannot be read yet, so
                                    // its detail page opens instead.
                                    if (!book.IsDownload)
                                    {
                                        MainApp.currentProCode = book.BookCode;
                                        // BookId is turned into an int through its text; a value
                                        // outside the int range throws and is logged.
                                        _mainApp.RedirectBookDetail(int.Parse(book.BookId.ToString()), this);
                                    }
                                    else
                                    {
                                        // A new ereader is built only when no book is open or a
                                        // different BookCode is open; otherwise the existing
                                        // reader control is reused.
                                        if (MainApp.readingBook == null || !MainApp.readingBook.BookCode.Equals(book.BookCode))
                                        {
                                            BienChung.DataID = int.Parse(book.BookId.ToString());
                                            MainApp.currentProCode = book.BookCode;
                                            MainApp.currentProName = book.BookName;

                                            // The panel is cleared before the reader is added, so
                                            // it holds only one page.
                                            _mainApp.mainPanel.Children.Clear();
                                            // The ereader is built after BienChung.DataID and
                                            // MainApp.currentProCode are set, then the book is
                                            // recorded as the current reading book.
                                            ucEreader ereader = new ucEreader(_mainApp);
                                            UtilContants.setCurrentReadingBook(_mainApp, book);
                                            _mainApp.mainPanel.Children.Add(ereader);
                                        }
                                        else
                                        {
                                            // Kiểm tra xem sách có còn nữa không
                                            // Kiểm tra thông tin sách
                                            if (CheckStatusBook(book))
                                            {
                                                // Reusing MainApp.readingBook keeps the open reader
                                                // as it is, but only after the server check in
                                                // CheckStatusBook passes.
                                                _mainApp.mainPanel.Children.Clear();
                                                _mainApp.mainPanel.Children.Add(MainApp.readingBook);
                                            }

                                        }
                                    }
                                }
                                else
                                {
                                    // Expired loan: the user is told, the local row is deleted,
                                    // and the list is rebuilt so the book disappears from the
                                    // shelf.
                                    MessageBox.Show("Đã hết hạn mượn, hãy mượn lại hoặc gia hạn thêm", "Thông báo");

                                    // Only the local record is removed here; no return call goes
                                    // to the service.
                                    MainApp.dBSqlite.DeleteBorrowBook(book.BookCode);
                                    this.GetAllListBooks(TAG);
                                }
                            }
                            else
                            {
                                // Missing local loan row: the same local delete and refresh as the
                                // expired case, with a resync message.
                                MessageBox.Show("Xin hãy đồng bộ lại sách để biết sách nào bạn đang mượn", "Thông báo");
                                MainApp.dBSqlite.DeleteBorrowBook(book.BookCode);
                                this.GetAllListBooks(TAG);
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show("Bạn chưa đăng nhập", "Thông báo");
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure in the handler, including cast and parse errors, ends up here and
                // is logged.
                UtilContants.LogError(TAG, ex.Message, true);
            }
        }

        /// <summary>
        /// Sự kiện click chọn đọc.
        /// </summary>
        /// <param name="sender">Đối tượng được click.</param>
        /// <param name="e">Thông tin bổ sung về sự kiện, nếu có.</param>
        private void btnBookReaded_Click(object sender, RoutedEventArgs e)
        {
            // An empty domain sends the user to library selection; BookId 0 shows that library's
            // book list; a book whose folder is not yet unzipped opens its detail page; anything
            // else opens the reader.
            try
            {
                // Same 'as' cast as the borrow handler: a sender that is not a Button throws and
                // is logged.
                if ((sender as Button).DataContext is CustomEntity.Book)
                {
                    CustomEntity.Book book = (CustomEntity.Book)(sender as Button).DataContext;
                    // Built from the item's own fields, so it may differ from
                    // MainApp.currentLibrary.
                    Library library = new Library
                    {
                        ID = book.LibraryId,
                        Domain = book.LibraryDomain,
                        DonViID = book.DonViId,
                        Name = book.LibraryName
                    };
                    // Kiểm tra xem có được truyền vào domain hay chưa
                    if (string.IsNullOrEmpty(book.LibraryDomain))
                    {
                        // The leading entry gets an empty domain when no current library is set,
                        // so clicking it leads here.
                        _mainApp.mainPanel.Children.Clear();
                        _mainApp.mainPanel.Children.Add(new UserControls.Library.ucChoseLib(_mainApp));
                    }
                    else
                    {
                        // Khi sách có nhưng lại bị xóa một cách thủ công.
                        if (book.BookId == 0)
                        {
                            // BookId 0 makes the item's library current and rebuilds the header
                            // tabs before showing a book list.
                            UtilContants.setCurrentLibrary(_mainApp, library);
                            _mainApp.ucHeader.SetTabs();

                            // A list page the header already holds is reused, and its type name is
                            // recorded as active; otherwise a new list page is requested.
                            if (_mainApp.ucHeader.UCListBook != null)
                            {
                                _mainApp.RedirectToPage(_mainApp.ucHeader.UCListBook);
                                _mainApp.ucHeader.ActivedUC = _mainApp.ucHeader.UCListBook.GetType().Name;
                            }
                            else
                            {
                                _mainApp.RedirectToListBook();
                            }
                            // Returns so that the reader code below never runs for BookId 0.
                            return;
                        }
                        else if (!Directory.Exists(Common.FOLDER_UNZIP + book.BookCode))
                        {
                            // Lưu thông tin sẽ xem vào lớp BienChung
                            BienChung.DataID = int.Parse(book.BookId.ToString());

                            // Lấy thông tin thư viện
                            UtilContants.setCurrentLibrary(_mainApp, library);
                            // Library and theme are set before the redirect so the detail page
                            // uses this book's library.
                            UtilContants.GetThemeLibrary(_mainApp, library);

                            // Lấy thông tin sách điện tử

                            _mainApp.ucHeader.PreviousUserControl = this;
                            // The header records this shelf as the page to go back to before the
                            // detail page opens.
                            _mainApp.ucHeader.ActivedUC = this.GetType().Name;
                            _mainApp.RedirectBookDetail(int.Parse(book.BookId.ToString()), this);
                            // Stops here so that no reader is created for a book without unpacked
                            // files.
                            return;
                        }

                        // Unlike btnBookBorrow_Click, this path checks neither the loan time nor
                        // the server before opening the reader.
                        BienChung.DataID = int.Parse(book.BookId.ToString());
                        MainApp.currentProCode = book.BookCode;
                        // The reader is created after DataID and currentProCode are set;
                        // currentProName is set before the page switch.
                        ucEreader ereader = new ucEreader(_mainApp);

                        MainApp.currentProName = book.BookName;
                        // RedirectToPage is used here instead of clearing mainPanel by hand.
                        _mainApp.RedirectToPage(ereader);
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse and cast failures are logged the same way as in the other handlers.
                UtilContants.LogError(TAG, ex.Message, true);
            }
        }

        /// <summary>
        /// Shows the processing dialog on press; the work runs on release, and each path in
        /// BtnReLoad_PreviewMouseUp hides the dialog again.
        /// </summary>
        private void BtnReLoad_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _mainApp.ProcessingDialog.ShowHandlerDialog();
        }

        /// <summary>
        /// Sự kiện load lại thông tin truy vấn từ Services.
        /// </summary>
        /// <param name="sender">Đối tượng được click.</param>
        /// <param name="e">Thông tin bổ sung về sự kiện, nếu có.</param>
        private void BtnReLoad_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The resync runs on the UI thread between the dialog's show and hide calls.
            try
            {
                // With no current library there is nothing to sync, so library selection opens.
                if (MainApp.currentLibrary == null)
                {
                    _mainApp.mainPanel.Children.Clear();
                    _mainApp.mainPanel.Children.Add(new UserControls.Library.ucChoseLib(_mainApp));
                }
                else
                {
                    // Syncing needs a login token, because the history URL from getUrlBookBorrow
                    // includes it.
                    if (MainApp.currentLibrary == null || string.IsNullOrEmpty(MainApp.LoggedUserToken))
                    {
                        MessageBox.Show(Application.Current.MainWindow, "Bạn cần đăng nhập để đồng bộ lại dữ liệu sách đã mượn");
                    }
                    else
                    {
                        // Pulls the loan history from the service, rewrites the local rows and
                        // redraws the list.
                        this.LoadBookReceived();
                    }
                }

                // Hidden on the normal path here and again in the catch, so the dialog does not
                // stay open after an error.
                _mainApp.ProcessingDialog.HideHandlerDialog();
            }
            catch (Exception ex)
            {
                UtilContants.LogError(TAG, ex.Message, true);
                _mainApp.ProcessingDialog.HideHandlerDialog();
            }
        }

        /// <summary>
        /// Kiểm tra xem sách còn trong thư viện hay không
        /// </summary>
        /// <param name="book"></param>
        /// <returns></returns>
        private bool CheckStatusBook(CustomEntity.Book book)
        {
            // Starts as true: reading is refused only for a stored RemainDate of 0 or a CO04
            // reply; any other reply code lets reading go on.
            bool isContinueRead = true;
            // Compares the stored RemainDate itself, without subtracting the seconds elapsed as
            // the borrow handler does.
            if(book.RemainDate == 0)
            {
                MessageBox.Show(Application.Current.MainWindow, "Sách đã quá hạn vui lòng gia hạn");
                isContinueRead = false;
            }
            else
            {
                // URL shape: domain + "/cbs/products/getHistory/" + user name + "/" + BookId, e.g.
                // "D/cbs/products/getHistory/u/42".
                CheckBookServiceResult result = UtilContants.GetDataFromServices<CheckBookServiceResult>(book.LibraryDomain + "/cbs/products/getHistory/" + book.UserName + "/" + book.BookId, Common.RequestMethod.GET, Common.API_KEY);
                // A null CheckOfflineResult leaves isContinueRead true, so the reader opens.
                if (result.CheckOfflineResult != null)
                {
                    // On LG02 the user is logged in again with the book's stored credentials; if
                    // ReloginUser returns LG01, the whole check runs again recursively and its
                    // result is used.
                    if (result.CheckOfflineResult.ValidateMessage.VMCode == "LG02")
                    {
                        // Thực hiện đăng nhập lại nếu đồng ý
                        if (UtilContants.ReloginUser(book.UserName, book.Password).Equals("LG01"))
                        {
                            // Kiểm tra lại thông tin sách
                            isContinueRead = this.CheckStatusBook(book);
                        }
                    }
                    else if (result.CheckOfflineResult.ValidateMessage.VMCode == "CO04")
                    {
                        // On CO04 the server's message is shown, the book is removed locally, and
                        // reading is refused.
                        MessageBox.Show(Application.Current.MainWindow, result.CheckOfflineResult.ValidateMessage.Message, "Thông báo");
                        // GiveBookLocal removes the loan locally without telling the service.
                        this.GiveBookLocal(book);
                        isContinueRead = false;
                    }
                }
            }
            // A failed relogin after LG02 leaves this true.
            return isContinueRead;
        }

        /// <summary>
        /// Does the local half of a return: deletes the loan row, redraws the list, updates the
        /// detail page's buttons, deletes the unpacked folder, and closes the reading tab if this
        /// was the book being read.
        /// </summary>
        private void GiveBookLocal(CustomEntity.Book book)
        {
            // Bắt đầu trả sách
            MainApp.dBSqlite.DeleteBorrowBook(book.BookCode);

            // The list is redrawn right after the delete so the returned book is gone before the
            // other cleanup runs.
            this.GetAllListBooks(TAG);

            // Chỉnh nút bên chi tiết sách.
            try
            {
                // Only a detail page held by the header has its buttons refreshed; other page
                // types are skipped.
                if (_mainApp.ucHeader.UCListBook != null && _mainApp.ucHeader.UCListBook is ucBookDetail)
                {
                    (_mainApp.ucHeader.UCListBook as ucBookDetail).ConfigButtonControl();
                }

                // xóa thư mục chưa sách.
                string directoryPath = string.Format("{0}{1}", Common.FOLDER_UNZIP, book.BookCode);
                // The folder is deleted only if it exists; any error here or in
                // ConfigButtonControl is swallowed so the reading-tab step still runs.
                if (Directory.Exists(directoryPath))
                {
                    UtilContants.DeleteDirectory(directoryPath);
                }
            }
            catch (Exception) { }

            // Lấy thông tin sách đang đọc
            CustomEntity.Book readingBook = Properties.Settings.Default.ReadingBook;
            // Books are matched by BookCode; the tab closes only when the returned book is the
            // saved reading book.
            if (readingBook != null && book.BookCode.Equals(readingBook.BookCode))
            {
                _mainApp.ucHeader.CloseReadingBookTab();
            }
        }

        /// <summary>
        /// Lấy danh sách sách đã mượn
        /// </summary>
        public void GetAllListBooks(string nameObject)
        {
            // Tạo danh sách sách đang mượn và đang đọc.
            List<CustomEntity.Book> AllBooks = new List<CustomEntity.Book>
            {
                new CustomEntity.Book() { VisibleContextMenu = "Hidden", VisibleDownloadIcon = "Hidden", LibraryName = MainApp.currentLibrary != null ? MainApp.currentLibrary.Name : string.Empty, LibraryDomain = MainApp.currentLibrary != null ? MainApp.currentLibrary.Domain : string.Empty, LibraryId = MainApp.currentLibrary != null ? MainApp.currentLibrary.ID : 0 }, // Tạo mục đầu tiền là mục mượn
            };

            // Tạo danh sách sách đang mượn
            List<CustomEntity.Book> borrowingList = MainApp.dBSqlite.GetBookBorrowed(nameObject, MainApp.LoggedUserName);
            // Each borrowed book is given its display settings: image size 150x199, a visible
            // context menu, and a download icon only when IsDownload is set.
            if (borrowingList != null && borrowingList.Count > 0)
            {
                foreach (CustomEntity.Book book in borrowingList)
                {
                    book.WithImage = "150";
                    book.HeightImage = "199";
                    book.VisibleContextMenu = "Visible";

                    // The icon's visibility follows IsDownload, the same flag that decides between
                    // detail page and reader in btnBookBorrow_Click.
                    if (book.IsDownload)
                    {
                        book.VisibleDownloadIcon = "Visible";
                    }
                    else
                    {
                        book.VisibleDownloadIcon = "Hidden";
                    }

                    // Lấy thời điểm lấy dữ liệu
                    DateTime getDataDate = !string.IsNullOrEmpty(book.GetDataDate) ? DateTime.Parse(book.GetDataDate) : DateTime.Now;
                    // Same elapsed-seconds rule as btnBookBorrow_Click, so the shelf text and the
                    // open check agree.
                    double elapsedSeconds = DateTime.Now.Subtract(getDataDate).TotalSeconds;

                    // Stays empty when RemainDate is null, so such books show no loan text.
                    string canMuonBox = String.Empty;


                    // RemainDate is in seconds, measured at GetDataDate.
                    if (book.RemainDate != null)
                    {
                        // Thời gian còn lại.
                        double remainTimeV;
                        // Time left is RemainDate minus elapsed, floored at 0. Example: 864000 s
                        // with 2 days (172800 s) elapsed leaves 691200 s.
                        if (book.RemainDate.Value != -1)
                        {
                            remainTimeV = book.RemainDate.Value >= elapsedSeconds ? book.RemainDate.Value - elapsedSeconds : 0;
                        }
                        else
                        {
                            // -1 passes through unchanged to mean "no limit".
                            remainTimeV = -1;
                        }

                        // Xử lý điều kiện
                        switch (remainTimeV)
                        {
                            // 0 means the loan has expired; the borrow handler rejects this same
                            // case.
                            case 0:
                                canMuonBox = "Hết hạn mượn";
                                break;
                            // -1 gives the unlimited-loan text.
                            case -1:
                                canMuonBox = "Không giới hạn";
                                break;
                            default:
                                {
                                    // Only whole days are shown: 691200 s is 8 days and shows as
                                    // 8; anything under one day shows 0 days.
                                    TimeSpan timeSpan = TimeSpan.FromSeconds(remainTimeV);
                                    canMuonBox = string.Format("Còn {0} ngày", timeSpan.Days.ToString());
                                }
                                break;
                        }
                    }

                    book.RemainDateText = canMuonBox;
                }
            }
            // Borrowed books follow the leading library entry, so index 0 is always that entry.
            AllBooks.AddRange(borrowingList);

            // The old source is detached before the new list is bound.
            ListBooks.ItemsSource = null;
            ListBooks.ItemsSource = AllBooks;
            // Runs after binding, so it checks the same list the user sees.
            this.validateBookReading(AllBooks);
        }

        /// <summary>
        /// Clears the saved reading book when it belongs to the current library but is no longer
        /// among the shelf's books.
        /// </summary>
        private void validateBookReading(List<CustomEntity.Book> books)
        {
            CustomEntity.Book readingBook = Properties.Settings.Default.ReadingBook;
            if (readingBook != null)
            {
                // books[0] is the leading entry, so this compares the reading book's LibraryId
                // with the current library's ID; a reading book from another library is kept.
                if (books.Count == 0 || (books[0].LibraryId == readingBook.LibraryId && !books.Exists(x => x.BookId == readingBook.BookId)))
                {
                    // Clearing the setting first makes GetReadingBook empty the reading panel.
                    UtilContants.setCurrentReadingBook(_mainApp, null);
                    this.GetReadingBook();
                }
            }
        }

        /// <summary>
        /// Lấy danh sách sách đã mượn
        /// </summary>
        public void GetListBook()
        {
            // The list is built first; it may clear the saved reading book before the panel is
            // drawn.
            this.GetAllListBooks(TAG);

            // Draws the reading panel from settings after any clearing done by the list build.
            this.GetReadingBook();
        }

        /// <summary>
        /// Lấy danh sách sách đã mượn Sử dụng service
        /// </summary>
        /// <param name="url">Đường dẫn gọi service.</param>
        /// <param name="unitId">Đơn vị của thư viện.</param>
        public ViewHistoryBResult GetListBookFromService(string url, string unitId)
        {
            // Asks the service for the user's loan history of one unit; the token comes from
            // MainApp inside getUrlBookBorrow.
            ViewHistoryBServiceResult viewHistoryBServices = UtilContants.GetDataFromServices<ViewHistoryBServiceResult>(this.getUrlBookBorrow(url, unitId), Common.RequestMethod.GET, Common.API_KEY);
            // Only an LG02 reply starts a relogin; other codes are returned as they are.
            if (viewHistoryBServices.ViewHistoryBResult.ValidateMessage != null && viewHistoryBServices.ViewHistoryBResult.ValidateMessage.VMCode == "LG02")
            {
                // The relogin prompt is skipped when IsKeepLoggedIn is set; otherwise the user has
                // to confirm it.
                if (MainApp.IsKeepLoggedIn || UtilContants.ShowMessage(viewHistoryBServices.ViewHistoryBResult.ValidateMessage.Message, "Đăng nhập lại", "Hủy"))
                {
                    // Null credentials are passed here, unlike CheckStatusBook, which passes the
                    // book's stored user name and password.
                    string loginResult = UtilContants.ReloginUser(null, null);
                    // On LG01 the history is fetched once more; another LG02 is then returned
                    // without a further retry.
                    if (loginResult.Equals("LG01"))
                    {
                        // Kiểm tra lại thông tin sách
                        viewHistoryBServices = UtilContants.GetDataFromServices<ViewHistoryBServiceResult>(this.getUrlBookBorrow(url, unitId), Common.RequestMethod.GET, Common.API_KEY);
                    }
                    else
                    {
                        // Shows the relogin result text when it is not LG01.
                        MessageBox.Show(Application.Current.MainWindow, loginResult);
                    }
                }
            }

            // The result returned is from the last fetch, the retried one when a relogin
            // succeeded.
            return viewHistoryBServices.ViewHistoryBResult;
        }

        /// <summary>
        /// The reading panel binds to the book saved in application settings, or to nothing.
        /// </summary>
        public void GetReadingBook()
        {
            Book book = Properties.Settings.Default.ReadingBook;
            if(book == null)
            {
                // A null DataContext empties the panel's bindings.
                this.BodyReadingBook.DataContext = null;
                return;
            } 
            // Sets the saved book as the panel's DataContext for its bindings.
            this.BodyReadingBook.DataContext = book;
        }

        /// <summary>
        /// Trả đường dẫn lấy thông tin mượn sách.
        /// </summary>
        /// <param name="domain">Tên miền đầy đủ của thư viện cần lấy dữ liệu.</param>
        /// <param name="unitId">Đơn vị cần lấy thông tin.</param>
        /// <returns>URL.</returns>
        public string getUrlBookBorrow(string domain, string unitId)
        {
            // Example: domain "D", token "T", unitId "5" gives "D/cbs/users/GetHistoryB/T/5"; the
            // domain is expected to have no trailing slash.
            return domain + "/cbs/users/GetHistoryB/" + string.Format("{0}/{1}", MainApp.LoggedUserToken, unitId);
        }

        /// <summary>
        /// Thêm sách mượn vào cơ sở dữ liệu.
        /// </summary>
        /// <param name="url">Đường dẫn lấy service.</param>
        /// <param name="unitId">Đơn vị lấy dữ liệu</param>
        public ViewHistoryBResult InsertBookFromServiceToDatabase(string url, string unitId)
        {
            // Lấy danh sách sách từ server.
            ViewHistoryBResult viewHistoryBResult = this.GetListBookFromService(url, unitId);
            // Only rows with a nonzero BookId are stored; rows with BookId 0 are dropped.
            List<CustomEntity.Book> books = new List<CustomEntity.Book>();
            // Any non-null history, even an empty one, clears the current library's local loans,
            // so a sync with no loans empties the shelf.
            if (viewHistoryBResult.HistoryList != null)
            {
                // Xóa dữ liệu sách mượn chưa lưu trước đó trên Database.
                MainApp.dBSqlite.DeleteAllBooks(MainApp.currentLibrary.ID);
            }
            // DeleteAllBooks runs a second time just before the insert, so the stored rows end up
            // exactly equal to the filtered history.
            if (viewHistoryBResult.HistoryList != null && viewHistoryBResult.HistoryList.Count > 0)
            {
                // FindAll keeps the server's order for the rows that pass.
                books = viewHistoryBResult.HistoryList.FindAll(x => x.BookId != 0);
                if (books.Count > 0)
                {
                    // Xóa dữ liệu sách mượn chưa lưu trước đó trên Database.
                    MainApp.dBSqlite.DeleteAllBooks(MainApp.currentLibrary.ID);

                    // Thêm sách vào Database.
                    MainApp.dBSqlite.InsertBooks(books);
                }
            }

            // Returns null on every path; LoadBookReceived ignores the result.
            return null;
        }

        /// <summary>
        /// Load thông tin sách đã mượn.
        /// </summary>
        private void LoadBookReceived()
        {
            // Uses MainApp.currentLibrary, so callers must make sure it is set; BtnReLoad checks
            // this, Mnu_ExtendBook_Click does not.
            string domain = MainApp.currentLibrary.Domain;
            // The unit ID is sent as text in the history URL.
            string unitId = MainApp.currentLibrary.DonViID.ToString();

            // Thêm sách mượn vào cơ sở dữ liệu.
            this.InsertBookFromServiceToDatabase(domain, unitId);

            // The list is redrawn from the local store after the sync, so the shelf shows whatever
            // the sync wrote.
            this.GetAllListBooks(TAG);
        }

        /// <summary>
        /// Bắt sự kiện gia hạn sách.
        /// </summary>
        /// <param name="sender">Đối tượng được click.</param>
        /// <param name="e">Thông tin bổ sung về sự kiện, nếu có.</param>
        private void Mnu_ExtendBook_Click(object sender, RoutedEventArgs e)
        {
            // The token is read once at the start; renewal is refused without it and tells the
            // user which account to log in with.
            string token = MainApp.LoggedUserToken;

            try
            {
                // A sender that is not a MenuItem throws here and is logged.
                if ((sender as MenuItem).DataContext is CustomEntity.Book)
                {
                    CustomEntity.Book book = (CustomEntity.Book)(sender as MenuItem).DataContext;

                    if (string.IsNullOrEmpty(token))
                    {
                        MessageBox.Show(Application.Current.MainWindow, string.Format("Bạn phải đăng nhập vào tài khoản {0} để gia hạn sách", book.UserName), "Thông báo");
                    }
                    else
                    {
                        // URL shape: domain + "/cbs/User/Extend/" +
                        // token/BookId/DonViId/LibraryId, sent with the shared API key.
                        BookextendServiceResult bookextendServices = UtilContants.GetDataFromServices<BookextendServiceResult>(book.LibraryDomain.ToString() + "/cbs/User/Extend/" + string.Format("{0}/{1}/{2}/{3}", token, book.BookId, book.DonViId, book.LibraryId), Common.RequestMethod.GET, Common.API_KEY);
                        // The server's message is shown whatever the result code.
                        MessageBox.Show(Application.Current.MainWindow, bookextendServices.BookextendResult.Message, "Thông báo");
                        // On GT01 the full loan history is synced again, so the new remaining time
                        // comes from the server rather than being computed here.
                        if (bookextendServices.BookextendResult.VMCode.Equals("GT01"))
                        {
                            // The resync uses the current library, not the book's own library.
                            this.LoadBookReceived();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UtilContants.LogError(TAG, ex.Message, true);
            }
        }

        /// <summary>
        /// Bắt sự kiện trả sách.
        /// </summary>
        /// <param name="sender">Đối tượng được click.</param>
        /// <param name="e">Thông tin bổ sung về sự kiện, nếu có.</param>
        private void Mnu_GiveBook_Click(object sender, RoutedEventArgs e)
        {
            // Asks for confirmation, calls the return service, and on success does the same local
            // cleanup as GiveBookLocal.
            try
            {
                // A sender that is not a MenuItem throws here and is logged.
                if ((sender as MenuItem).DataContext is CustomEntity.Book)
                {
                    CustomEntity.Book book = (CustomEntity.Book)(sender as MenuItem).DataContext;

                    // Built from the book's stored user name, not from the login token, so it does
                    // not need a current session.
                    string url = book.LibraryDomain + "/cbs/User/ReturnUN/" + book.UserName + "/" + book.BookId + "/" + book.DonViId;

                    // The service is called only when the user confirms.
                    if (this.ShowMessage("Bạn có chắc chắn sẽ trả cuốn sách này? Nếu bạn trả thì cuốn sách này sẽ được xóa khỏi giá sách!"))
                    {
                        // A null reply or a missing bookReturnResult throws and is logged by the
                        // outer catch.
                        BookResult bookResult = UtilContants.GetDataFromServices<BookResult>(url, Common.RequestMethod.GET, Common.API_KEY);
                        MessageBox.Show(Application.Current.MainWindow, bookResult.bookReturnResult.Message, "Thông báo");
                        // Only GT01 removes the book locally; for other codes the server's message
                        // is shown and the shelf stays as it is.
                        if (bookResult.bookReturnResult.VMCode.Equals("GT01"))
                        {
                            // Bắt đầu trả sách
                            MainApp.dBSqlite.DeleteBorrowBook(book.BookCode);

                            // The list is redrawn before the folder is deleted and the reading tab
                            // closed, as in GiveBookLocal.
                            this.GetAllListBooks(TAG);

                            // Chỉnh nút bên chi tiết sách.
                            try
                            {
                                // Errors from the detail-page refresh or from deleting the folder
                                // are swallowed so the reading-tab check still runs.
                                if (_mainApp.ucHeader.UCListBook != null && _mainApp.ucHeader.UCListBook is ucBookDetail)
                                {
                                    (_mainApp.ucHeader.UCListBook as ucBookDetail).ConfigButtonControl();
                                }

                                // xóa thư mục chưa sách.
                                string directoryPath = string.Format("{0}{1}", Common.FOLDER_UNZIP, book.BookCode);
                                // The folder path is built the same way as in
                                // btnBookReaded_Click's unpack check.
                                if (Directory.Exists(directoryPath))
                                {
                                    UtilContants.DeleteDirectory(directoryPath);
                                }
                            }
                            catch (Exception) { }

                            // Lấy thông tin sách đang đọc
                            CustomEntity.Book readingBook = Properties.Settings.Default.ReadingBook;
                            // The reading tab closes only when the returned BookCode is the one
                            // saved as the reading book.
                            if (readingBook != null && book.BookCode.Equals(readingBook.BookCode))
                            {
                                _mainApp.ucHeader.CloseReadingBookTab();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged with false, unlike the other handlers in this control, which pass true.
                UtilContants.LogError(TAG, ex.Message, false);
            }
        }

        /// <summary>
        /// Xử lý trả sách.
        /// </summary>
        /// <param name="url">Đường dẫn tới url</param>
        /// <returns></returns>
        public bool ProcessBorrowBook(string url)
        {
            try
            {
                // True only for a GT01 reply; any other code, a null reply or a thrown error gives
                // false.
                if (UtilContants.GetDataFromServices<BookResult>(url, Common.RequestMethod.GET, Common.API_KEY).bookReturnResult.VMCode.Equals("GT01"))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // The error is logged and the method goes on to return false.
                UtilContants.LogError(TAG, ex.Message, true);
            }

            return false;
        }

        /// <summary>
        /// Đưa ra thông báo xử lý
        /// </summary>
        /// <param name="message">Thông báo cần hiển thị</param>
        /// <returns>True nếu bấm đồng ý. ngược lại là False</returns>
        public bool ShowMessage(string message)
        {
            // Uses an OK/Cancel box owned by the main window.
            MessageBoxResult messageResult = MessageBox.Show(Application.Current.MainWindow, message, "Thông báo", MessageBoxButton.OKCancel);

            // Every result except Cancel counts as confirmation.
            if (!messageResult.Equals(MessageBoxResult.Cancel)) // Mã trả về là true khi người dùng chọn yes. Ngược lại là False
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public void ShowMessageSuccess()
        {
            // Fixed success message for a returned document; no method in this control calls it.
            MessageBox.Show(Application.Current.MainWindow, "Trả tài liệu thành công", "Thông báo", MessageBoxButton.OK);
        }

        /// <summary>
        /// Opens the detail page for the menu's book with this shelf recorded as the way back; no
        /// library or theme is set first, unlike btnBookReaded_Click.
        /// </summary>
        private void Mnu_detailBook_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A sender that is not a MenuItem throws here and is logged.
                if ((sender as MenuItem).DataContext is CustomEntity.Book)
                {
                    CustomEntity.Book book = (CustomEntity.Book)(sender as MenuItem).DataContext;

                    // PreviousUserControl and ActivedUC are set before the redirect so the header
                    // can return here.
                    _mainApp.ucHeader.PreviousUserControl = this;
                    _mainApp.ucHeader.ActivedUC = this.GetType().Name;
                    // BookId is turned into an int through its text; an out-of-range value throws
                    // and is logged.
                    _mainApp.RedirectBookDetail(int.Parse(book.BookId.ToString()), this);
                }
            }
            catch (Exception ex)
            {
                // Logs with the control's tag and the exception message only.
                UtilContants.LogError(TAG, ex.Message, true);
            }
        }
    }
}
