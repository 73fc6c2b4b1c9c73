/*
 * Exercises the SQLite-backed store through DBSqlite against a real database file, covering books,
 * libraries, accounts, notes, bookmarks, book URLs and categories. xUnit builds a new class
 * instance for each test, so each test gets its own temporary folder and empty database, and
 * Dispose removes that folder afterwards. Some tests open a second DBSqlite on the same file to
 * show that stored state outlives the first instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bookworm.AppCode;
using CustomEntity;
using CustomEntity.Model;
using Xunit;

namespace Bookworm.Tests
{
    public class StoreTests : IDisposable
    {
        /// <summary>
        /// The GUID in the folder name keeps concurrently running tests from sharing a database
        /// file.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "bw-store-" + Guid.NewGuid().ToString("N"));
        private readonly string file;
        private readonly DBSqlite db;

        public StoreTests()
        {
            Directory.CreateDirectory(folder);
            file = Path.Combine(folder, "bookworm.db");
            db = new DBSqlite(file);
        }

        public void Dispose()
        {
            // Recursive delete removes the database file together with the folder.
            Directory.Delete(folder, true);
        }

        private static Book NewBook(long id, int libraryId, string user, string name = "Sách")
        {
            // RemainDate and the "B"+id code are filled in so that lookups by book code, as in
            // UpdateBookDownloaded("B10"), match the same row.
            return new Book { BookId = id, BookCode = "B" + id, BookName = name, LibraryId = libraryId, UserName = user, RemainDate = 3600 };
        }

        [Fact]
        public void Books_AreKeptPerUserAndPerLibrary()
        {
            db.InsertAccount(new Account { UserID = 7, UserName = "an", Token = "t", UserPassword = "pw1", KeepLoggedIn = 1 }, 1);
            // Book 10 is inserted for two users, so rows are keyed by book and user rather than by
            // book alone.
            db.InsertBooks(new List<Book> { NewBook(10, 1, "an"), NewBook(20, 2, "an"), NewBook(10, 1, "binh") });
            // Reinserting book 10 for the same user in the same library is expected to replace the
            // stored name instead of adding a second row.
            db.InsertBooks(new List<Book> { NewBook(10, 1, "an", "Tên mới") });

            List<Book> books = db.GetBookBorrowed("ucBookShelf", "an");
            Assert.Equal(new long[] { 20, 10 }, books.Select(b => b.BookId));
            Assert.Equal("Tên mới", books[1].BookName);
            // The password comes from the account inserted for library 1; book 20 sits in library
            // 2, which has no account, so its password reads null.
            Assert.Equal("pw1", books[1].Password);
            Assert.Null(books[0].Password);
            // GetDataDate is expected to hold the insert time, so it must parse as a date within a
            // minute of now.
            Assert.True(Math.Abs((DateTime.Now - DateTime.Parse(books[1].GetDataDate)).TotalMinutes) < 1);
            Assert.True(db.HaveBook(10, "binh"));
            Assert.False(db.HaveBook(20, "binh"));

            // Clearing library 1 drops its books for every user, leaving only book 20 in library
            // 2.
            db.DeleteAllBooks(1);
            Assert.Equal(new long[] { 20 }, db.GetBookBorrowed("ucBookShelf", "an").Select(b => b.BookId));
            Assert.Empty(db.GetBookBorrowed("ucBookShelf", "binh"));
        }

        [Fact]
        public void Book_DownloadedFlag_AndDelete()
        {
            Assert.Null(db.GetBook(10));
            db.InsertBooks(new List<Book> { NewBook(10, 1, "an") });
            Assert.False(db.GetBook(10).IsDownload);

            // The downloaded flag is expected to survive DeleteAllBooks plus reinsertion of the
            // same book.
            db.UpdateBookDownloaded("B10");
            db.DeleteAllBooks(1);
            db.InsertBooks(new List<Book> { NewBook(10, 1, "an") });
            Assert.True(db.GetBook(10).IsDownload);

            // DeleteBorrowBook, unlike DeleteAllBooks, also clears the downloaded flag, so a
            // reinserted copy starts undownloaded.
            db.DeleteBorrowBook("B10");
            Assert.Null(db.GetBook(10));
            db.InsertBooks(new List<Book> { NewBook(10, 1, "an") });
            Assert.False(db.GetBook(10).IsDownload);
        }

        [Fact]
        public void ChosenLibraries_SurviveDirectoryRefresh_UntilDeleted()
        {
            var directory = new LibraryResult { Library = new List<Library> { new Library { ID = 1, Name = "A" }, new Library { ID = 2, Name = "B" } } };
            db.InsertLibraries(directory);
            // Loading the library directory alone marks nothing as chosen.
            Assert.Empty(db.GetLibraries());

            db.UpdatetLibrariesChoosed(directory.Library[1]);
            directory.Library[1].Name = "B2";
            // Refreshing the directory after a choice updates the chosen library's name (B to B2)
            // without dropping the choice.
            db.InsertLibraries(directory);
            // A fresh instance on the same file proves the choice is stored in the database, not
            // in memory.
            var reopened = new DBSqlite(file);
            Library chosen = Assert.Single(reopened.GetLibraries());
            Assert.Equal("B2", chosen.Name);

            reopened.UpdatetLibrariesChoosed(directory.Library[0]);
            reopened.UpdatetLibrariesChoosed(directory.Library[1]);
            // After choosing 1 and then re-choosing 2, the expected order is 2 before 1.
            Assert.Equal(new[] { 2, 1 }, reopened.GetLibraries().Select(l => l.ID));

            reopened.DeleteLib(2);
            reopened.DeleteLib(1);
            // Once deleted, chosen libraries are not restored by a later directory refresh.
            reopened.InsertLibraries(directory);
            Assert.Empty(reopened.GetLibraries());
        }

        [Fact]
        public void Account_IsKeptPerLibrary_TokenUpdated_AndDeleted()
        {
            Assert.Null(db.GetAccount(1));
            db.InsertAccount(new Account { UserID = 7, UserName = "an", Token = "old", UserPassword = "pw", KeepLoggedIn = 1 }, 1);
            // The token is updated by user ID while the account is read back by library ID.
            db.UpdateUserToken(7, "new");

            Account account = db.GetAccount(1);
            Assert.Equal(("an", "new", "pw", 1), (account.UserName, account.Token, account.UserPassword, account.KeepLoggedIn));
            Assert.Null(db.GetAccount(2));

            db.DeleteAccount(1);
            Assert.Null(db.GetAccount(1));
        }

        [Fact]
        public void Note_InsertUpdateMoveSelectDelete()
        {
            long first = db.InsertNote(new Note { BookID = "B1", PageNumber = "3", NoteText = "a", Mode = 1, X = 5, Y = 6 });
            long second = db.InsertNote(new Note { BookID = "B1", PageNumber = "3", NoteText = "b" });
            Assert.NotEqual(first, second);

            // Moving the note from page 3 to page 4 should take it out of page 3's results,
            // leaving only the second note there.
            db.UpdateNote(new Note { ID = first, BookID = "B1", PageNumber = "4", NoteText = "c", Mode = 2, X = 50, Y = 60 });
            Note note = db.SelectNoteByID(first);
            Assert.Equal(("4", "c", 2L, 50L, 60L), (note.PageNumber, note.NoteText, note.Mode, note.X, note.Y));
            Assert.Equal(new[] { second }, db.SelectAllNoteByPageNumberAndBookID("3", "B1").Select(n => n.ID));
            Assert.Empty(db.SelectAllNoteByPageNumberAndBookID("4", "B2"));

            db.DeleteNote(first);
            Assert.Null(db.SelectNoteByID(first));
        }

        [Fact]
        public void BookMark_NoneReadsAsZero_ThenInsertAndDelete()
        {
            // A missing bookmark comes back as an object with BookMarkID 0 rather than null.
            Assert.Equal(0, db.GetBookMarkByPageNumber("B1", 2).BookMarkID);

            db.InsertBookMark(new BookMark { BookCode = "B1", PageNumber = 5 });
            db.InsertBookMark(new BookMark { BookCode = "B1", PageNumber = 2 });
            db.InsertBookMark(new BookMark { BookCode = "B2", PageNumber = 2 });
            Assert.True(db.GetBookMarkByPageNumber("B1", 2).BookMarkID > 0);
            // Bookmarks inserted for pages 5 then 2 are expected back sorted by page number.
            Assert.Equal(new[] { 2, 5 }, db.GetAllBookMarkByBookCode("B1").Select(b => b.PageNumber));

            // Deletion matches both book code and page, so B2's page-2 bookmark stays.
            db.DeleteBookMark("B1", 2);
            Assert.Equal(0, db.GetBookMarkByPageNumber("B1", 2).BookMarkID);
            Assert.True(db.GetBookMarkByPageNumber("B2", 2).BookMarkID > 0);
        }

        [Fact]
        public void BookUrls_AreKeptPerProduct_InOrder()
        {
            var link = new Dictionary<string, string> { ["pdf_link"] = "http://127.0.0.1/pdf/" };
            // The second argument groups URL rows under a product ID; the link dictionary and
            // HaveZip must round-trip.
            db.BulkInsertBookUrl(new List<ProductPdf> { new ProductPdf { ID = 1, FileTitle = "1", Forder = "/b_1/", Link = link, HaveZip = 1 }, new ProductPdf { ID = 2, Forder = "/b_2/" } }, 100);
            db.BulkInsertBookUrl(new List<ProductPdf> { new ProductPdf { ID = 3 } }, 200);

            List<ProductPdf> files = db.GetBookUrl(100);
            Assert.Equal(new[] { "/b_1/", "/b_2/" }, files.Select(f => f.Forder));
            Assert.Equal(("1", 1L, "http://127.0.0.1/pdf/"), (files[0].FileTitle, files[0].HaveZip, files[0].Link["pdf_link"]));

            // Deleting product 100's URLs leaves product 200's single row in place.
            db.DelelteBookUrl(100);
            Assert.Empty(db.GetBookUrl(100));
            Assert.Single(db.GetBookUrl(200));
        }

        [Fact]
        public void Categories_ReplaceWhatWasKept()
        {
            db.InsertCategories(new List<Category> { new Category { CategoryId = 1, CategoryName = "Cũ" }, new Category { CategoryId = 2 } });
            // A second insert replaces every kept category rather than merging, so only category 3
            // remains.
            db.InsertCategories(new List<Category> { new Category { CategoryId = 3, CategoryName = "Mới", ParentId = 1, CategoryOrder = 2 } });

            Category category = Assert.Single(db.GetAllCategories());
            Assert.Equal((3L, "Mới", 1L, 2), (category.CategoryId, category.CategoryName, category.ParentId, category.CategoryOrder));
        }
    }
}
