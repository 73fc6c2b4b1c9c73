/*
 * Checks how the book detail converts its description to text, and how a borrow goes from the stub
 * service into the local SQLite store and back out for the shelf. Each test gets its own temporary
 * folder holding a fresh store file, removed with the folder on dispose. The service is one
 * instance shared by every class in the LibraryService collection, so the borrow test returns its
 * book at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Bookworm.AppCode;
using Bookworm.Utils;
using CustomEntity;
using CustomEntity.Model;
using Xunit;
using static CustomEntity.Common;

namespace Bookworm.Tests
{
    // The book detail's description text, and its borrow as the bookshelf then reads it back from the store.
    [Collection("LibraryService")]
    public class DetailTests : IDisposable
    {
        private readonly LibraryServiceFixture service;
        /// <summary>
        /// A new Guid per instance, and xUnit makes an instance per test, so no two tests share a
        /// store file.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "bw-detail-" + Guid.NewGuid().ToString("N"));
        private readonly DBSqlite db;

        public DetailTests(LibraryServiceFixture service)
        {
            this.service = service;
            Directory.CreateDirectory(folder);
            db = new DBSqlite(Path.Combine(folder, "bookworm.db"));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Goes through the program's own GetDataFromServices, so each answer is read with the
        /// deserialisation the screens use.
        /// </summary>
        private static T Get<T>(string url) => UtilContants.GetDataFromServices<T>(url, RequestMethod.GET);

        [Fact]
        public void HtmlToText_DropsTagsBreaksBlocksDecodesAndFoldsSpaces()
        {
            // The input mixes what the converter must handle: an entity space inside a heading, a
            // CRLF and indent between blocks, a run of three spaces, a br, the amp, quot, lt and
            // gt entities, and a p nested in a div.
            string html = "<h2>Truyện&nbsp;Kiều</h2>\r\n  <p>Tác giả:   <b>Nguyễn Du</b><br/>Thơ &amp; &quot;lục bát&quot; &lt;1820&gt;</p><div><p>Hết</p></div>";

            // Traced: the heading ends one line, and the CRLF and indent add no blank line. "Tác
            // giả:   " folds to one space, the br breaks before "Thơ", the entities decode to & "
            // < >, and the nested div and p give a single break before "Hết".
            Assert.Equal("Truyện Kiều\nTác giả: Nguyễn Du\nThơ & \"lục bát\" <1820>\nHết", new HtmlToText().Convert(html));
        }

        [Fact]
        public void Borrow_IsKeptWithTimeLeftAndTakenTime_ForTheShelf()
        {
            string domain = service.HanoiDomain;
            string token = Get<AccountResult>(domain + "/loginrs/an/123456").Account.Token;

            // ucBookDetail.BtnBorrow_Click, then saveBookAfterBorrow with GetRemainDateData.
            Assert.Equal("MS01", Get<BookBorrowsServiceResult>($"{domain}/cbs/User/Payment/{token}/103/device/11/1").BookBorrowsResult.VMCode);
            BorrowsDate date = Get<GetBorrowsDateResult>(domain + "/cbs/User/Payment/Date/an/103").BorrowsDateResult;
            Assert.Equal("BD01", date.ValidateMessage.VMCode);
            Assert.True(date.Status);
            // RemainDate comes back as text and is kept as a number of seconds; GetDataDate is
            // left unset here, so the store is expected to stamp it.
            db.InsertBooks(new List<Book> { new Book { BookId = 103, BookCode = "HN103", LibraryId = 1, LibraryDomain = domain, DonViId = 11, UserName = "an", RemainDate = double.Parse(date.RemainDate) } });

            // ucBookShelf.GetAllListBooks and btnBookBorrow_Click read it back.
            Book kept = Assert.Single(db.GetBookBorrowed("ucBookShelf", "an"));
            Assert.True(db.HaveBook(103, "an"));
            // Fourteen days is 14 × 86400 = 1,209,600 seconds; the lower bound allows 60 seconds
            // between the borrow and this read.
            Assert.InRange(kept.RemainDate.Value, 14 * 86400 - 60, 14 * 86400);
            // The stamped taken time must parse and lie within one minute before now.
            Assert.InRange(DateTime.Now - DateTime.Parse(kept.GetDataDate), TimeSpan.Zero, TimeSpan.FromMinutes(1));

            // Returning the book keeps the loan from staying on the shared service for later tests
            // in the collection.
            Assert.Equal("GT01", Get<BookReturnUNServiceResult>(domain + "/cbs/User/ReturnUN/an/103/11").BookReturnUNResult.VMCode);
        }

        [Fact]
        public void ExpiredLoan_KeepsRemainZero_AndTheShelfSyncDropsIt()
        {
            string domain = service.HanoiDomain;
            string token = Get<AccountResult>(domain + "/loginrs/an/123456").Account.Token;
            // A taken time 15 days back, in a culture-independent form, for a loan already past
            // its 14 days.
            string taken = DateTime.Now.AddDays(-15).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            db.InsertBooks(new List<Book> { new Book { BookId = 104, BookCode = "HN104", LibraryId = 1, LibraryDomain = domain, DonViId = 11, UserName = "an", RemainDate = 0, GetDataDate = taken } });

            // The shelf shows "Hết hạn mượn" and refuses to open it on a remain of 0; the service no longer holds the loan.
            Book kept = Assert.Single(db.GetBookBorrowed("ucBookShelf", "an"));
            Assert.Equal(0, kept.RemainDate);
            // Unlike the borrow test, a GetDataDate given on insert is kept as it was, not
            // restamped.
            Assert.Equal(taken, kept.GetDataDate);
            // CO04 is the code this test takes as the service holding no loan of book 104 for this
            // user.
            Assert.Equal("CO04", Get<CheckBookServiceResult>(domain + "/cbs/products/getHistory/an/104").CheckOfflineResult.ValidateMessage.VMCode);

            // ucBookShelf.InsertBookFromServiceToDatabase: the loans the service lists replace the library's kept ones.
            ViewHistoryBResult loans = Get<ViewHistoryBServiceResult>($"{domain}/cbs/users/GetHistoryB/{token}/11").ViewHistoryBResult;
            // Clears what is kept for library 1, then inserts the service's list without entries
            // whose BookId is 0; since 104 is not on loan at the service, it leaves the shelf.
            db.DeleteAllBooks(1);
            db.InsertBooks(loans.HistoryList.FindAll(x => x.BookId != 0));
            Assert.DoesNotContain(db.GetBookBorrowed("ucBookShelf", "an"), b => b.BookId == 104);
        }
    }
}
