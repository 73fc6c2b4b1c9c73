using System.Collections.Generic;

namespace Bookworm.Model
{
    /// <summary>
    /// Các vùng bấm được trên trang sách (clickable.txt), theo trang.
    /// </summary>
    public class Clickable
    {
        /// <summary>
        /// Null until deserialized or set; no default list is created.
        /// </summary>
        public List<ListClickable> ListClickable { get; set; }
    }

    /// <summary>
    /// PageNumber is text, so callers must parse it before comparing it with numeric page indices.
    /// </summary>
    public class ListClickable
    {
        /// <summary>Trang, đánh số từ 0.</summary>
        public string PageNumber { get; set; }

        public ClickableContent[] ClickableContent { get; set; }
    }

    public class ClickableContent
    {
        public int Id { get; set; }

        public int ClickAbleType { get; set; }

        public string FilePath { get; set; }

        /// <summary>Vị trí và kích thước theo phần nghìn của trang (xem UtilContants.GetCoordinateInPage).</summary>
        public double X { get; set; }

        public double Y { get; set; }

        /// <summary>
        /// Width and Height use the same thousandths-of-page scale as X and Y.
        /// </summary>
        public double Width { get; set; }

        public double Height { get; set; }
    }
}
