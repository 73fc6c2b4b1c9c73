using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using CustomEntity;
using CustomEntity.Model;
using Newtonsoft.Json;

namespace Bookworm.AppCode
{
    /// <summary>
    /// Cơ sở dữ liệu SQLite trên máy: thư viện đã chọn, tài khoản, sách mượn, tệp sách, đánh dấu trang, ghi chú, danh mục.
    /// </summary>
    public class DBSqlite
    {
        #region Fields
        private readonly string connectionString;

        /// <summary>
        /// IF NOT EXISTS runs harmlessly on every start but never alters a table that already
        /// exists. A column added here does not reach existing database files.
        /// </summary>
        private const string SCHEMA = @"
            CREATE TABLE IF NOT EXISTS Library (ID INTEGER PRIMARY KEY, Name TEXT, Domain TEXT, DonViID INTEGER, Choosed INTEGER NOT NULL DEFAULT 0);
            CREATE TABLE IF NOT EXISTS Account (LibraryID INTEGER PRIMARY KEY, UserID INTEGER, UserName TEXT, Token TEXT, UserPassword TEXT, KeepLoggedIn INTEGER);
            CREATE TABLE IF NOT EXISTS Book (BookId INTEGER, BookCode TEXT, BookName TEXT, BookCover TEXT, Author TEXT, LibraryId INTEGER, LibraryName TEXT,
                LibraryDomain TEXT, DonViId INTEGER, UserName TEXT, RemainDate REAL, GetDataDate TEXT, PRIMARY KEY (LibraryId, BookId, UserName));
            CREATE TABLE IF NOT EXISTS Download (BookCode TEXT PRIMARY KEY);
            CREATE TABLE IF NOT EXISTS BookUrl (ProductID INTEGER, ID INTEGER, CheckSum TEXT, FileSize INTEGER, FileTitle TEXT, Position INTEGER, Type TEXT,
                Url TEXT, Link TEXT, Forder TEXT, Format TEXT, HaveZip INTEGER);
            CREATE TABLE IF NOT EXISTS BookMark (BookMarkID INTEGER PRIMARY KEY AUTOINCREMENT, BookCode TEXT, PageNumber INTEGER, UNIQUE (BookCode, PageNumber));
            CREATE TABLE IF NOT EXISTS Note (ID INTEGER PRIMARY KEY AUTOINCREMENT, BookID TEXT, PageNumber TEXT, NoteText TEXT, Mode INTEGER, X INTEGER, Y INTEGER);
            CREATE TABLE IF NOT EXISTS Category (CategoryId INTEGER PRIMARY KEY, CategoryName TEXT, CategoryCode TEXT, ParentId INTEGER, CategoryOrder INTEGER);";

        /// <summary>
        /// REPLACE on the key (LibraryId, BookId, UserName) deletes the old row and inserts a new
        /// one. The book therefore moves to the end of GetBookBorrowed's rowid order.
        /// </summary>
        private const string INSERT_BOOK = @"INSERT OR REPLACE INTO Book (BookId, BookCode, BookName, BookCover, Author, LibraryId, LibraryName, LibraryDomain, DonViId,
            UserName, RemainDate, GetDataDate) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11)";

        /// <summary>
        /// LEFT JOIN keeps books whose library has no saved account; UserPassword is then NULL.
        /// IsDownload comes from the separate Download table, is 1 or 0, and survives a delete and
        /// re-insert of the book.
        /// </summary>
        private const string SELECT_BOOK = @"SELECT b.*, a.UserPassword, EXISTS (SELECT 1 FROM Download d WHERE d.BookCode = b.BookCode) AS IsDownload
            FROM Book b LEFT JOIN Account a ON a.LibraryID = b.LibraryId AND a.UserName = b.UserName";

        private const string INSERT_BOOK_URL = @"INSERT INTO BookUrl (ProductID, ID, CheckSum, FileSize, FileTitle, Position, Type, Url, Link, Forder, Format, HaveZip)
            VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11)";
        #endregion

        #region Constructor
        /// <summary>
        /// Mở (hoặc tạo) tệp cơ sở dữ liệu và tạo các bảng nếu chưa có.
        /// </summary>
        /// <param name="databaseFile">Đường dẫn tệp SQLite.</param>
        public DBSqlite(string databaseFile)
        {
            // The builder quotes the path, so characters such as ';' do not break the connection
            // string. SQLite creates the file when it is missing.
            connectionString = new SQLiteConnectionStringBuilder { DataSource = databaseFile }.ConnectionString;
            Execute(SCHEMA);
        }
        #endregion

        #region Libraries
        /// <summary>
        /// Lấy các thư viện người dùng đã chọn, thư viện chọn sau cùng đứng đầu.
        /// </summary>
        public List<Library> GetLibraries()
        {
            // Choosed 0 means not chosen. Larger values were chosen later, so the newest comes
            // first.
            return Query("SELECT ID, Name, Domain, DonViID FROM Library WHERE Choosed > 0 ORDER BY Choosed DESC", r => new Library
            {
                ID = Convert.ToInt32(r["ID"]),
                Name = r["Name"] as string,
                Domain = r["Domain"] as string,
                DonViID = Convert.ToInt32(r["DonViID"])
            });
        }

        /// <summary>
        /// Lưu danh sách thư viện lấy từ server, giữ nguyên cờ đã chọn.
        /// </summary>
        public void InsertLibraries(LibraryResult libraryResult)
        {
            // The upsert leaves Choosed untouched, so refreshing the list from the server keeps
            // the user's selections and their order.
            ExecuteAll(@"INSERT INTO Library (ID, Name, Domain, DonViID) VALUES (@p0, @p1, @p2, @p3)
                ON CONFLICT (ID) DO UPDATE SET Name = excluded.Name, Domain = excluded.Domain, DonViID = excluded.DonViID",
                libraryResult.Library, l => new object[] { l.ID, l.Name, l.Domain, l.DonViID });
        }

        /// <summary>
        /// Đánh dấu thư viện là đã chọn.
        /// </summary>
        public void UpdatetLibrariesChoosed(Library library)
        {
            // Choosed becomes one more than the current maximum. Example: rows with 0, 1 and 3
            // give 4, which places this library first. An existing row keeps its name and domain;
            // only Choosed changes.
            Execute(@"INSERT INTO Library (ID, Name, Domain, DonViID, Choosed) VALUES (@p0, @p1, @p2, @p3, (SELECT IFNULL(MAX(Choosed), 0) + 1 FROM Library))
                ON CONFLICT (ID) DO UPDATE SET Choosed = excluded.Choosed", library.ID, library.Name, library.Domain, library.DonViID);
        }

        /// <summary>
        /// Xóa thư viện khỏi danh sách đã chọn.
        /// </summary>
        public void DeleteLib(int id)
        {
            // Deletes the whole row, not just the flag, so a later InsertLibraries brings it back
            // with Choosed 0. The library's account and books stay.
            Execute("DELETE FROM Library WHERE ID = @p0", id);
        }
        #endregion

        #region Account
        /// <summary>
        /// Lưu tài khoản đăng nhập của thư viện (thay tài khoản cũ).
        /// </summary>
        public void InsertAccount(Account account, int libraryId)
        {
            // LibraryID is the key, so each library holds one account and a new login replaces the
            // old one.
            Execute("INSERT OR REPLACE INTO Account (LibraryID, UserID, UserName, Token, UserPassword, KeepLoggedIn) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                libraryId, account.UserID, account.UserName, account.Token, account.UserPassword, account.KeepLoggedIn);
        }

        /// <summary>
        /// Xóa tài khoản đã lưu của thư viện (đăng xuất).
        /// </summary>
        public void DeleteAccount(int libraryId)
        {
            Execute("DELETE FROM Account WHERE LibraryID = @p0", libraryId);
        }

        /// <summary>
        /// Cập nhật token mới sau khi đăng nhập lại.
        /// </summary>
        public void UpdateUserToken(long userId, string token)
        {
            // Matches on UserID alone, so every library account with this UserID gets the token.
            Execute("UPDATE Account SET Token = @p1 WHERE UserID = @p0", userId, token);
        }

        /// <summary>
        /// Lấy tài khoản đã lưu của thư viện, null nếu không có.
        /// </summary>
        public Account GetAccount(int libraryId)
        {
            return Query("SELECT * FROM Account WHERE LibraryID = @p0", r => new Account
            {
                UserID = Convert.ToInt64(r["UserID"]),
                UserName = r["UserName"] as string,
                Token = r["Token"] as string,
                UserPassword = r["UserPassword"] as string,
                KeepLoggedIn = Convert.ToInt32(r["KeepLoggedIn"])
            }, libraryId).FirstOrDefault();
        }
        #endregion

        #region Books
        /// <summary>
        /// Lưu sách mượn (thay bản ghi cùng sách, cùng người dùng); ghi thời điểm lấy dữ liệu nếu chưa có.
        /// </summary>
        public void InsertBooks(List<Book> books)
        {
            // A fixed invariant format keeps stored dates independent of the user's culture and
            // lets them sort as text.
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            ExecuteAll(INSERT_BOOK, books, b => new object[] { b.BookId, b.BookCode, b.BookName, b.BookCover, b.Author, b.LibraryId, b.LibraryName,
                b.LibraryDomain, b.DonViId, b.UserName, b.RemainDate, string.IsNullOrEmpty(b.GetDataDate) ? now : b.GetDataDate });
        }

        /// <summary>
        /// Lấy sách đang mượn của người dùng, kèm mật khẩu đã lưu của thư viện để đăng nhập lại.
        /// </summary>
        /// <param name="nameObject">Tên màn hình gọi.</param>
        /// <param name="userName">Tên đăng nhập.</param>
        public List<Book> GetBookBorrowed(string nameObject, string userName)
        {
            // rowid order is insertion order, so a book re-saved by InsertBooks moves to the end.
            return Query(SELECT_BOOK + " WHERE b.UserName = @p0 ORDER BY b.rowid", ReadBook, userName);
        }

        /// <summary>
        /// Lấy sách đã lưu theo mã sản phẩm, null nếu không có.
        /// </summary>
        public Book GetBook(long productId)
        {
            // Matches on BookId alone. If several libraries or users have the book, the row
            // returned is whichever SQLite yields first.
            return Query(SELECT_BOOK + " WHERE b.BookId = @p0", ReadBook, productId).FirstOrDefault();
        }

        /// <summary>
        /// Người dùng có đang mượn sách này không.
        /// </summary>
        public bool HaveBook(long bookId, string userName)
        {
            return Query("SELECT 1 FROM Book WHERE BookId = @p0 AND UserName = @p1", r => true, bookId, userName).Count > 0;
        }

        /// <summary>
        /// Xóa sách đã trả hoặc hết hạn, cùng dấu đã tải.
        /// </summary>
        public void DeleteBorrowBook(string code)
        {
            // Both statements run in one command and share @p0. They remove the book for every
            // user and library with this code.
            Execute("DELETE FROM Book WHERE BookCode = @p0; DELETE FROM Download WHERE BookCode = @p0", code);
        }

        /// <summary>
        /// Xóa toàn bộ sách của thư viện (trước khi đồng bộ lại).
        /// </summary>
        public void DeleteAllBooks(int libraryId)
        {
            // Download rows are left alone, so a book re-added after sync still shows as
            // downloaded.
            Execute("DELETE FROM Book WHERE LibraryId = @p0", libraryId);
        }

        /// <summary>
        /// Đánh dấu sách đã tải xong; dấu này còn qua lần đồng bộ lại sách mượn.
        /// </summary>
        public void UpdateBookDownloaded(string code)
        {
            // OR IGNORE makes a second call for the same code a no-op.
            Execute("INSERT OR IGNORE INTO Download (BookCode) VALUES (@p0)", code);
        }
        #endregion

        #region Book files
        /// <summary>
        /// Xóa các tệp đã lưu của sách.
        /// </summary>
        public void DelelteBookUrl(long productId)
        {
            // BookUrl has no key and BulkInsertBookUrl only appends. Saving a book's files twice
            // without this delete duplicates them.
            Execute("DELETE FROM BookUrl WHERE ProductID = @p0", productId);
        }

        /// <summary>
        /// Lưu các tệp của sách (kèm thư mục giải nén).
        /// </summary>
        public void BulkInsertBookUrl(List<ProductPdf> items, long productId)
        {
            // Link is stored as JSON text and GetBookUrl parses it back. A null Link stays NULL.
            ExecuteAll(INSERT_BOOK_URL, items, p => new object[] { productId, p.ID, p.CheckSum, p.FileSize, p.FileTitle, p.Position, p.Type, p.Url,
                p.Link == null ? null : JsonConvert.SerializeObject(p.Link), p.Forder, p.Format, p.HaveZip });
        }

        /// <summary>
        /// Lấy các tệp của sách theo thứ tự đã lưu.
        /// </summary>
        public List<ProductPdf> GetBookUrl(long productId)
        {
            // rowid order returns the files in the order of the list that was saved.
            return Query("SELECT * FROM BookUrl WHERE ProductID = @p0 ORDER BY rowid", r => new ProductPdf
            {
                ID = Convert.ToInt64(r["ID"]),
                CheckSum = r["CheckSum"] as string,
                FileSize = Convert.ToInt64(r["FileSize"]),
                FileTitle = r["FileTitle"] as string,
                Position = Convert.ToInt64(r["Position"]),
                Type = r["Type"] as string,
                Url = r["Url"] as string,
                Link = r["Link"] is string link ? JsonConvert.DeserializeObject<Dictionary<string, string>>(link) : null,
                Forder = r["Forder"] as string,
                Format = r["Format"] as string,
                HaveZip = Convert.ToInt64(r["HaveZip"])
            }, productId);
        }
        #endregion

        #region Bookmarks
        /// <summary>
        /// Đánh dấu trang.
        /// </summary>
        public void InsertBookMark(BookMark bookMark)
        {
            // UNIQUE (BookCode, PageNumber) with OR IGNORE means marking an already marked page
            // changes nothing.
            Execute("INSERT OR IGNORE INTO BookMark (BookCode, PageNumber) VALUES (@p0, @p1)", bookMark.BookCode, bookMark.PageNumber);
        }

        /// <summary>
        /// Bỏ đánh dấu trang.
        /// </summary>
        public void DeleteBookMark(string code, int page)
        {
            Execute("DELETE FROM BookMark WHERE BookCode = @p0 AND PageNumber = @p1", code, page);
        }

        /// <summary>
        /// Lấy đánh dấu của trang; trang chưa đánh dấu trả về BookMarkID = 0.
        /// </summary>
        public BookMark GetBookMarkByPageNumber(string code, int page)
        {
            // Never returns null.
            return Query("SELECT * FROM BookMark WHERE BookCode = @p0 AND PageNumber = @p1", ReadBookMark, code, page).FirstOrDefault()
                ?? new BookMark { BookCode = code, PageNumber = page };
        }

        /// <summary>
        /// Lấy tất cả trang đã đánh dấu của sách.
        /// </summary>
        public List<BookMark> GetAllBookMarkByBookCode(string code)
        {
            return Query("SELECT * FROM BookMark WHERE BookCode = @p0 ORDER BY PageNumber", ReadBookMark, code);
        }
        #endregion

        #region Notes
        /// <summary>
        /// Thêm ghi chú, trả về mã ghi chú mới.
        /// </summary>
        public long InsertNote(Note note)
        {
            // RETURNING yields the new ID as a row, hence Query instead of Execute. The first row
            // is the inserted note.
            return Convert.ToInt64(Query("INSERT INTO Note (BookID, PageNumber, NoteText, Mode, X, Y) VALUES (@p0, @p1, @p2, @p3, @p4, @p5) RETURNING ID",
                r => r["ID"], note.BookID, note.PageNumber, note.NoteText, note.Mode, note.X, note.Y)[0]);
        }

        /// <summary>
        /// Sửa nội dung, kiểu, vị trí và trang của ghi chú.
        /// </summary>
        public void UpdateNote(Note note)
        {
            // BookID is not updated, so a note stays with its book.
            Execute("UPDATE Note SET PageNumber = @p1, NoteText = @p2, Mode = @p3, X = @p4, Y = @p5 WHERE ID = @p0",
                note.ID, note.PageNumber, note.NoteText, note.Mode, note.X, note.Y);
        }

        /// <summary>
        /// Xóa ghi chú.
        /// </summary>
        public void DeleteNote(long id)
        {
            Execute("DELETE FROM Note WHERE ID = @p0", id);
        }

        /// <summary>
        /// Lấy ghi chú theo mã, null nếu không có.
        /// </summary>
        public Note SelectNoteByID(long id)
        {
            return Query("SELECT * FROM Note WHERE ID = @p0", ReadNote, id).FirstOrDefault();
        }

        /// <summary>
        /// Lấy các ghi chú của một trang sách.
        /// </summary>
        public List<Note> SelectAllNoteByPageNumberAndBookID(string pageNumber, string code)
        {
            // PageNumber is TEXT and compared as text, so "3" and "03" are different pages.
            return Query("SELECT * FROM Note WHERE PageNumber = @p0 AND BookID = @p1 ORDER BY ID", ReadNote, pageNumber, code);
        }
        #endregion

        #region Categories
        /// <summary>
        /// Lấy danh mục đã lưu của thư viện.
        /// </summary>
        public List<Category> GetAllCategories()
        {
            // There is no ORDER BY; CategoryOrder is returned for the caller to sort by.
            return Query("SELECT * FROM Category", r => new Category
            {
                CategoryId = Convert.ToInt64(r["CategoryId"]),
                CategoryName = r["CategoryName"] as string,
                CategoryCode = r["CategoryCode"] as string,
                ParentId = Convert.ToInt64(r["ParentId"]),
                CategoryOrder = Convert.ToInt32(r["CategoryOrder"])
            });
        }

        /// <summary>
        /// Thay danh mục đã lưu bằng danh mục mới.
        /// </summary>
        public void InsertCategories(List<Category> categories)
        {
            // The DELETE runs in the same transaction as the inserts, so a failure leaves the old
            // categories. An empty list empties the table.
            ExecuteAll("INSERT OR REPLACE INTO Category (CategoryId, CategoryName, CategoryCode, ParentId, CategoryOrder) VALUES (@p0, @p1, @p2, @p3, @p4)",
                categories, c => new object[] { c.CategoryId, c.CategoryName, c.CategoryCode, c.ParentId, c.CategoryOrder }, "DELETE FROM Category");
        }
        #endregion

        #region Helpers
        /// <summary>
        /// A NULL RemainDate maps to null. Password comes from the joined Account and is null when
        /// the library has no saved account.
        /// </summary>
        private static Book ReadBook(IDataRecord r)
        {
            return new Book
            {
                BookId = Convert.ToInt64(r["BookId"]),
                BookCode = r["BookCode"] as string,
                BookName = r["BookName"] as string,
                BookCover = r["BookCover"] as string,
                Author = r["Author"] as string,
                LibraryId = Convert.ToInt32(r["LibraryId"]),
                LibraryName = r["LibraryName"] as string,
                LibraryDomain = r["LibraryDomain"] as string,
                DonViId = Convert.ToInt32(r["DonViId"]),
                UserName = r["UserName"] as string,
                RemainDate = r["RemainDate"] is DBNull ? (double?)null : Convert.ToDouble(r["RemainDate"]),
                GetDataDate = r["GetDataDate"] as string,
                IsDownload = Convert.ToInt64(r["IsDownload"]) == 1,
                Password = r["UserPassword"] as string
            };
        }

        private static BookMark ReadBookMark(IDataRecord r)
        {
            return new BookMark
            {
                BookMarkID = Convert.ToInt64(r["BookMarkID"]),
                BookCode = r["BookCode"] as string,
                PageNumber = Convert.ToInt32(r["PageNumber"])
            };
        }

        private static Note ReadNote(IDataRecord r)
        {
            return new Note
            {
                ID = Convert.ToInt64(r["ID"]),
                BookID = r["BookID"] as string,
                PageNumber = r["PageNumber"] as string,
                NoteText = r["NoteText"] as string,
                Mode = Convert.ToInt64(r["Mode"]),
                X = Convert.ToInt64(r["X"]),
                Y = Convert.ToInt64(r["Y"])
            };
        }

        /// <summary>
        /// Each call opens and closes its own connection, so no transaction or state is shared
        /// between calls.
        /// </summary>
        private SQLiteConnection Open()
        {
            var connection = new SQLiteConnection(connectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Gán tham số @p0, @p1... theo thứ tự giá trị.
        /// </summary>
        private static void SetParameters(SQLiteCommand command, object[] values)
        {
            // ExecuteAll reuses one command, so the previous item's parameters must be removed
            // first.
            command.Parameters.Clear();
            for (int i = 0; i < values.Length; i++)
            {
                // values[0] binds to @p0, values[1] to @p1, and so on. A C# null becomes SQL NULL.
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }
        }

        private void Execute(string sql, params object[] values)
        {
            using (SQLiteConnection connection = Open())
            using (var command = new SQLiteCommand(sql, connection))
            {
                SetParameters(command, values);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Chạy một câu lệnh cho từng phần tử trong cùng một giao dịch, sau câu lệnh xóa (nếu có).
        /// </summary>
        private void ExecuteAll<T>(string sql, IEnumerable<T> items, Func<T, object[]> values, string clearSql = null)
        {
            // One transaction makes the batch all or nothing. Disposing it uncommitted after an
            // exception rolls back every row, including the clear.
            using (SQLiteConnection connection = Open())
            using (SQLiteTransaction transaction = connection.BeginTransaction())
            using (var command = new SQLiteCommand(sql, connection, transaction))
            {
                // The clear runs before the inserts even when items is empty.
                if (clearSql != null)
                {
                    using (var clear = new SQLiteCommand(clearSql, connection, transaction))
                    {
                        clear.ExecuteNonQuery();
                    }
                }
                foreach (T item in items)
                {
                    SetParameters(command, values(item));
                    command.ExecuteNonQuery();
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Rows are copied into the list before the connection closes. read must therefore take its
        /// values inside the callback and not keep the record.
        /// </summary>
        private List<T> Query<T>(string sql, Func<IDataRecord, T> read, params object[] values)
        {
            var result = new List<T>();
            using (SQLiteConnection connection = Open())
            using (var command = new SQLiteCommand(sql, connection))
            {
                SetParameters(command, values);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(read(reader));
                    }
                }
            }
            return result;
        }
        #endregion
    }
}
