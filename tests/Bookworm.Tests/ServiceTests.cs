/*
 * Reads the stub service through the program's GetDataFromServices into the model classes,
 * covering login, search paging, the borrow, list and return cycle, tokens and comments. All tests
 * share one service instance from the collection fixture, so any state they change stays. The
 * borrow test therefore returns its book, and the token test logs in twice to see the first token
 * go stale.
 */
using System.Collections.Generic;
using System.Linq;
using Bookworm.Utils;
using CustomEntity;
using CustomEntity.Model;
using Newtonsoft.Json;
using Xunit;
using static CustomEntity.Common;

namespace Bookworm.Tests
{
    // The program's own UtilContants.GetDataFromServices reads the library service stand-in into the model classes.
    [Collection("LibraryService")]
    public class ServiceTests
    {
        private readonly LibraryServiceFixture service;

        public ServiceTests(LibraryServiceFixture service)
        {
            this.service = service;
        }

        private static T Get<T>(string url) => UtilContants.GetDataFromServices<T>(url, RequestMethod.GET);

        /// <summary>
        /// The anonymous object is serialised with Newtonsoft.Json, so its property names go into
        /// the body as written.
        /// </summary>
        private static T Post<T>(string url, object data) => UtilContants.GetDataFromServices<T>(url, RequestMethod.POST, JsonConvert.SerializeObject(data));

        /// <summary>
        /// Returns only the token, which the login test expects to be null for a wrong password.
        /// </summary>
        private static string Login(string domain, string user, string password) => Get<AccountResult>($"{domain}/loginrs/{user}/{password}").Account.Token;

        [Fact]
        public void Login_GivesTokenOnlyForTheRightPassword()
        {
            Account right = Get<AccountResult>(service.HanoiDomain + "/loginrs/an/123456").Account;
            Account wrong = Get<AccountResult>(service.HanoiDomain + "/loginrs/an/sai-mat-khau").Account;

            Assert.Equal("LG01", right.Message.VMCode);
            Assert.Equal(1, right.UserID);
            Assert.False(string.IsNullOrEmpty(right.Token));
            // Only the right password gets LG01, and the failed login carries no token.
            Assert.NotEqual("LG01", wrong.Message.VMCode);
            Assert.Null(wrong.Token);
        }

        [Fact]
        public void Search_FiltersOrdersAndPagesWithTotals()
        {
            // All 8 books by title (order 2), page 2 of 3 per page.
            SearchProductEngResult page = Get<SearchEngServiceResult>(service.HanoiDomain + "/cbs/products/Search/1=1/2/0/2/3/1/0").SearchResult;
            Assert.Equal(8, page.TotalItems);
            Assert.Equal(3, page.TotalPages);
            Assert.Equal(new[] { "Những người khốn khổ", "Số đỏ", "Tắt đèn" }, page.ProductList.Select(p => p.ProductTitle));

            // Category 1 takes in its child category 2; newest first (order 0).
            SearchProductEngResult category = Get<SearchProductServiceResult>(service.HanoiDomain + "/cbs/products/Search/1=1/0/0/1/20/1/0/1").SearchResult;
            Assert.Equal(new[] { 102, 101, 107, 106 }, category.ProductList.Select(p => p.ID));

            // The keyword matches the author too, whatever its case.
            Product found = Assert.Single(Get<SearchEngServiceResult>(service.HanoiDomain + "/cbs/products/Search/hawking/0/0/1/20/1/0").SearchResult.ProductList);
            Assert.Equal("HN104", found.ProductCode);
        }

        [Fact]
        public void Borrow_IsListedByGetHistoryB_UntilReturned()
        {
            string domain = service.HanoiDomain;
            string token = Login(domain, "binh", "abc123");
            // Token, product 102, the device name, unit 11 and library 1.
            string borrow = $"{domain}/cbs/User/Payment/{token}/102/device/11/1";

            Assert.Equal("MS01", Get<BookBorrowsServiceResult>(borrow).BookBorrowsResult.VMCode);
            // The same borrow sent again is refused while the first loan stands.
            Assert.NotEqual("MS01", Get<BookBorrowsServiceResult>(borrow).BookBorrowsResult.VMCode);

            // One answer feeds the wrapped reader (bookshelf) and the bare one (borrow list).
            string loans = $"{domain}/cbs/users/GetHistoryB/{token}/11";
            // The wrapped reader must find exactly one loan of 102, whatever other loans the user
            // holds.
            Book book = Assert.Single(Get<ViewHistoryBServiceResult>(loans).ViewHistoryBResult.HistoryList, b => b.BookId == 102);
            // The same address read as the bare class also lists it.
            Assert.Contains(Get<ViewHistoryBResult>(loans).HistoryList, b => b.BookId == 102);
            Assert.Equal("HN102", book.BookCode);
            Assert.Equal(domain, book.LibraryDomain);
            Assert.Equal("binh", book.UserName);
            // 14 days in seconds, less 60 for the time the test takes.
            Assert.InRange(book.RemainDate.Value, 14 * 86400 - 60, 14 * 86400);

            Assert.Equal("GT01", Get<BookReturnUNServiceResult>($"{domain}/cbs/User/ReturnUN/binh/102/11").BookReturnUNResult.VMCode);
            // After the return, the service no longer holds a loan of 102 for this user.
            Assert.Equal("CO04", Get<CheckBookServiceResult>($"{domain}/cbs/products/getHistory/binh/102").CheckOfflineResult.ValidateMessage.VMCode);
        }

        [Fact]
        public void OldOrUnknownToken_IsAnsweredLG02()
        {
            string domain = service.DaNangDomain;
            string old = Login(domain, "cuong", "123456");
            // A second login for the same user replaces the first token.
            string current = Login(domain, "cuong", "123456");

            // The replaced token is refused with LG02 on a borrow.
            Assert.Equal("LG02", Get<BookBorrowsServiceResult>($"{domain}/cbs/User/Payment/{old}/201/device/21/2").BookBorrowsResult.VMCode);
            // An unknown token gets LG02 on the loan list as well.
            Assert.Equal("LG02", Get<ViewHistoryBServiceResult>($"{domain}/cbs/users/GetHistoryB/unknown/21").ViewHistoryBResult.ValidateMessage.VMCode);
            // The current token gets no message at all; the message is null, not empty.
            Assert.Null(Get<ViewHistoryBServiceResult>($"{domain}/cbs/users/GetHistoryB/{current}/21").ViewHistoryBResult.ValidateMessage);
        }

        [Fact]
        public void Comment_IsSavedAndListedNewestFirst()
        {
            string domain = service.HanoiDomain;

            // Patron 2 commenting on file 101 is saved with EC02.
            Assert.Equal("EC02", Post<ServiceResult>(domain + "/InsertEdataComment", new { EDATA_FILE_ID = 101, PATRON_ID = 2, TITLE = "edata", CONTENT = "Hay lắm" }).VMCode);
            // Patron 99 is refused; the test takes it as a patron the service does not know.
            Assert.NotEqual("EC02", Post<ServiceResult>(domain + "/InsertEdataComment", new { EDATA_FILE_ID = 101, PATRON_ID = 99, TITLE = "edata", CONTENT = "?" }).VMCode);

            // PAGE_INDEX starts at 0, and the list is newest first, so the comment just saved
            // comes first, under the name the service holds for patron 2.
            List<Comment> comments = Post<List<Comment>>(domain + "/GetAllEdataComment", new { EDATA_FILE_ID = 101, PAGE_SIZE = 20, PAGE_INDEX = 0 });
            Assert.Equal("Trần Thị Bình", comments[0].UserName);
            Assert.Equal("Hay lắm", comments[0].Content);
        }
    }
}
