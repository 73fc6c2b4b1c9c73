using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Bookworm.Utils;
using Ionic.Zip;

namespace Bookworm.AppCode
{
    /// <summary>
    /// Tải lần lượt các file của một sách (pdf, dữ liệu mở rộng, bài tập) ở luồng nền, giải nén các file zip
    /// và báo tiến độ lên các control của màn hình chi tiết sách.
    /// </summary>
    public class DownloadBackgroundWorker
    {
        /// <summary>
        /// Một file cần tải: địa chỉ, tên file, loại ("pdf", "zip", "json", "quiz") và thư mục lưu.
        /// </summary>
        public class FileInfo
        {
            public string Url { get; private set; }
            public string FileName { get; private set; }
            public string Type { get; private set; }
            public string Folder { get; private set; }

            public FileInfo(string url, string fileName, string type, string folder)
            {
                Url = url;
                FileName = fileName;
                Type = type;
                Folder = folder;
            }
        }

        private const string TAG = "DownloadBackgroundWorker";
        /// <summary>
        /// The 60-second limit applies to each wait for data, not to the whole download.
        /// </summary>
        private readonly FileFetcher fetcher = new FileFetcher(TimeSpan.FromSeconds(60));

        public List<FileInfo> Files = new List<FileInfo>();
        public string LocalDirectory;
        public string urlfilenamePDF;
        public string urlfilenameJson;
        public string urlfilenameZip;
        public string urlfileQuizZip;
        public string ProductCode;
        public ProgressBar pgPercent;
        public TextBlock txtDownloadStatus;
        public Button btnDownload;
        public Button btnOpenBook;

        public bool IsTimeoutRequest { get; private set; }

        public bool IsPaused
        {
            get { return fetcher.IsPaused; }
            set
            {
                fetcher.IsPaused = value;
                SetStatus(value ? "Đã tạm dừng tải" : "Đang tải tiếp");
                if (IsPausedChanged != null)
                {
                    IsPausedChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler ProgressChanged;
        public event EventHandler FileDownloadStarted;
        public event EventHandler Completed;
        public event EventHandler Canceled;
        public event EventHandler IsPausedChanged;
        public event EventHandler FileDownloadStopped;

        /// <summary>
        /// Phần trăm đã tải của file đang tải.
        /// </summary>
        public double CurrentFilePercentage()
        {
            // Example: 5,000,000 of 20,000,000 bytes gives 25. With no Content-Length, TotalBytes
            // is 0 and this stays 0.
            return fetcher.TotalBytes > 0 ? fetcher.BytesReceived * 100.0 / fetcher.TotalBytes : 0;
        }

        /// <summary>
        /// Bắt đầu tải các file trong Files ở luồng nền.
        /// </summary>
        public void Start()
        {
            IsTimeoutRequest = false;
            // A copy, so changes to Files after Start do not affect the running loop.
            List<FileInfo> files = Files.ToList();
            // Not awaited. DownloadFiles catches its own exceptions and reports through events.
            Task.Run(() => DownloadFiles(files));
        }

        private async Task DownloadFiles(List<FileInfo> files)
        {
            try
            {
                for (int i = 0; i < files.Count; i++)
                {
                    string path = Path.Combine(files[i].Folder, files[i].FileName);
                    SetStatus(string.Format("Đang tải {0} ({1}/{2})", files[i].FileName, i + 1, files.Count));
                    Raise(FileDownloadStarted);
                    await fetcher.Fetch(files[i].Url, path, () => Raise(ProgressChanged));
                    // Every type other than "pdf", including "json", is opened as a zip archive. A
                    // file that is not one fails the whole download.
                    if (files[i].Type != "pdf")
                    {
                        SetStatus("Đang giải nén " + files[i].FileName);
                        FileFetcher.Extract(path);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                IsTimeoutRequest = true;
                SetStatus("Hết thời gian chờ, tải không thành công");
                Raise(FileDownloadStopped);
                return;
            }
            catch (Exception ex)
            {
                UtilContants.LogError(TAG, ex.Message);
                IsTimeoutRequest = true;
                SetStatus("Tải không thành công");
                Raise(Canceled);
                Raise(FileDownloadStopped);
                return;
            }
            // Reached only when every file was fetched and extracted. The book is marked
            // downloaded once, not per file.
            MainApp.dBSqlite.UpdateBookDownloaded(ProductCode);
            SetStatus("Tải xong");
            Raise(Completed);
        }

        private void SetStatus(string text)
        {
            // Invoke blocks this background thread until the UI thread has run the update.
            txtDownloadStatus.Dispatcher.Invoke(() => txtDownloadStatus.Text = text);
        }

        /// <summary>
        /// Gọi sự kiện trên luồng giao diện, vì các hàm xử lý của màn hình dùng trực tiếp các control.
        /// </summary>
        private void Raise(EventHandler handler)
        {
            if (handler != null)
            {
                pgPercent.Dispatcher.Invoke(() => handler(this, EventArgs.Empty));
            }
        }
    }

    /// <summary>
    /// Tải một file về đường dẫn cho trước (có tạm dừng và thời gian chờ), và giải nén file zip.
    /// </summary>
    public class FileFetcher
    {
        /// <summary>
        /// The client's own timeout is off because Fetch enforces an idle timeout per read with its
        /// CancellationTokenSource. All fetchers share this one instance.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        public TimeSpan Timeout { get; set; }
        public volatile bool IsPaused;
        public long BytesReceived { get; private set; }
        public long TotalBytes { get; private set; }

        public FileFetcher(TimeSpan timeout)
        {
            Timeout = timeout;
        }

        /// <summary>
        /// Tải url về path. Khi tạm dừng thì giữ kết nối và chờ; quá Timeout mà không nhận được dữ liệu
        /// thì ném OperationCanceledException.
        /// </summary>
        public async Task Fetch(string url, string path, Action progress)
        {
            BytesReceived = 0;
            TotalBytes = 0;
            // The token's first deadline covers the request until the headers arrive.
            using (CancellationTokenSource cts = new CancellationTokenSource(Timeout))
            using (HttpResponseMessage response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cts.Token))
            {
                response.EnsureSuccessStatusCode();
                // A missing Content-Length leaves 0, which CurrentFilePercentage treats as
                // unknown.
                TotalBytes = response.Content.Headers.ContentLength ?? 0;
                using (Stream input = await response.Content.ReadAsStreamAsync(cts.Token))
                using (FileStream output = File.Create(path))
                {
                    byte[] buffer = new byte[81920];
                    while (true)
                    {
                        while (IsPaused)
                        {
                            // While paused the deadline is switched off, so a long pause never
                            // counts as a timeout; the connection stays open.
                            cts.CancelAfter(System.Threading.Timeout.Infinite);
                            await Task.Delay(200);
                        }
                        // Re-armed before every read, so the limit is Timeout of silence per read.
                        // Example: with 60 s, a slow but steady stream never times out.
                        cts.CancelAfter(Timeout);
                        int read = await input.ReadAsync(buffer, 0, buffer.Length, cts.Token);
                        if (read == 0)
                        {
                            break;
                        }
                        output.Write(buffer, 0, read);
                        BytesReceived += read;
                        progress();
                    }
                }
            }
        }

        /// <summary>
        /// Giải nén file zip vào thư mục cùng tên (bỏ phần mở rộng) nằm cạnh nó.
        /// </summary>
        public static void Extract(string zipPath)
        {
            // Example: D:\data\book.zip extracts into D:\data\book, and existing files there are
            // overwritten.
            string folder = Path.Combine(Path.GetDirectoryName(zipPath), Path.GetFileNameWithoutExtension(zipPath));
            using (ZipFile zip = ZipFile.Read(zipPath))
            {
                zip.ExtractAll(folder, ExtractExistingFileAction.OverwriteSilently);
            }
        }
    }
}
