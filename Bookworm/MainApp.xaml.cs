using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Bookworm.AppCode;
using Bookworm.Properties;
using Bookworm.UserControls;
using Bookworm.UserControls.Book;
using Bookworm.UserControls.Library;
using Bookworm.UserControls.ListBook;
using Bookworm.UserControls.ListBookByLib;
using Bookworm.Utils;
using CustomEntity;
using CustomEntity.Model;

namespace Bookworm
{
    /// <summary>
    /// Cửa sổ chính: thanh tiêu đề (ucHeader) và vùng hiển thị các màn hình (mainPanel).
    /// </summary>
    public partial class MainApp : Window
    {
        #region Properties and fields
        /// <summary>
        /// Shared state read by every screen through these static fields; there is one copy per
        /// process, not per window.
        /// </summary>
        public static DBSqlite dBSqlite;
        public static Library currentLibrary;
        public static string currentProCode;
        public static string currentProName;
        public static long LoggedUserID;
        public static string LoggedUserName = string.Empty;
        public static string LoggedUserToken = string.Empty;
        public static string UserPassword = string.Empty;
        public static bool IsKeepLoggedIn;
        public static int haveIP;
        public static ucEreader readingBook;
        public static int lastPageView;
        public static List<ProductDetail> ListCacheDownloadBook = new List<ProductDetail>();

        public string ScrollbarForeground { get; set; } = new Theme().HomeToolBarBackgroundColor;

        /// <summary>Phát ra khi cửa sổ chính đóng.</summary>
        public event EventHandler closeWindow;

        /// <summary>Phát ra khi đóng sách đang đọc.</summary>
        public event EventHandler closeUcreader;
        #endregion

        #region Constructor
        public MainApp()
        {
            InitializeComponent();
            AppUtils.initTempFolders();
            // Opened before GetLibraries below, which reads from it.
            dBSqlite = new DBSqlite(Path.Combine(Common.FOLDER_APP, "bookworm.db"));
            ucHeader.MainApp = this;

            // With at least one saved library, the first one becomes current and the bookshelf
            // opens. With none, the user is sent to choose a library.
            List<Library> libraries = dBSqlite.GetLibraries();
            if (libraries.Count > 0)
            {
                UtilContants.setCurrentLibrary(this, libraries[0]);
                UtilContants.GetThemeLibrary(this, libraries[0]);
                ucHeader.ReadingBook = Settings.Default.ReadingBook;
                ShowData();
            }
            else
            {
                ucHeader.ConfigControlLogin();
                ucHeader.ReadingBook = Settings.Default.ReadingBook;
                RedirectToPage(new ucChoseLib(this));
            }
        }
        #endregion

        #region Methods
        public void RedirectBookDetail(int productId, UserControl parentForm)
        {
            RedirectToPage(new ucBookDetail(this, productId, parentForm));
        }

        public void RedirectToListBook()
        {
            RedirectToPage(new ucListBook(this));
        }

        public void RedirectToListBookDetail(long categoryId)
        {
            RedirectToPage(new ucListBookDetail(this, categoryId, ""));
        }

        public void RedirectToPage(UIElement page)
        {
            // Only one page is shown at a time: the panel is emptied before the new page is added.
            mainPanel.Children.Clear();
            mainPanel.Children.Add(page);
        }

        /// <summary>
        /// Hiển thị giá sách.
        /// </summary>
        public void ShowData()
        {
            RedirectToPage(new ucBookShelf(this));
        }

        /// <summary>
        /// Đóng sách đang đọc: báo cho trình đọc để lưu dữ liệu.
        /// </summary>
        public void closeReadingBook(object sender, RoutedEventArgs e)
        {
            // Each subscriber runs once, then the list is dropped, so the next reader must
            // subscribe again.
            closeUcreader?.Invoke(sender, e);
            closeUcreader = null;
        }

        /// <summary>
        /// Bỏ các trình đọc đã đăng ký trước đó.
        /// </summary>
        public void closeEventClose()
        {
            // Raises closeWindow one last time, then drops all subscribers and the Closing hook.
            // Closing the window afterwards raises nothing until addEventClose runs again.
            closeWindow?.Invoke(this, EventArgs.Empty);
            closeWindow = null;
            closeUcreader = null;
            Closing -= MainApp_Closing;
        }

        /// <summary>
        /// Đăng ký phát sự kiện closeWindow khi cửa sổ đóng.
        /// </summary>
        public void addEventClose()
        {
            // Removing before adding keeps at most one MainApp_Closing subscription, however often
            // this is called.
            Closing -= MainApp_Closing;
            Closing += MainApp_Closing;
        }

        private void MainApp_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            closeWindow?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }

    /// <summary>
    /// Lớp phủ "Đang xử lý" trên cửa sổ chính.
    /// </summary>
    public class ProcessingDialog : Grid
    {
        public ProcessingDialog()
        {
            // Alpha 0x66 gives a translucent black layer over the window. It starts collapsed
            // until ShowHandlerDialog.
            Background = new SolidColorBrush(Color.FromArgb(0x66, 0, 0, 0));
            Visibility = Visibility.Collapsed;
            Children.Add(new TextBlock
            {
                Text = "Đang xử lý...",
                Foreground = Brushes.White,
                FontSize = 18,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            });
        }

        public void ShowHandlerDialog()
        {
            Visibility = Visibility.Visible;
        }

        public void HideHandlerDialog()
        {
            Visibility = Visibility.Collapsed;
        }
    }
}
