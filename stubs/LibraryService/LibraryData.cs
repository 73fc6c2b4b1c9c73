// Stands in for the library's cbs web service: its data and rules, written from the program's callers.
// Libraries, users, group policies, themes, categories, products and book media come from seed.json;
// tokens, loans, reservations and comments are kept in memory while the server runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CustomEntity;
using CustomEntity.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LibraryService
{
    public class SeedUser
    {
        public long UserID { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string FullName { get; set; }
    }

    public class SeedLibrary
    {
        public int ID { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public int DonViID { get; set; }

        public string Domain { get; set; }

        public Policy Policy { get; set; }

        public Theme Theme { get; set; }

        public List<SeedUser> Users { get; set; }

        public List<Category> Categories { get; set; }

        public List<ProductDetail> Products { get; set; }
    }

    public class SeedMedia
    {
        public string Format { get; set; }

        public JObject Additional { get; set; }

        public JObject Clickable { get; set; }

        public Dictionary<string, int> Exams { get; set; }
    }

    public class Seed
    {
        public List<SeedLibrary> Libraries { get; set; }

        public Dictionary<string, SeedMedia> Media { get; set; }
    }

    public class Loan
    {
        public SeedLibrary Library { get; set; }

        public SeedUser User { get; set; }

        public ProductDetail Product { get; set; }

        public DateTime? Due { get; set; }

        public int Renews { get; set; }
    }

    public class LibraryData
    {
        private const string TokenExpired = "Phiên đăng nhập đã hết hạn, vui lòng đăng nhập lại";
        private readonly Seed seed;
        private readonly Dictionary<string, SeedUser> tokens = new Dictionary<string, SeedUser>();
        private readonly List<Loan> loans = new List<Loan>();
        private readonly List<Loan> holds = new List<Loan>();
        private readonly Dictionary<string, List<Comment>> comments = new Dictionary<string, List<Comment>>();

        public LibraryData(string baseUrl)
        {
            using (StreamReader reader = new StreamReader(typeof(LibraryData).Assembly.GetManifestResourceStream("seed.json")))
            {
                seed = JsonConvert.DeserializeObject<Seed>(reader.ReadToEnd());
            }
            foreach (SeedLibrary lib in seed.Libraries)
            {
                lib.Domain = baseUrl + "/" + lib.Code;
                lib.Theme.LogoImage = Image(lib, "logo");
                lib.Theme.BannerImages = new BannerTheme { UrlImage1 = Image(lib, "banner1"), UrlImage2 = Image(lib, "banner2"), UrlImage3 = Image(lib, "banner3") };
                foreach (ProductDetail product in lib.Products)
                {
                    Category category = lib.Categories.First(c => c.CategoryId == product.CategoryID);
                    product.CategoryName = category.CategoryName;
                    product.CategoryCode = category.CategoryCode;
                    product.CategoryType = "Sách điện tử";
                    product.iDonVi = lib.DonViID;
                    product.Free = true;
                    product.ProductCover = product.ProductThumb = Image(lib, product.ProductCode);
                    AddFiles(lib, product);
                }
            }
        }

        public static string Image(SeedLibrary lib, string name) => lib.Domain + "/cbs/images/" + name + ".png";

        // product_pdf points back at this server; a book with media has json/data parts and an exercise zip.
        private void AddFiles(SeedLibrary lib, ProductDetail product)
        {
            string download = lib.Domain + "/cbs/download/";
            seed.Media.TryGetValue(product.ProductCode, out SeedMedia media);
            ProductPdf pdf = new ProductPdf { ID = product.ID, Position = 1, FileTitle = product.ProductTitle, Type = "application/pdf", Url = download + "pdf/", Format = media != null ? media.Format : "" };
            product.ProductPdfs = new List<ProductPdf> { pdf };
            product.ProductDatas = new List<ProductData>();
            if (media == null)
            {
                return;
            }
            if (pdf.Format == "interactive")
            {
                pdf.Link = new Dictionary<string, string> { ["pdf_link"] = download + "pdf/", ["json_link"] = download + "json/", ["data_link"] = download + "data/" };
            }
            else
            {
                product.ProductDatas.Add(new ProductData { Type = "Metadata/Zip", Url = download + "json/" });
                product.ProductDatas.Add(new ProductData { Type = "Data/Zip", Url = download + "data/" });
            }
            product.ProductDatas.Add(new ProductData { Type = "Quiz/Zip", Url = download + "quiz/" });
        }

        #region Lookups

        public SeedLibrary Library(string code) => seed.Libraries.FirstOrDefault(l => l.Code == code);

        public ProductDetail Product(SeedLibrary lib, int productId) => lib.Products.FirstOrDefault(p => p.ID == productId);

        private static SeedUser User(SeedLibrary lib, string userName) => lib.Users.FirstOrDefault(u => u.UserName == userName);

        // Tokens are kept per user: the newest login replaces the user's older token.
        private SeedUser Holder(SeedLibrary lib, string token) => tokens.TryGetValue(token, out SeedUser user) && lib.Users.Contains(user) ? user : null;

        private static ValidateMessage Message(string code, string text) => new ValidateMessage { VMCode = code, Message = text };

        private static bool Has(string text, string keyword) => CultureInfo.InvariantCulture.CompareInfo.IndexOf(text ?? "", keyword, CompareOptions.IgnoreCase) >= 0;

        private static bool InCategory(SeedLibrary lib, ProductDetail product, long categoryId) =>
            product.CategoryID == categoryId || lib.Categories.Any(c => c.CategoryId == product.CategoryID && c.ParentId == categoryId);

        #endregion

        #region Catalogue

        public LibraryResult Directory() => new LibraryResult { Library = seed.Libraries.Select(l => new Library { ID = l.ID, Name = l.Name, Domain = l.Domain, DonViID = l.DonViID }).ToList() };

        public SearchProductEngResult Search(SeedLibrary lib, string keyword, int order, int page, int pageSize, long? categoryId)
        {
            IEnumerable<ProductDetail> found = lib.Products.Where(p => (keyword == "1=1" || Has(p.ProductTitle, keyword) || Has(p.Author, keyword))
                && (categoryId == null || InCategory(lib, p, categoryId.Value)));
            found = (SortOrderBook)order switch
            {
                SortOrderBook.TITLEASC => found.OrderBy(p => p.ProductTitle),
                SortOrderBook.TIMEASC => found.OrderBy(p => p.ProductTime),
                _ => found.OrderByDescending(p => p.ProductTime)
            };
            BookByCollectionResult rows = Rows(found.ToList(), page, pageSize);
            return new SearchProductEngResult { ProductList = rows.Products, ItemPerPage = pageSize, Page = page, TotalItems = rows.TotalItem, TotalPages = rows.TotalPage };
        }

        public BookByCollectionResult Collection(SeedLibrary lib, long categoryId, int page, int pageSize) =>
            Rows(lib.Products.Where(p => InCategory(lib, p, categoryId)).OrderByDescending(p => p.ProductTime).ToList(), page, pageSize);

        public BookByCollectionResult Related(SeedLibrary lib, int productId)
        {
            ProductDetail book = Product(lib, productId);
            return Rows(lib.Products.Where(p => book != null && p.CategoryID == book.CategoryID && p.ID != book.ID).ToList(), 1, 10);
        }

        private static BookByCollectionResult Rows(List<ProductDetail> items, int page, int pageSize) => new BookByCollectionResult
        {
            Products = items.Skip((page - 1) * pageSize).Take(pageSize).Select(Row).ToList(),
            Page = page,
            ItemPerPage = pageSize,
            TotalItem = items.Count,
            TotalPage = (items.Count + pageSize - 1) / pageSize
        };

        private static Product Row(ProductDetail p) => new Product
        {
            ID = p.ID, ProductCode = p.ProductCode, ProductTitle = p.ProductTitle, Author = p.Author, CreatorName = p.Author,
            CategoryID = p.CategoryID, CategoryName = p.CategoryName, CategoryCode = p.CategoryCode, CategoryType = p.CategoryType,
            PublisherName = p.PublisherName, ProductCover = p.ProductCover, Free = p.Free, iDonVi = p.iDonVi
        };

        #endregion

        #region Account

        public AccountResult Login(SeedLibrary lib, string userName, string password)
        {
            SeedUser user = User(lib, userName);
            if (user == null || user.Password != password)
            {
                return new AccountResult { Account = new Account { UserName = userName, Message = new AccountMessage { VMCode = "LG03", MessageContent = "Tên đăng nhập hoặc mật khẩu không đúng" } } };
            }
            foreach (string old in tokens.Where(t => t.Value == user).Select(t => t.Key).ToList())
            {
                tokens.Remove(old);
            }
            string token = Guid.NewGuid().ToString("N");
            tokens[token] = user;
            return new AccountResult { Account = new Account { UserID = user.UserID, UserName = user.UserName, Token = token, Message = new AccountMessage { VMCode = "LG01", MessageContent = "Đăng nhập thành công" } } };
        }

        public Policy PolicyOf(SeedLibrary lib, string userName)
        {
            SeedUser user = User(lib, userName);
            if (user == null)
            {
                return null;
            }
            Policy policy = JObject.FromObject(lib.Policy).ToObject<Policy>();
            policy.Username = user.UserName;
            policy.FullName = user.FullName;
            return policy;
        }

        #endregion

        #region Loans

        // Loans past their due time are gone.
        private List<Loan> LoansOf(SeedLibrary lib, SeedUser user)
        {
            loans.RemoveAll(l => l.Due < DateTime.Now);
            return loans.Where(l => l.Library == lib && l.User == user).ToList();
        }

        private Loan LoanOf(SeedLibrary lib, SeedUser user, int productId) => LoansOf(lib, user).FirstOrDefault(l => l.Product.ID == productId);

        private static DateTime? AddDays(DateTime? from, int days) => days < 0 || from == null ? null : from.Value.AddDays(days);

        private static double Remain(Loan loan) => loan.Due == null ? -1 : Math.Max(0, Math.Floor((loan.Due.Value - DateTime.Now).TotalSeconds));

        private static Book ToBook(Loan loan, double? remain) => new Book
        {
            BookId = loan.Product.ID, BookCode = loan.Product.ProductCode, BookName = loan.Product.ProductTitle, BookCover = loan.Product.ProductCover,
            Author = loan.Product.Author, LibraryId = loan.Library.ID, LibraryName = loan.Library.Name, LibraryDomain = loan.Library.Domain,
            DonViId = loan.Library.DonViID, UserName = loan.User.UserName, RemainDate = remain
        };

        public ValidateMessage Borrow(SeedLibrary lib, string token, int productId)
        {
            SeedUser user = Holder(lib, token);
            ProductDetail product = Product(lib, productId);
            if (user == null)
            {
                return Message("LG02", TokenExpired);
            }
            if (product == null)
            {
                return Message("MS04", "Không tìm thấy tài liệu");
            }
            if (LoanOf(lib, user, productId) != null)
            {
                return Message("MS03", "Bạn đang mượn tài liệu này");
            }
            if (lib.Policy.EdataQuota >= 0 && LoansOf(lib, user).Count >= lib.Policy.EdataQuota)
            {
                return Message("MS02", string.Format("Bạn đã mượn tối đa {0} tài liệu", lib.Policy.EdataQuota));
            }
            loans.Add(new Loan { Library = lib, User = user, Product = product, Due = AddDays(DateTime.Now, lib.Policy.EdataTimeView) });
            return Message("MS01", "Mượn tài liệu thành công");
        }

        public BorrowsDate BorrowDate(SeedLibrary lib, string userName, int productId)
        {
            Loan loan = LoanOf(lib, User(lib, userName), productId);
            return new BorrowsDate
            {
                ValidateMessage = Message("BD01", loan != null ? "Bạn đang mượn tài liệu này" : "Bạn chưa mượn tài liệu này"),
                Status = loan != null,
                RemainDate = loan != null ? Remain(loan).ToString(CultureInfo.InvariantCulture) : "0"
            };
        }

        public ViewHistoryBResult History(SeedLibrary lib, string userName, int productId) =>
            new ViewHistoryBResult { HistoryList = LoansOf(lib, User(lib, userName)).Where(l => l.Product.ID == productId).Select(l => ToBook(l, Remain(l))).ToList() };

        public ViewHistoryBResult Loans(SeedLibrary lib, string token)
        {
            SeedUser user = Holder(lib, token);
            if (user == null)
            {
                return new ViewHistoryBResult { ValidateMessage = Message("LG02", TokenExpired) };
            }
            return new ViewHistoryBResult { HistoryList = LoansOf(lib, user).Select(l => ToBook(l, Remain(l))).ToList() };
        }

        public ValidateMessage Extend(SeedLibrary lib, string token, int productId)
        {
            SeedUser user = Holder(lib, token);
            if (user == null)
            {
                return Message("LG02", TokenExpired);
            }
            Loan loan = LoanOf(lib, user, productId);
            if (loan == null)
            {
                return Message("GT02", "Bạn không mượn tài liệu này");
            }
            if (lib.Policy.EdataRenewTime >= 0 && loan.Renews >= lib.Policy.EdataRenewTime)
            {
                return Message("GT03", string.Format("Tài liệu đã được gia hạn tối đa {0} lần", lib.Policy.EdataRenewTime));
            }
            loan.Renews++;
            loan.Due = AddDays(loan.Due, lib.Policy.EdataRenewTimeOut);
            return Message("GT01", "Gia hạn tài liệu thành công");
        }

        public ValidateMessage Return(SeedLibrary lib, string userName, int productId)
        {
            Loan loan = LoanOf(lib, User(lib, userName), productId);
            if (loan == null)
            {
                return Message("GT02", "Bạn không mượn tài liệu này");
            }
            loans.Remove(loan);
            return Message("GT01", "Trả tài liệu thành công");
        }

        public CheckOffline CheckOffline(SeedLibrary lib, string userName, int productId) => new CheckOffline
        {
            ValidateMessage = LoanOf(lib, User(lib, userName), productId) != null
                ? Message("CO01", "Tài liệu vẫn đang được mượn")
                : Message("CO04", "Tài liệu đã hết hạn mượn hoặc đã được trả")
        };

        #endregion

        #region Reservations

        public ValidateMessage PlaceHold(SeedLibrary lib, string token, int productId)
        {
            SeedUser user = Holder(lib, token);
            ProductDetail product = Product(lib, productId);
            if (user == null)
            {
                return Message("LG02", TokenExpired);
            }
            if (product == null)
            {
                return Message("PH03", "Không tìm thấy tài liệu");
            }
            if (holds.Any(h => h.User == user && h.Product == product))
            {
                return Message("PH02", "Bạn đã đặt giữ tài liệu này");
            }
            holds.Add(new Loan { Library = lib, User = user, Product = product });
            return Message("PH01", "Đặt giữ tài liệu thành công");
        }

        public ValidateMessage CancelHold(SeedLibrary lib, string token, int productId)
        {
            SeedUser user = Holder(lib, token);
            if (user == null)
            {
                return Message("LG02", TokenExpired);
            }
            return holds.RemoveAll(h => h.User == user && h.Product.ID == productId) > 0
                ? Message("CH01", "Hủy đặt giữ tài liệu thành công")
                : Message("CH02", "Bạn chưa đặt giữ tài liệu này");
        }

        public PlaceHolding Holds(SeedLibrary lib, string token)
        {
            SeedUser user = Holder(lib, token);
            if (user == null)
            {
                return new PlaceHolding { ValidateMessage = Message("LG02", TokenExpired) };
            }
            List<Book> books = holds.Where(h => h.User == user).Select(h => ToBook(h, null)).ToList();
            return new PlaceHolding { ValidateMessage = books.Count == 0 ? Message("PL02", "Bạn chưa đặt giữ tài liệu nào") : null, Books = books };
        }

        #endregion

        #region Comments

        private List<Comment> CommentsOf(SeedLibrary lib, int productId)
        {
            string key = lib.Code + "/" + productId;
            if (!comments.TryGetValue(key, out List<Comment> list))
            {
                comments[key] = list = new List<Comment>();
            }
            return list;
        }

        public ServiceResult AddComment(SeedLibrary lib, JObject body)
        {
            SeedUser user = lib.Users.FirstOrDefault(u => u.UserID == (long)body["PATRON_ID"]);
            ProductDetail product = Product(lib, (int)body["EDATA_FILE_ID"]);
            string content = (string)body["CONTENT"];
            if (user == null || product == null || string.IsNullOrWhiteSpace(content))
            {
                return new ServiceResult { VMCode = "EC01", Message = "Gửi bình luận không thành công" };
            }
            CommentsOf(lib, product.ID).Insert(0, new Comment { UserName = user.FullName, Content = content });
            return new ServiceResult { VMCode = "EC02", Message = "Gửi bình luận thành công" };
        }

        // Newest first; PAGE_INDEX counts from zero.
        public List<Comment> Comments(SeedLibrary lib, JObject body) =>
            CommentsOf(lib, (int)body["EDATA_FILE_ID"]).Skip((int)body["PAGE_INDEX"] * (int)body["PAGE_SIZE"]).Take((int)body["PAGE_SIZE"]).ToList();

        #endregion

        #region Downloads

        public ValidateMessage CheckDownload(SeedLibrary lib, string token, string code)
        {
            SeedUser user = Holder(lib, token);
            if (user == null)
            {
                return Message("LG02", TokenExpired);
            }
            return LoansOf(lib, user).Any(l => l.Product.ProductCode == code)
                ? Message("DL01", "Được phép tải tài liệu")
                : Message("DL02", "Bạn chưa mượn tài liệu này");
        }

        // The file for a part (pdf, json, data, quiz) of a book the token's user holds; null otherwise.
        public byte[] Download(SeedLibrary lib, string part, string token, string code)
        {
            if (CheckDownload(lib, token, code).VMCode != "DL01")
            {
                return null;
            }
            ProductDetail product = lib.Products.First(p => p.ProductCode == code);
            seed.Media.TryGetValue(code, out SeedMedia media);
            return part switch
            {
                "pdf" => BookFiles.Pdf(product.ProductTitle, int.Parse(product.Page)),
                "json" when media != null => BookFiles.JsonZip(media),
                "data" when media != null => BookFiles.DataZip(media),
                "quiz" when media != null => BookFiles.QuizZip(code, media),
                _ => null
            };
        }

        #endregion
    }
}
