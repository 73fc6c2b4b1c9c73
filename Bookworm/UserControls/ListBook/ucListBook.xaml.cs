using Bookworm.UserControls.ListBookByLib.Control;
using Bookworm.Utils;
using CustomEntity.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static CustomEntity.Common;

namespace Bookworm.UserControls.ListBook
{
    /// <summary>
    /// Trang chủ thư viện: mỗi danh mục một dòng sách.
    /// </summary>
    public partial class ucListBook : UserControl
    {
        MainApp mainApp;
        private string TAG = "ucListBook";

        public ucListBook(MainApp _mainApp)
        {
            InitializeComponent();
            this.mainApp = _mainApp;
            mainApp.ucHeader.ActivedUC = this.GetType().Name;
            // The constructor returns before any category rows are added. Rows appear as each
            // fetch finishes.
            GetSourceListBook();
        }

        /// <summary>
        /// Lấy danh mục của thư viện (lưu vào máy cho trang tìm kiếm) và sách của từng danh mục.
        /// </summary>
        private async Task GetSourceListBook()
        {
            // Shown on the UI thread before the background work. Both the success path and the
            // catch hide it again.
            mainApp.ProcessingDialog.ShowHandlerDialog();
            await Task.Run(() =>
            {
                try
                {
                    // Only the first page, of up to 10 books, is fetched for each category. "See
                    // all" leads to the full list.
                    int pageSize = 10;
                    // A null current library throws here. The catch logs it and closes the dialog.
                    int libraryId = MainApp.currentLibrary.ID;
                    // Without a login token, the literal "0" is sent in the token segment of the
                    // URL.
                    string userToken = !string.IsNullOrEmpty(MainApp.LoggedUserToken) ? MainApp.LoggedUserToken : "0";
                    string Domain = MainApp.currentLibrary.Domain;

                    var categoriesResult = UtilContants.GetDataFromServices<GetCategoriesResult>($"{Domain}/cbs/products/get.json/GetCategories/{libraryId}", RequestMethod.GET, "");
                    if (categoriesResult != null && categoriesResult.Categories != null)
                    {
                        // Categories are stored locally first, so they are saved even if a later
                        // book request fails.
                        MainApp.dBSqlite.InsertCategories(categoriesResult.Categories);
                        foreach (Category category in categoriesResult.Categories)
                        {
                            // For example, category 5 in library 3 with no login gives
                            // .../GetAllBookByCollectionID/5/1/10/3/0.
                            string url = $"{Domain}/cbs/products/get.json/GetAllBookByCollectionID/{category.CategoryId}/1/{pageSize}/{libraryId}/{userToken}";
                            var serviceResult = UtilContants.GetDataFromServices<ProductServiceResult>(url, RequestMethod.GET, "");
                            // Categories with no books get no row.
                            if (serviceResult != null && serviceResult.BookByCollectionResult != null && serviceResult.BookByCollectionResult.Products != null && serviceResult.BookByCollectionResult.Products.Count > 0)
                            {
                                // Controls must be built on the UI thread. Invoke blocks, so rows
                                // are added in category order.
                                this.Dispatcher.Invoke(() => AddCategoryRow(category, serviceResult.BookByCollectionResult.Products));
                            }
                        }
                    }
                    this.Dispatcher.Invoke(new Action(() => { mainApp.ProcessingDialog.HideHandlerDialog(); }));
                }
                catch (Exception ex)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        mainApp.ProcessingDialog.HideHandlerDialog();
                        UtilContants.LogError(TAG, ex.Message, true);
                    }));
                }
            });
        }

        /// <summary>
        /// Thêm dòng của một danh mục: tên, "See all" và các thẻ sách.
        /// </summary>
        private void AddCategoryRow(Category category, List<Product> products)
        {
            // The page's ScrollViewer is handed to each row header.
            UCBookStoreHeader header = new UCBookStoreHeader(mainApp, svListBook);
            header.TextBlockCategoryName.Text = category.CategoryName;
            // The lambda captures this call's category, so each "See all" opens its own category.
            header.HyperlinkClick += (sender, e) => mainApp.RedirectToListBookDetail(category.CategoryId);
            foreach (Product product in products)
            {
                UCBookCard bookCard = new UCBookCard();
                // BookCard_Click reads the product back from this DataContext.
                bookCard.DataContext = product;
                bookCard.imgCover.Source = UtilContants.CreateImageSource(product.ProductCover);
                bookCard.txtTitle.Text = product.ProductTitle;
                bookCard.txtCreator.Text = product.CreatorName;
                bookCard.BookCardClick += BookCard_Click;
                header.lvBooks.Items.Add(bookCard);
            }
            pnlListBook.Children.Add(header);
        }

        private void BookCard_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Clicks on anything whose DataContext is not a Product are ignored.
                if (((FrameworkElement)sender).DataContext is Product product)
                {
                    MainApp.currentProCode = product.ProductCode;
                    mainApp.RedirectBookDetail(product.ID, this);
                }
            }
            catch (Exception ex)
            {
                UtilContants.LogError(TAG, ex.Message, true);
            }
        }
    }
}
