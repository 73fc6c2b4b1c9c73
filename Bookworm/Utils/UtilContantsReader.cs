using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CustomEntity;

namespace Bookworm.Utils
{
    /// <summary>
    /// Các hàm dùng cho trình đọc sách.
    /// </summary>
    public static partial class UtilContants
    {
        #region Reader
        /// <summary>
        /// Các phần tử con (logic) kiểu T của parent.
        /// </summary>
        public static List<T> GetLogicalChildCollection<T>(DependencyObject parent)
        {
            // Only direct logical children are returned, not deeper descendants. Children of other
            // types are dropped, so the list can be empty.
            return LogicalTreeHelper.GetChildren(parent).OfType<T>().ToList();
        }

        /// <summary>
        /// Làm sáng (correctionFactor > 0) hoặc tối (correctionFactor < 0) màu, correctionFactor từ -1 đến 1.
        /// </summary>
        public static Color ChangeColorBrightness(Color color, float correctionFactor)
        {
            // Example: with factor -0.5, R=200 becomes 100. With factor 0.5, R=100 becomes
            // (255-100)*0.5+100 = 177.5, stored as 177. Factors within -1..1 keep every channel
            // within 0..255.
            float red = color.R;
            float green = color.G;
            float blue = color.B;
            if (correctionFactor < 0)
            {
                red *= 1 + correctionFactor;
                green *= 1 + correctionFactor;
                blue *= 1 + correctionFactor;
            }
            else
            {
                red = (255 - red) * correctionFactor + red;
                green = (255 - green) * correctionFactor + green;
                blue = (255 - blue) * correctionFactor + blue;
            }
            // The byte casts truncate rather than round. Alpha is passed through unchanged.
            return Color.FromArgb(color.A, (byte)red, (byte)green, (byte)blue);
        }

        public static BitmapImage BitmapToImageSource(System.Drawing.Bitmap bitmap)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Bmp);
                // The stream must be rewound after Save, or BitmapImage would start reading at its
                // end.
                memory.Position = 0;
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                // OnLoad decodes the whole stream during EndInit. The image therefore stays usable
                // after the using block disposes the MemoryStream.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                return bitmapImage;
            }
        }

        /// <summary>
        /// Vị trí hoặc kích thước của vùng bấm được trên trang, theo điểm ảnh: value tính theo phần nghìn của pageSize.
        /// </summary>
        public static double GetCoordinateInPage(double value, double pageSize)
        {
            // Example: value 250 on a page 800 pixels high gives 200.
            return value * pageSize / 1000;
        }

        /// <summary>
        /// Trang (từ 0) xem lần cuối của tệp sách, 0 khi chưa xem.
        /// </summary>
        public static int GetLastViewPage(string fileName)
        {
            string file = LastViewPageFile(fileName);
            int page;
            // A missing file or text that is not an integer both give 0.
            return File.Exists(file) && int.TryParse(File.ReadAllText(file), out page) ? page : 0;
        }

        /// <summary>
        /// Ghi trang (từ 0) đang xem của tệp sách vào thư mục FOLDER_TEMP_READER (đã có).
        /// </summary>
        public static void SetLastViewPage(string fileName, int page)
        {
            // Overwrites any earlier page. WriteAllText throws if the folder does not exist.
            File.WriteAllText(LastViewPageFile(fileName), page.ToString());
        }

        private static string LastViewPageFile(string fileName)
        {
            // The MD5 hash of the name becomes 32 uppercase hex characters. Any path therefore
            // maps to one valid file name, but names differing only in case map to different
            // files.
            return Common.FOLDER_TEMP_READER + Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(fileName))) + ".page";
        }
        #endregion
    }
}
