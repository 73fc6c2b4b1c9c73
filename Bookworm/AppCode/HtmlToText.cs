using System.Net;
using System.Text.RegularExpressions;

namespace Bookworm.AppCode
{
    /// <summary>
    /// Chuyển nội dung HTML (mô tả sách) thành văn bản thuần.
    /// </summary>
    public class HtmlToText
    {
        /// <summary>
        /// Bỏ thẻ, đổi thẻ khối thành xuống dòng, giải mã ký tự đặc biệt và gộp khoảng trắng.
        /// </summary>
        /// <param name="html">Nội dung HTML.</param>
        /// <returns>Văn bản thuần.</returns>
        public string Convert(string html)
        {
            // Source line breaks are collapsed first, so only br and block tags produce newlines
            // in the result.
            string text = Regex.Replace(html, @"\s+", " ");
            text = Regex.Replace(text, @"<\s*(br|/?(p|div|li|tr|h[1-6]|ul|ol|table|blockquote))\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty));
            // Collapses spaces, including decoded ones, while keeping newlines.
            text = Regex.Replace(text, @"[^\S\n]+", " ");
            return Regex.Replace(text, @" ?\n\s*", "\n").Trim();
        }
    }
}
