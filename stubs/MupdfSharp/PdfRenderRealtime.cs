// Stand-in for MupdfSharp's PdfRenderRealtime (the MuPDF page renderer), which no registry serves here.
// It reads the page count and page size from the PDF itself and hands out a blank page of the asked height at the current scale.
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace MupdfSharp
{
    public class PdfRenderRealtime
    {
        private SizeF pageSize;
        private float scale = 1;
        private Bitmap bitmap;

        public string ProducdCode { get; set; }

        public string Posittion { get; set; }

        public int PageCount { get; private set; }

        public int CurrentPage { get; private set; }

        /// <summary>The current page, blank, at the current scale (made again only when its size changes).</summary>
        public Bitmap CurrentPageBitmap
        {
            get
            {
                int width = Math.Max(1, (int)(pageSize.Width * scale));
                int height = Math.Max(1, (int)(pageSize.Height * scale));
                if (bitmap == null || bitmap.Width != width || bitmap.Height != height)
                {
                    bitmap?.Dispose();
                    bitmap = new Bitmap(width, height);
                    using (var graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.Clear(Color.White);
                    }
                }
                return bitmap;
            }
        }

        /// <summary>Opens "#OCB#{window id}#{path}"; the page is drawn size.Height high (and size.Width wide, or as the PDF's MediaBox gives when 0).</summary>
        public bool OpenFile(string file, SizeF size)
        {
            string path = file.Substring(file.IndexOf('#', "#OCB#".Length) + 1);
            if (!File.Exists(path))
            {
                return false;
            }
            string text = Encoding.Latin1.GetString(File.ReadAllBytes(path));
            PageCount = Regex.Matches(text, @"/Type\s*/Page(?![A-Za-z])").Count;
            Match box = Regex.Match(text, @"/MediaBox\s*\[\s*([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s*\]");
            float ratio = box.Success
                ? (Number(box, 3) - Number(box, 1)) / (Number(box, 4) - Number(box, 2))
                : 595f / 842f;
            pageSize = new SizeF(size.Width > 0 ? size.Width : size.Height * ratio, size.Height);
            CurrentPage = 0;
            scale = 1;
            return PageCount > 0;
        }

        private static float Number(Match match, int group)
        {
            return float.Parse(match.Groups[group].Value, CultureInfo.InvariantCulture);
        }

        public void GotoFirstPage()
        {
            CurrentPage = 0;
        }

        public void GotoNextPage()
        {
            SetCurrentPage(CurrentPage + 1);
        }

        public void GotoPreviousPage()
        {
            SetCurrentPage(CurrentPage - 1);
        }

        public void SetCurrentPage(int page)
        {
            if (page >= 0 && page < PageCount)
            {
                CurrentPage = page;
            }
        }

        public void ScalePage(float percent)
        {
            scale = percent;
        }
    }
}
