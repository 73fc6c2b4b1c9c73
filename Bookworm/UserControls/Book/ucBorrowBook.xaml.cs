/*
 * Shows either the logged-in user's borrowed books or their place holds, depending on the mode
 * given to the constructor. In borrowed mode it first fetches the borrowing history from the
 * library's web service and replaces the current library's books in the local SQLite store. It
 * then reads the borrowed list back from that store and binds it. In hold mode it binds the
 * service response directly. All calls take the domain, token and user name from static MainApp
 * fields, so those must be set before this control is built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Bookworm.Properties;
using Bookworm.Utils;
using Bookworm.UserControls.Book;
using CustomEntity;
using CustomEntity.Model;
using static CustomEntity.Common;

namespace Bookworm.UserControls.Book
{
    /// <summary>
    /// Interaction logic for ucBorrowBook.xaml
    /// </summary>
    public partial class ucBorrowBook : UserControl
    {
        /// <summary>
        /// Host window, used for its header, main panel and detail navigation.
        /// </summary>
        MainApp _mainApp;
        /// <summary>
        /// Used as the log tag and also as the nameObject argument to GetBookBorrowed.
        /// </summary>
        string TAG = "ucBorrowBook";
        public ucBorrowBook(MainApp mainApp, UcBookMode mode)
        {
            this._mainApp = mainApp;
            this.InitializeComponent();
            // Sets the header's active item to this type's name.
            _mainApp.ucHeader.ActivedUC = this.GetType().Name;
            // Any mode other than Borrowed loads the place holds.
            if (mode == UcBookMode.Borrowed)
            {
                this.LoadDataBorrowBook();
            }
            else
            {
                this.LoadDataOrderBook();
            }
        }

        private void BookCard_MouseEnter(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Hand;
        }

        private void BookCard_MouseLeave(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Books not yet downloaded open the detail page. Downloaded books replace the main panel's
        /// content with the reader.
        /// </summary>
        private void BookCard_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Cards whose DataContext is not a Book are ignored.
                if (((FrameworkElement)sender).DataContext is CustomEntity.Book)
                {
                    CustomEntity.Book book = (CustomEntity.Book)((FrameworkElement)sender).DataContext;

                    if (!book.IsDownload)
                    {
                        MainApp.currentProCode = book.BookCode;
                        // int.Parse on the id's string form throws if the id does not fit in an
                        // int. The catch below logs that instead of letting it leave the event
                        // handler.
                        _mainApp.RedirectBookDetail(int.Parse(book.BookId.ToString()), this);
                    }
                    else
                    {
                        BienChung.DataID = int.Parse(book.BookId.ToString());
                        MainApp.currentProCode = book.BookCode;
                        MainApp.currentProName = book.BookName;

                        // Clearing the panel first leaves the new reader as its only child.
                        _mainApp.mainPanel.Children.Clear();

                        ucEreader ucEreader = new ucEreader(_mainApp);
                        UtilContants.setCurrentReadingBook(_mainApp, book);
                        _mainApp.mainPanel.Children.Add(ucEreader);
                    }
                }
            }catch(Exception ex)
            {
                UtilContants.LogError(TAG,ex.Message, true);
            }
        }

        private void BtnAccount_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void BtnBookOrder_Click(object sender, RoutedEventArgs e)
        {
            this.LoadDataOrderBook();

        }

        private void btnDownloadBook_Click(object sender, RoutedEventArgs e)
        {

        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BtnReLoadBookBorrow_Click(object sender, RoutedEventArgs e)
        {
            this.LoadDataBorrowBook();
        }
        /// <summary>
        /// The sync must run before the read so the list reflects the server. If either step
        /// throws, the error is logged and the list keeps what it showed before.
        /// </summary>
        private void LoadDataBorrowBook()
        {
            try
            {
                string url = MainApp.currentLibrary.Domain;
                string token = MainApp.LoggedUserToken;
                string unitId = MainApp.currentLibrary.DonViID.ToString();
                this.InsertBookFromServiceToDatabase(url, token, unitId);
                this.GetAllListBooks(TAG);
            }catch(Exception ex)
            {
                UtilContants.LogError(TAG, ex.Message, true);
            }
        }

        /// <summary>
        /// Each VisibleDownloadIcon is set to "Hidden" for downloaded books and "Visible"
        /// otherwise. When no rows come back, ItemsSource is left untouched, so the previous items
        /// stay on screen.
        /// </summary>
        public void GetAllListBooks(string nameObject)
        {
            List<CustomEntity.Book> listBooks = new List<CustomEntity.Book>();

           listBooks = MainApp.dBSqlite.GetBookBorrowed(nameObject, MainApp.LoggedUserName);
            if (listBooks.Count > 0)
            {
                foreach (var item in listBooks)
                {
                    if (item.IsDownload)
                    {
                        item.VisibleDownloadIcon = "Hidden";
                    }
                    else
                    {
                        item.VisibleDownloadIcon = "Visible";

                    }
                }

                // Dispatcher.Invoke runs the assignment on the list's UI thread.
                this.lvListBooks.Dispatcher.Invoke(() => {
                    lvListBooks.ItemsSource = listBooks;
                });
            }
        }
        /// <summary>
        /// Builds the address as domain + "/cbs/users/GetHistoryB/{token}/{unitId}". For example,
        /// token "abc" and unit "5" end in "/GetHistoryB/abc/5".
        /// </summary>
        public ViewHistoryBResult GetListBookFromService(string url, string token, string unitId)
        {
            ViewHistoryBServiceResult viewHistoryB = UtilContants.GetDataFromServices<ViewHistoryBServiceResult>(string.Format(url + "/cbs/users/GetHistoryB/{0}/{1}", token, unitId), RequestMethod.GET, "");
            return viewHistoryB.ViewHistoryBResult;
        }
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }
        /// <summary>
        /// Changes the local store only when the service returns a history list. The service result
        /// is returned either way.
        /// </summary>
        public ViewHistoryBResult InsertBookFromServiceToDatabase(string url, string token, string unitId)
        {

            ViewHistoryBResult viewHistoryB = GetListBookFromService(url, token, unitId);
            List<CustomEntity.Book> books = new List<CustomEntity.Book>();
            if (viewHistoryB != null && viewHistoryB.HistoryList != null)
            {
                // Entries with BookId 0 are dropped before storing.
                books = viewHistoryB.HistoryList.FindAll(x => x.BookId != 0);
                // Delete-then-insert replaces this library's books instead of merging, so books
                // missing from the new history disappear locally.
                MainApp.dBSqlite.DeleteAllBooks(MainApp.currentLibrary.ID);
                MainApp.dBSqlite.InsertBooks(books);
            }
            return viewHistoryB;
        }

        private void ListViewItemGetBookBorrow_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Binds the holds straight from the service without touching SQLite.
        /// </summary>
        private void LoadDataOrderBook()
        {

            try
            {
                string url = MainApp.currentLibrary.Domain;
                string token = MainApp.LoggedUserToken;

                // Address is domain + "/cbs/products/get.json/GetPlaceHolding/" + token, joined
                // without extra separators.
                ViewPlaceHoldingResult viewPlaceHoldingResult = UtilContants.GetDataFromServices<ViewPlaceHoldingResult>(string.Format("{0}{1}{2}", url, "/cbs/products/get.json/GetPlaceHolding/", token), RequestMethod.GET, "");
                // A missing result binds null, which empties the list.
                lvListBooksPlaceHolding.ItemsSource = viewPlaceHoldingResult.PlaceHoldingResult != null ? viewPlaceHoldingResult.PlaceHoldingResult.Books : null;
                if (viewPlaceHoldingResult.PlaceHoldingResult == null ||
                    viewPlaceHoldingResult.PlaceHoldingResult.Books == null ||
                    viewPlaceHoldingResult.PlaceHoldingResult.Books.Count <= 0)
                {
                    // A message is shown only when there are no books and the server sent a
                    // validation message.
                    if (viewPlaceHoldingResult.PlaceHoldingResult != null && viewPlaceHoldingResult.PlaceHoldingResult.ValidateMessage != null)
                    {
                        MessageBox.Show(Application.Current.MainWindow, viewPlaceHoldingResult.PlaceHoldingResult.ValidateMessage.Message);
                    }
                }
            }
            catch (Exception e)
            {
                UtilContants.LogError(TAG, e.Message, true);
            }
        }

        private void LstViewGetBookBorrow_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Cancels the hold for the book behind the clicked menu item, then shows the server's
        /// message and reloads the holds.
        /// </summary>
        private void MnCancelPlaceHolding_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if ((sender as MenuItem).DataContext is CustomEntity.Book)
                {
                    CustomEntity.Book book = (CustomEntity.Book)(sender as MenuItem).DataContext;
                    // For example, token "abc", book 12 and unit 5 give
                    // ".../CancelPlaceHold/abc/12/5".
                    string url = string.Format("{0}{1}{2}/{3}/{4}", MainApp.currentLibrary.Domain, "/cbs/products/CancelPlaceHold/", MainApp.LoggedUserToken, book.BookId, MainApp.currentLibrary.DonViID);
                    CancelPlacingHoldServiceResult cancelPlacingHoldServiceResult = UtilContants.GetDataFromServices<CancelPlacingHoldServiceResult>(url, RequestMethod.GET, "");
                    // With no result object, no message is shown and the list is not reloaded.
                    if (cancelPlacingHoldServiceResult != null && cancelPlacingHoldServiceResult.CancelPlacingHoldResult != null)
                    {
                        MessageBox.Show(Application.Current.MainWindow, cancelPlacingHoldServiceResult.CancelPlacingHoldResult.Message);
                        this.LoadDataOrderBook();
                    }
                }
            }
            catch (Exception ex)
            {
                UtilContants.LogError(TAG, ex.Message, true);
            }
        }


        private void Mnu_DeleteBook_Click(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Shows an OK/Cancel box and returns true for any result other than Cancel.
        /// </summary>
        public bool ShowMessage(string message)
        {

            if (!MessageBox.Show(Application.Current.MainWindow, message, "Thông báo", MessageBoxButton.OKCancel).Equals(MessageBoxResult.Cancel))
            {
                return true;
            }
            else
                return false;
        }


        private void StackPenalMenu_Click(object sender, MouseButtonEventArgs e)
        {

        }
    }
}
