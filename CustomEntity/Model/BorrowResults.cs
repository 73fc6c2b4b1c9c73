using System.Collections.Generic;
using Newtonsoft.Json;

namespace CustomEntity.Model
{
    public class BookBorrowsServiceResult
    {
        [JsonProperty("BookBorrowsResult")] public ValidateMessage BookBorrowsResult { get; set; }
    }

    public class BookextendServiceResult
    {
        [JsonProperty("BookextendResult")] public ValidateMessage BookextendResult { get; set; }
    }

    /// <summary>
    /// Maps the same "BookReturnUNResult" key as BookReturnUNServiceResult below, so either type
    /// reads that payload.
    /// </summary>
    public class BookResult
    {
        [JsonProperty("BookReturnUNResult")] public ValidateMessage bookReturnResult { get; set; }
    }

    public class BookReturnUNServiceResult
    {
        [JsonProperty("BookReturnUNResult")] public ValidateMessage BookReturnUNResult { get; set; }
    }

    public class BookPlacingHoldServiceResult
    {
        [JsonProperty("BookPlacingHoldResult")] public ValidateMessage BookPlacingHoldResult { get; set; }
    }

    public class CancelPlacingHoldServiceResult
    {
        [JsonProperty("CancelPlacingHoldResult")] public ValidateMessage CancelPlacingHoldResult { get; set; }
    }

    public class CheckDownloadServiceResult
    {
        [JsonProperty("CheckDownloadsResult")] public ValidateMessage CheckDownloadsResult { get; set; }
    }

    public class CheckBookServiceResult
    {
        [JsonProperty("CheckOfflineResult")] public CheckOffline CheckOfflineResult { get; set; }
    }

    public class CheckOffline
    {
        [JsonProperty("ValidateMessage")] public ValidateMessage ValidateMessage { get; set; }
    }

    public class GetBorrowsDateResult
    {
        [JsonProperty("BorrowsDateResult")] public BorrowsDate BorrowsDateResult { get; set; }
    }

    public class BorrowsDate
    {
        [JsonProperty("ValidateMessage")] public ValidateMessage ValidateMessage { get; set; }

        /// <summary>
        /// Nullable, so a missing Status stays null rather than false.
        /// </summary>
        [JsonProperty("Status")] public bool? Status { get; set; }

        /// <summary>
        /// A string here, while Book.RemainDate is a double?.
        /// </summary>
        [JsonProperty("RemainDate")] public string RemainDate { get; set; }
    }

    /// <summary>
    /// ViewHistoryBResult is declared in CustomEntity. It resolves here because CustomEntity.Model
    /// lies inside that namespace.
    /// </summary>
    public class GetViewHistoryResult
    {
        [JsonProperty("ViewHistoryResult")] public ViewHistoryBResult ViewHistoryResult { get; set; }
    }
}

namespace CustomEntity
{
    using CustomEntity.Model;

    /// <summary>
    /// These types sit in CustomEntity, not CustomEntity.Model. The using directive inside the
    /// namespace brings in ValidateMessage.
    /// </summary>
    public class ViewHistoryBServiceResult
    {
        [JsonProperty("ViewHistoryBResult")] public ViewHistoryBResult ViewHistoryBResult { get; set; }
    }

    public class ViewHistoryBResult
    {
        [JsonProperty("ValidateMessage")] public ValidateMessage ValidateMessage { get; set; }

        [JsonProperty("HistoryList")] public List<Book> HistoryList { get; set; }
    }

    public class ViewPlaceHoldingResult
    {
        [JsonProperty("PlaceHoldingResult")] public PlaceHolding PlaceHoldingResult { get; set; }
    }

    public class PlaceHolding
    {
        [JsonProperty("ValidateMessage")] public ValidateMessage ValidateMessage { get; set; }

        [JsonProperty("Books")] public List<Book> Books { get; set; }
    }
}
