using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using CustomEntity;

namespace Bookworm.AppCode
{
    /// <summary>
    /// Các hàm về máy và thư mục của ứng dụng.
    /// </summary>
    public class AppUtils
    {
        /// <summary>
        /// Mã thiết bị: giống nhau giữa các lần chạy trên cùng máy và cùng người dùng.
        /// </summary>
        public static string getUniqueKey()
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Environment.UserName));
                // Keeps the first 8 of the 32 hash bytes as 16 uppercase hex characters without
                // dashes. Changing the fields, the separator or the byte count gives every machine
                // a new key.
                return BitConverter.ToString(hash, 0, 8).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// Mã cửa sổ của ứng dụng, trình hiển thị PDF vẽ vào cửa sổ này.
        /// </summary>
        public static long cal_window_id()
        {
            // The handle is 0 while the process has no main window.
            return Process.GetCurrentProcess().MainWindowHandle.ToInt64();
        }

        /// <summary>
        /// Tạo các thư mục tạm của ứng dụng.
        /// </summary>
        public static void initTempFolders()
        {
            Directory.CreateDirectory(Common.FOLDER_UNZIP);
            Directory.CreateDirectory(Common.FOLDER_DOWLOAD_PRODUCT);
            Directory.CreateDirectory(Common.FOLDER_QUIZ_CACHE);
            Directory.CreateDirectory(Common.FOLDER_TEMP_READER);
            string quizWeb = Path.Combine(Common.FOLDER_QUIZ_CACHE, "www");
            // Copies only when www is missing, so an existing cache is never refreshed. The source
            // is listed first, so a missing source throws before the target exists and the next
            // run tries again.
            if (!Directory.Exists(quizWeb))
            {
                // Trang bài tập đi kèm chương trình (thư mục www bên cạnh tệp chạy).
                string[] files = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "www"));
                Directory.CreateDirectory(quizWeb);
                foreach (string file in files)
                {
                    File.Copy(file, Path.Combine(quizWeb, Path.GetFileName(file)));
                }
            }
        }

        /// <summary>
        /// Ẩn hoặc hiện thư mục.
        /// </summary>
        public static void setHiddenFolder(string path, bool hidden)
        {
            var directory = new DirectoryInfo(path);
            directory.Attributes = hidden ? directory.Attributes | FileAttributes.Hidden : directory.Attributes & ~FileAttributes.Hidden;
        }
    }
}
