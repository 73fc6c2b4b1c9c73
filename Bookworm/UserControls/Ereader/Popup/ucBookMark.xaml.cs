/*
 * Lists the bookmarks of the book being read and jumps the reader to a bookmark's page when the
 * user clicks it. Bookmarks are loaded once, in the constructor, from the local SQLite store by
 * the current product code, so bookmarks added while the window is open do not appear.
 * Window_Loaded centers the window over the main window.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CustomEntity;
using CustomEntity.Model;

namespace Bookworm.UserControls.Ereader.Popup
{
    /// <summary>
    /// Interaction logic for ucBookMark.xaml
    /// </summary>
    public partial class ucBookMark : Window
    {
        /// <summary>
        /// Reader that receives the page jumps.
        /// </summary>
        private ucEreader _reader;

        #region Constructor
        public ucBookMark(ucEreader reader)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            _reader = reader;
            LoadDataBookMark();
        }

        #endregion
        #region Functions
        private void LoadDataBookMark()
        {
            List<CustomEntity.Model.BookMark> bookmarkModelList = MainApp.dBSqlite.GetAllBookMarkByBookCode(MainApp.currentProCode);
            lvBookMark.ItemsSource = bookmarkModelList;
        }
        /// <summary>
        /// Preview handler on each list item; its DataContext is the bound bookmark, and anything
        /// else is ignored.
        /// </summary>
        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            object itemcontent = ((FrameworkElement)sender).DataContext;

            if (itemcontent is CustomEntity.Model.BookMark)
            {
                CustomEntity.Model.BookMark bookMarkModel = (CustomEntity.Model.BookMark)itemcontent;
                // PageNumber is converted through its string form, so a value that is not a whole
                // number makes int.Parse throw.
                _reader.GoToPage(int.Parse(bookMarkModel.PageNumber.ToString()), 0);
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
