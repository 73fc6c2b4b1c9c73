/*
 * Book list screen for the current library that pages through a remote product search, either by
 * keyword alone or by keyword within a category picked from a tree. Categories come from the local
 * store through MainApp.dBSqlite and are bound to trvCategories. Each search, page, mode or
 * category change clears lvBook and calls GetSourceListBook. That method runs on a worker thread,
 * reads the keyword and writes results back through Dispatcher.Invoke, and shows the processing
 * dialog while it works. The handlers share the search mode, the zero-based currentPageIndex,
 * selectedCategoryID and the page text boxes.
 */
using Bookworm.AppCode;
using Bookworm.UserControls.ListBookByLib.PopUp;
using Bookworm.Utils;
using static CustomEntity.Common;
using CustomEntity.Model;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Bookworm.UserControls.ListBookByLib
{
    /// <summary>
    /// Interaction logic for ucListBookDetail.xaml
    /// </summary>
    public partial class ucListBookDetail : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Category whose books are listed in CATEGORY mode; the constructor default of 0 starts in
        /// keyword mode.
        /// </summary>
        long selectedCategoryID;
        string sSearched;
        /// <summary>
        /// Zero-based page index, while txtPageIndex shows it one-based and the service URL gets
        /// index + 1.
        /// </summary>
        int currentPageIndex = 0;
        List<CategoriesViewModel> CategoriesViewModels;
        MainApp mainApp;
        private string TAG = "ucListBookDetail";
        /// <summary>
        /// Categories from the local store, sorted by ParentId and then CategoryOrder.
        /// </summary>
        private List<Category> Categories = new List<Category>();
        private SortOrderBook sortOrderBook = SortOrderBook.TIMEDESC;
        private SearchBookMode SearchBookMode = SearchBookMode.BOOKLIST;
        public List<Product> Products { get; set; }

        /// <summary>
        /// Checking a radio button below runs its Checked handler, which sets SearchBookMode and
        /// resets paging to the first page, so a nonzero _categoryID opens category search and 0
        /// opens keyword search.
        /// </summary>
        public ucListBookDetail(MainApp _mainApp, long _categoryID = 0, string sSearch="")
        {
            InitializeComponent();
            this.mainApp = _mainApp;
            DataContext = this;
            // Takes the highlight color from the saved theme's HomeToolBarBackgroundColor.
            SelectedColor = Properties.Settings.Default.CurrentTheme.HomeToolBarBackgroundColor;
            selectedCategoryID = _categoryID;
            this.sSearched = sSearch;
            BuildTreeviewSource();


            if (_categoryID != 0)
            {
                rdbSearchByCat.IsChecked = true;
            }
            else
            {
                rdbSearchByBook.IsChecked = true;
            }
            if (!string.IsNullOrEmpty(sSearched))
            {
                txtKeyword.Text = sSearched;
            }
            if (mainApp.ucHeader != null)
            {
                mainApp.ucHeader.deleteLoginSuccess();
            }
            // Subscribes so that a login made from the header reloads the list with the new token.
            mainApp.ucHeader.LoginSuccess += UcHeader_LoginSuccess;
            mainApp.ucHeader.ActivedUC = this.GetType().Name;
            GetSourceListBook();
        }

        /// <summary>
        /// The card's DataContext is the Product it shows; the header records this control as the
        /// previous one so it can return here from the detail view.
        /// </summary>
        private void BookCard_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (((FrameworkElement)sender).DataContext is Product)
                {
                    var p = (Product)((FrameworkElement)sender).DataContext;
                    MainApp.currentProCode = p.ProductCode;
                    mainApp.RedirectBookDetail(p.ID, this);
                    mainApp.ucHeader.PreviousUserControl = this;
                    mainApp.ucHeader.ActivedUC = this.GetType().Name;
                }
            }
            catch (Exception ex)
            {
                UtilContants.LogError(TAG, ex.Message, true);
            }
        }

        /// <summary>
        /// Reads the one-based page from txtPageIndex and moves by one: with text 3 and total 5,
        /// Next gives index 3, which is within 0..4, so the text becomes 4; Previous on page 1
        /// gives -1 and nothing happens.
        /// </summary>
        private void BtnChangePage_Click(object sender, RoutedEventArgs e)
        {
            int nextPageIdx = int.Parse(txtPageIndex.Text) - 1;
            if (sender is Button button)
            {
                if (button.Name == "btnNextPage")
                {
                    nextPageIdx = nextPageIdx + 1;
                }
                else
                {
                    nextPageIdx = nextPageIdx - 1;
                }
                if (nextPageIdx >= 0 && nextPageIdx <= Convert.ToInt32(txtTotalPage.Text) - 1)
                {
                    txtPageIndex.Text = (nextPageIdx + 1).ToString();
                    this.currentPageIndex = nextPageIdx;
                    this.lvBook.ItemsSource = null;
                    GetSourceListBook();
                }

            }
        }

        /// <summary>
        /// Reloads with the current keyword and keeps the current page index.
        /// </summary>
        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            this.lvBook.ItemsSource = null;
            GetSourceListBook();
        }

        /// <summary>
        /// Reads every category from the local store and wraps each one in a CategoriesViewModel,
        /// marking the one whose id matches selectedCategoryID as selected; any exception is only
        /// logged.
        /// </summary>
        private void BuildTreeviewSource()
        {
            try
            {
                string userToken = "0";
                if (!string.IsNullOrEmpty(MainApp.LoggedUserToken))
                {
                    userToken = MainApp.LoggedUserToken;
                }
                string Domain = MainApp.currentLibrary.Domain;


                var dataResult = MainApp.dBSqlite.GetAllCategories();
                if (dataResult != null && dataResult.Count > 0)
                {
                    // Sorting puts root categories (ParentId 0) first, then the rest grouped by
                    // parent, each group in CategoryOrder.
                    var lstCate = dataResult.OrderBy(x => x.ParentId).ThenBy(x => x.CategoryOrder).ToList();
                    Categories = lstCate;

                    var gbCat = lstCate.Select(d => new CategoriesViewModel()
                    {
                        CategoryId = d.CategoryId,
                        CategoryName = d.CategoryName,
                        CategoryCode = d.CategoryCode,
                        ParentId = d.ParentId,
                        IsSelected = d.CategoryId == selectedCategoryID
                    }).ToList();

                    this.trvCategories.ItemsSource = gbCat.Select(n => n);
                }
            }
            catch (Exception ex)
            {
                UtilContants.LogError(TAG, ex.Message, true);
            }
        }

        private void Card_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Runs the whole request on the thread pool, so every read or write of a control goes
        /// through its Dispatcher. Callers do not await it, and every exception is caught inside.
        /// </summary>
        private async Task GetSourceListBook()
        {
            await Task.Run(() =>
            {
                try
                {
                    this.Dispatcher.Invoke(new Action(() => { mainApp.ProcessingDialog.ShowHandlerDialog(); }));
                    int state = 0;
                    int pageSize = 20;
                    int libraryId = MainApp.currentLibrary.ID;
                    int order = (int)this.sortOrderBook;
                    string userToken = !string.IsNullOrEmpty(MainApp.LoggedUserToken) ? MainApp.LoggedUserToken : "0";
                    string Domain = MainApp.currentLibrary.Domain;
                    // 1=1 stands in as the keyword segment whenever the box is empty.
                    string keyword = "1=1";
                    // The box text is URL-decoded before it is placed into the path, so C%2B%2B
                    // typed in the box is sent as C++.
                    this.txtKeyword.Dispatcher.Invoke(() => keyword = (!string.IsNullOrEmpty(this.txtKeyword.Text)) ? HttpUtility.UrlDecode(this.txtKeyword.Text, System.Text.Encoding.UTF8) : "1=1");

                    List<Product> bookDatas = new List<Product>();
                    string url = string.Empty;
                    int count = 0;

                    switch (this.SearchBookMode)
                    {
                        case SearchBookMode.BOOKLIST:
                            pageSize = 20;
                            // Path segments in order: keyword, sort order, state, one-based page,
                            // page size, library id, token (0 when not logged in); page index 2
                            // becomes segment 3.
                            url = $"{Domain}/cbs/products/Search/{keyword}/{order}/{state}/{(currentPageIndex + 1)}/{pageSize}/{libraryId}/{userToken}";
                            var serviceResult = UtilContants.GetDataFromServices<SearchEngServiceResult>(url, RequestMethod.GET, "");
                            if (serviceResult != null)
                            {
                                // Totals and page count are updated only when at least one product
                                // came back; otherwise the empty branch below resets them.
                                if (serviceResult.SearchResult != null && serviceResult.SearchResult.ProductList != null && serviceResult.SearchResult.ProductList.Count > 0)
                                {
                                    bookDatas = serviceResult.SearchResult.ProductList;
                                    count = serviceResult.SearchResult.TotalItems;
                                    this.txtTotalPage.Dispatcher.Invoke(() => this.txtTotalPage.Text = serviceResult.SearchResult.TotalPages.ToString());
                                }
                            }
                            break;

                        case SearchBookMode.CATEGORY:
                            pageSize = 20;
                            // Same search with selectedCategoryID as a final segment, read as a
                            // SearchProductServiceResult.
                            url = $"{Domain}/cbs/products/Search/{keyword}/{order}/{state}/{(currentPageIndex + 1)}/{pageSize}/{libraryId}/{userToken}/{selectedCategoryID}";
                            var serviceResultByCat = UtilContants.GetDataFromServices<SearchProductServiceResult>(url, RequestMethod.GET, "");
                            if (serviceResultByCat != null)
                            {
                                if (serviceResultByCat.SearchResult != null && serviceResultByCat.SearchResult.ProductList != null && serviceResultByCat.SearchResult.ProductList.Count > 0)
                                {
                                    bookDatas = serviceResultByCat.SearchResult.ProductList;
                                    count = serviceResultByCat.SearchResult.TotalItems;
                                    this.txtTotalPage.Dispatcher.Invoke(() => this.txtTotalPage.Text = serviceResultByCat.SearchResult.TotalPages.ToString());
                                }
                            }
                            break;
                    }
                    if (bookDatas.Count > 0)
                    {
                        this.txtCountResult.Dispatcher.Invoke(() => this.txtCountResult.Text = count.ToString());
                        // The lambda returns a value, so this uses the Func overload of Invoke;
                        // the returned ItemsSource is discarded.
                        this.lvBook.Dispatcher.Invoke(() =>
                         {
                             lvBook.ItemsSource = bookDatas;
                             return lvBook.ItemsSource;
                         });
                    }
                    else
                    {
                        // With no results the list stays cleared by the caller, the count shows 0
                        // and the page total shows 1.
                        this.txtCountResult.Dispatcher.Invoke(() => this.txtCountResult.Text = "0");
                        this.txtTotalPage.Dispatcher.Invoke(() => this.txtTotalPage.Text = "1");
                    }

                    this.Dispatcher.Invoke(new Action(() => { mainApp.ProcessingDialog.HideHandlerDialog(); }));
                }
                catch (Exception ex)
                {
                    // Hides the processing dialog on failure as well, so it does not stay on
                    // screen.
                    this.Dispatcher.Invoke(new Action(() => { mainApp.ProcessingDialog.HideHandlerDialog(); }));
                    UtilContants.LogError(TAG, ex.Message, true);
                }
            });
        }

        /// <summary>
        /// Once the tree has created its item containers, selects the container of the item whose
        /// CategoryId equals selectedCategoryID; ContainerFromItem gives null when no item matches,
        /// and then nothing is selected.
        /// </summary>
        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (((ItemContainerGenerator)sender).Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                var selectedItemTreeViewItem = trvCategories.ItemContainerGenerator.ContainerFromItem(this.CategoriesViewModels
                .Where(x => x.CategoryId == selectedCategoryID).FirstOrDefault()) as TreeViewItem;
                if (selectedItemTreeViewItem != null)
                {
                    selectedItemTreeViewItem.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Keyword mode hides the tree and restarts at page 1 while keeping the typed keyword.
        /// </summary>
        private void RdbSearchByBook_Checked(object sender, RoutedEventArgs e)
        {
            this.trvCategories.Visibility = Visibility.Hidden;
            this.SearchBookMode = SearchBookMode.BOOKLIST;
            this.txtPageIndex.Text = 1.ToString();
            this.currentPageIndex = 0;
            this.lvBook.ItemsSource = null;
            GetSourceListBook();
        }

        private void RdbSearchByCat_Checked(object sender, RoutedEventArgs e)
        {
            this.trvCategories.Visibility = Visibility.Visible;
            this.SearchBookMode = SearchBookMode.CATEGORY;
            // Category mode clears the keyword, so the search is sent with 1=1 and filtered only
            // by category.
            this.txtKeyword.Text = string.Empty;
            this.txtPageIndex.Text = 1.ToString();
            this.currentPageIndex = 0;
            this.lvBook.ItemsSource = null;
            GetSourceListBook();
        }

        /// <summary>
        /// Any selection that is not a CategoriesViewModel is ignored; a new category always
        /// restarts at page 1.
        /// </summary>
        private void TrvCategories_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var selectedItem = ((TreeView)sender).SelectedItem;
            if (selectedItem != null)
            {
                if (selectedItem is CategoriesViewModel selectedCate)
                {
                    currentPageIndex = 0;
                    this.txtPageIndex.Text = 1.ToString();
                    selectedCategoryID = selectedCate.CategoryId;
                    this.lvBook.ItemsSource = null;
                    GetSourceListBook();
                }
            }
        }

        private void UcHeader_BtnBack_OnClick(object sender, RoutedEventArgs e)
        {
            mainApp.RedirectToListBook();
        }

        private string _selectedColor;
        public string SelectedColor
        {
            get
            {
                return _selectedColor;
            }
            set
            {
                _selectedColor = value;
                OnPropertyChanged("SelectedColor");
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reloads after a header login so the request carries the new token.
        /// </summary>
        private void UcHeader_LoginSuccess(object sender, EventArgs e)
        {
            GetSourceListBook();
        }

        /// <summary>
        /// Enter in the keyword box searches, the same as the search button.
        /// </summary>
        private void TxtKeyword_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.lvBook.ItemsSource = null;
                GetSourceListBook();
            }
        }
    }
}
