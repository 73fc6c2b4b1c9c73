using System;
using System.IO;
using CustomEntity;
using CustomEntity.Model;
using Newtonsoft.Json;

namespace Bookworm.Properties
{
    /// <summary>
    /// Cài đặt của ứng dụng, giữ giữa các lần chạy trong tệp settings.json ở thư mục dữ liệu của ứng dụng.
    /// </summary>
    public sealed class Settings
    {
        /// <summary>
        /// Computed once, when the type loads, from Common.FOLDER_APP.
        /// </summary>
        private static readonly string SettingsFile = Path.Combine(Common.FOLDER_APP, "settings.json");

        /// <summary>
        /// Loaded once, on first access. Later changes reach disk only through Save.
        /// </summary>
        public static Settings Default { get; } = Load();

        /// <summary>Giao diện của thư viện đang chọn.</summary>
        public Theme CurrentTheme { get; set; }

        /// <summary>Sách đang đọc.</summary>
        public Book ReadingBook { get; set; }

        /// <summary>Địa chỉ danh sách thư viện.</summary>
        public string LibraryDirectoryUrl { get; set; } = "http://library-service.example/ServicesLibol/Service1.svc/cbs/libraries/getlib.json";

        public void Save()
        {
            // Creates the folder if it is missing, so the first Save on a fresh install does not
            // fail.
            Directory.CreateDirectory(Common.FOLDER_APP);
            File.WriteAllText(SettingsFile, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        private static Settings Load()
        {
            // A missing file and any read or parse error both fall through to fresh defaults.
            // Those defaults are saved, which overwrites an unreadable file.
            try
            {
                if (File.Exists(SettingsFile))
                {
                    // A file containing only the JSON null gives defaults without rewriting the
                    // file.
                    return JsonConvert.DeserializeObject<Settings>(File.ReadAllText(SettingsFile)) ?? new Settings();
                }
            }
            catch (Exception)
            {
            }
            var settings = new Settings();
            settings.Save();
            return settings;
        }
    }
}
