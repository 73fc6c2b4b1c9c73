/*
 * Shapes for catalogue data read and written as JSON with Newtonsoft. The attributes fix each key,
 * so a category list arrives wrapped under GetCategoriesResult, and comments use the upper-case
 * FULL_NAME and CONTENT keys.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CustomEntity.Model
{
    public class Category
    {
        [JsonProperty("CategoryId")] public long CategoryId { get; set; }

        [JsonProperty("CategoryName")] public string CategoryName { get; set; }

        [JsonProperty("CategoryCode")] public string CategoryCode { get; set; }

        [JsonProperty("ParentId")] public long ParentId { get; set; }

        [JsonProperty("CategoryOrder")] public int CategoryOrder { get; set; }
    }

    public class GetCategoriesResult
    {
        [JsonProperty("GetCategoriesResult")] public List<Category> Categories { get; set; }
    }

    /// <summary>
    /// LibraryData.Search casts an int to this enum, so the member order fixes the values 0, 1 and
    /// 2.
    /// </summary>
    public enum SortOrderBook
    {
        TIMEDESC,
        TIMEASC,
        TITLEASC
    }

    public enum SearchBookMode
    {
        BOOKLIST,
        CATEGORY
    }

    public class Comment
    {
        [JsonProperty("FULL_NAME")] public string UserName { get; set; }

        [JsonProperty("CONTENT")] public string Content { get; set; }
    }
}
