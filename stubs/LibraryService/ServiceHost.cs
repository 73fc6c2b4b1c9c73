// Stands in for the library's cbs web service and its library directory, which cannot be reached here.
// Written from the program's callers: the addresses the screens build and the model classes they read
// (serialized with Newtonsoft.Json, so the JSON names are the model's own). Each library's Domain is
// {base}/{library code}, built from the address the server listens on.
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using CustomEntity;
using CustomEntity.Model;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LibraryService
{
    public static class ServiceHost
    {
        public static WebApplication Start(string url)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(url);
            WebApplication app = builder.Build();
            LibraryData data = new LibraryData(url.Split(';')[0].TrimEnd('/'));
            SemaphoreSlim gate = new SemaphoreSlim(1);
            app.Use(async (context, next) =>
            {
                // The download check is built from a Url that ends with '/', so its path holds '//'.
                context.Request.Path = new PathString(Regex.Replace(context.Request.Path.Value, "/{2,}", "/"));
                await gate.WaitAsync();
                try
                {
                    await next();
                }
                finally
                {
                    gate.Release();
                }
            });
            app.UseRouting();
            app.MapGet("/ServicesLibol/Service1.svc/cbs/libraries/getlib.json", () => Json(data.Directory()));

            RouteGroupBuilder library = app.MapGroup("/{lib}");
            library.AddEndpointFilter(async (context, next) => data.Library((string)context.HttpContext.GetRouteValue("lib")) == null ? Results.NotFound() : await next(context));
            SeedLibrary L(string code) => data.Library(code);

            library.MapGet("/loginrs/{user}/{password}", (string lib, string user, string password) => Json(data.Login(L(lib), user, password)));
            library.MapGet("/cbs/libraries/getAttribute/{libraryId}", (string lib) => Json(new GetThemesServiceResult { Theme = new() { L(lib).Theme } }));
            library.MapGet("/cbs/images/{name}.png", (string name) => Results.File(BookFiles.Png(120, 160, name), "image/png"));

            #region Catalogue

            library.MapGet("/cbs/products/get.json/GetCategories/{libraryId}", (string lib) => Json(new GetCategoriesResult { Categories = L(lib).Categories }));
            library.MapGet("/cbs/products/get.json/GetAllBookByCollectionID/{categoryId}/{page}/{pageSize}/{libraryId}/{token}", (string lib, long categoryId, int page, int pageSize) =>
                Json(new ProductServiceResult { BookByCollectionResult = data.Collection(L(lib), categoryId, page, pageSize) }));
            library.MapGet("/cbs/products/Search/{keyword}/{order}/{state}/{page}/{pageSize}/{libraryId}/{token}", (string lib, string keyword, int order, int page, int pageSize) =>
                Json(new SearchEngServiceResult { SearchResult = data.Search(L(lib), keyword, order, page, pageSize, null) }));
            library.MapGet("/cbs/products/Search/{keyword}/{order}/{state}/{page}/{pageSize}/{libraryId}/{token}/{categoryId}", (string lib, string keyword, int order, int page, int pageSize, long categoryId) =>
                Json(new SearchProductServiceResult { SearchResult = data.Search(L(lib), keyword, order, page, pageSize, categoryId == 0 ? null : categoryId) }));
            library.MapGet("/cbs/products/getinfo.json/{productId}/{donViId}", (string lib, int productId) => Json(new GetProductByIDResult { ProductDetailResult = data.Product(L(lib), productId) }));
            library.MapGet("/cbs/products/get.json/GetTopRelationBook/{productId}/{token}", (string lib, int productId) => Json(new GetBookRecommendResult { BookRecommendResult = data.Related(L(lib), productId) }));

            #endregion

            #region Loans and reservations

            library.MapGet("/cbs/User/Policy.json/{user}", (string lib, string user) => Json(new GetGroupPolicyResult { GroupPolicyResult = data.PolicyOf(L(lib), user) }));
            library.MapGet("/cbs/User/Payment/{token}/{productId}/{device}/{donViId}/{libraryId}", (string lib, string token, int productId) =>
                Json(new BookBorrowsServiceResult { BookBorrowsResult = data.Borrow(L(lib), token, productId) }));
            library.MapGet("/cbs/User/Payment/Date/{user}/{productId}", (string lib, string user, int productId) => Json(new GetBorrowsDateResult { BorrowsDateResult = data.BorrowDate(L(lib), user, productId) }));
            library.MapGet("/cbs/users/GetHistory/{user}/{productId}", (string lib, string user, int productId) => Json(new GetViewHistoryResult { ViewHistoryResult = data.History(L(lib), user, productId) }));
            library.MapGet("/cbs/users/GetHistoryB/{token}/{donViId}", (string lib, string token) =>
            {
                // One answer for both readers: ViewHistoryBServiceResult (wrapped) and ViewHistoryBResult (bare).
                ViewHistoryBResult loans = data.Loans(L(lib), token);
                JObject answer = JObject.FromObject(loans);
                answer.Merge(JObject.FromObject(new ViewHistoryBServiceResult { ViewHistoryBResult = loans }));
                return Json(answer);
            });
            library.MapGet("/cbs/User/Extend/{token}/{productId}/{donViId}/{libraryId}", (string lib, string token, int productId) =>
                Json(new BookextendServiceResult { BookextendResult = data.Extend(L(lib), token, productId) }));
            library.MapGet("/cbs/User/ReturnUN/{user}/{productId}/{donViId}", (string lib, string user, int productId) => Json(new BookReturnUNServiceResult { BookReturnUNResult = data.Return(L(lib), user, productId) }));
            library.MapGet("/cbs/products/getHistory/{user}/{productId}", (string lib, string user, int productId) => Json(new CheckBookServiceResult { CheckOfflineResult = data.CheckOffline(L(lib), user, productId) }));
            library.MapGet("/cbs/products/BookPlaceHold/{token}/{productId}/{donViId}", (string lib, string token, int productId) =>
                Json(new BookPlacingHoldServiceResult { BookPlacingHoldResult = data.PlaceHold(L(lib), token, productId) }));
            library.MapGet("/cbs/products/CancelPlaceHold/{token}/{productId}/{donViId}", (string lib, string token, int productId) =>
                Json(new CancelPlacingHoldServiceResult { CancelPlacingHoldResult = data.CancelHold(L(lib), token, productId) }));
            library.MapGet("/cbs/products/get.json/GetPlaceHolding/{token}", (string lib, string token) => Json(new ViewPlaceHoldingResult { PlaceHoldingResult = data.Holds(L(lib), token) }));

            #endregion

            #region Comments

            library.MapPost("/InsertEdataComment", async (string lib, HttpRequest request) => Json(data.AddComment(L(lib), await Body(request))));
            library.MapPost("/GetAllEdataComment", async (string lib, HttpRequest request) => Json(data.Comments(L(lib), await Body(request))));

            #endregion

            #region Downloads

            library.MapGet("/cbs/download/{part}/{code}/{device}/APPWINDOW.1.0/{token}/{user}/{libraryId}/{donViId}/check", (string lib, string code, string token) =>
                Json(new CheckDownloadServiceResult { CheckDownloadsResult = data.CheckDownload(L(lib), token, code) }));
            library.MapGet("/cbs/download/{part}/{code}/{device}/APPWINDOW.1.0/{token}/{user}/{libraryId}/{donViId}", (string lib, string part, string code, string token) =>
                File(data.Download(L(lib), part, token, code), part));
            library.MapGet("/cbs/download/quiz/Exer{code}/{device}/APPWINDOW.1.0/{token}", (string lib, string code, string token) => File(data.Download(L(lib), "quiz", token, code), "quiz"));

            #endregion

            app.Start();
            return app;
        }

        private static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json", Encoding.UTF8);

        private static IResult File(byte[] bytes, string part) => bytes == null ? Results.StatusCode(403) : Results.File(bytes, part == "pdf" ? "application/pdf" : "application/zip");

        private static async Task<JObject> Body(HttpRequest request)
        {
            using StreamReader reader = new StreamReader(request.Body);
            return JObject.Parse(await reader.ReadToEndAsync());
        }
    }
}
