/*
 * Reads the library home's category tree and rows and the search screen's results from the shared
 * stub service, at addresses shaped as the screens build them. The category test also stores the
 * answers in its own SQLite file in the temp folder, deleted on dispose. The other tests only read
 * from the service.
 */
using System;
using System.IO;
using System.Linq;
using Bookworm.AppCode;
using Bookworm.Utils;
using CustomEntity.Model;
using Xunit;
using static CustomEntity.Common;

namespace Bookworm.Tests
{
    // The library home (ucListBook) and the search screen (ucListBookDetail): the answers they read,
    // asked at the addresses they build.
    [Collection("LibraryService")]
    public class HomeTests : IDisposable
    {
        private readonly LibraryServiceFixture service;
        /// <summary>
        /// Only the category test opens this file; File.Delete does not throw when the file was
        /// never created.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), "bw-home-" + Guid.NewGuid().ToString("N") + ".db");

        public HomeTests(LibraryServiceFixture service)
        {
            this.service = service;
        }

        public void Dispose()
        {
            File.Delete(file);
        }

        /// <summary>
        /// Passes an empty third argument to GetDataFromServices, unlike the two-argument Get of
        /// the other test classes.
        /// </summary>
        private static T Get<T>(string url) => UtilContants.GetDataFromServices<T>(url, RequestMethod.GET, "");

        /// <summary>
        /// Keyword, then the order as the int of TIMEDESC, state 0, page, page size, library and
        /// token 0; a category search appends "/{id}", as the search at 512 does with "/4".
        /// </summary>
        private static string Search(string domain, string keyword, int page, int pageSize, int libraryId) =>
            $"{domain}/cbs/products/Search/{keyword}/{(int)SortOrderBook.TIMEDESC}/0/{page}/{pageSize}/{libraryId}/0";

        [Fact]
        public void Categories_OfTheChosenLibrary_AreStoredForTheSearchTree()
        {
            DBSqlite db = new DBSqlite(file);
            GetCategoriesResult hanoi = Get<GetCategoriesResult>($"{service.HanoiDomain}/cbs/products/get.json/GetCategories/1");
            db.InsertCategories(hanoi.Categories);

            // Sorted by parent and then by CategoryOrder, the three top entries come before
            // category 2, whose parent is 1.
            var kept = db.GetAllCategories().OrderBy(x => x.ParentId).ThenBy(x => x.CategoryOrder).ToList();
            Assert.Equal(new long[] { 1, 3, 4, 2 }, kept.Select(c => c.CategoryId));
            Assert.Equal(("Văn học Việt Nam", 1L), (kept[3].CategoryName, kept[3].ParentId));

            GetCategoriesResult danang = Get<GetCategoriesResult>($"{service.DaNangDomain}/cbs/products/get.json/GetCategories/2");
            // After Da Nang's categories are inserted only 10 and 11 remain, so an insert replaces
            // the stored tree rather than adding to it.
            db.InsertCategories(danang.Categories);
            Assert.Equal(new long[] { 10, 11 }, db.GetAllCategories().Select(c => c.CategoryId).OrderBy(id => id));
        }

        [Fact]
        public void HomeRow_HoldsTheCategorysBooks_WithCoverTitleAndCreator()
        {
            // Category 3, page 1 at 10 per page, library 1, token 0.
            ProductServiceResult row = Get<ProductServiceResult>($"{service.HanoiDomain}/cbs/products/get.json/GetAllBookByCollectionID/3/1/10/1/0");

            BookByCollectionResult books = row.BookByCollectionResult;
            Assert.Equal(2, books.TotalItem);
            Product hawking = books.Products.Single(p => p.ID == 104);
            Assert.Equal(("HN104", "Lược sử thời gian", "Stephen Hawking"), (hawking.ProductCode, hawking.ProductTitle, hawking.CreatorName));
            // Covers are absolute addresses under the library's own domain.
            Assert.StartsWith(service.HanoiDomain, hawking.ProductCover);

            // An unknown category answers with an empty list, not an error.
            ProductServiceResult empty = Get<ProductServiceResult>($"{service.HanoiDomain}/cbs/products/get.json/GetAllBookByCollectionID/99/1/10/1/0");
            Assert.Empty(empty.BookByCollectionResult.Products);
        }

        [Fact]
        public void Search_TakesTheTypedWordsAsTheyAre_AndAnswersEmptyWhenNothingMatches()
        {
            // The screen puts the typed words into the address as they are, spaces and marks included.
            SearchProductEngResult found = Get<SearchEngServiceResult>(Search(service.HanoiDomain, "dế mèn", 1, 20, 1)).SearchResult;
            Assert.Equal(103, Assert.Single(found.ProductList).ID);
            // One match on one page: TotalItems 1 and TotalPages 1.
            Assert.Equal((1, 1), (found.TotalItems, found.TotalPages));

            // By category, the words still filter within it.
            SearchProductEngResult kids = Get<SearchProductServiceResult>(Search(service.HanoiDomain, "hoàng", 1, 20, 1) + "/4").SearchResult;
            Assert.Equal(108, Assert.Single(kids.ProductList).ID);

            // Nothing found: the screen then shows 0 results on page 1 of 1.
            SearchProductEngResult none = Get<SearchEngServiceResult>(Search(service.HanoiDomain, "không có", 1, 20, 1)).SearchResult;
            Assert.Empty(none.ProductList);
            Assert.Equal(0, none.TotalItems);
        }
    }
}
