// Stands in for the files the library's cbs web service sends, written from the program's callers:
// a real multi-page PDF, the zips the reader unpacks (addtional.txt and clickable.txt, the media they name,
// the exercise database {code}.qz) and small real media files (PNG, WAV, HTML) made here.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LibraryService
{
    public static class BookFiles
    {
        // One A4 page per page number, each showing the title (ASCII) and "Trang k/N".
        public static byte[] Pdf(string title, int pages)
        {
            string text = new string(title.Replace('Đ', 'D').Replace('đ', 'd').Normalize(NormalizationForm.FormD).Where(c => c < 128).ToArray());
            List<string> objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", "", "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
            List<string> kids = new List<string>();
            for (int i = 1; i <= pages; i++)
            {
                string content = string.Format("BT /F1 28 Tf 72 760 Td ({0}) Tj 0 -48 Td (Trang {1}/{2}) Tj ET", text, i, pages);
                objects.Add(string.Format("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {0} 0 R >>", objects.Count + 2));
                kids.Add(objects.Count + " 0 R");
                objects.Add(string.Format("<< /Length {0} >>\nstream\n{1}\nendstream", content.Length, content));
            }
            objects[1] = string.Format("<< /Type /Pages /Kids [{0}] /Count {1} >>", string.Join(" ", kids), pages);
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.AppendFormat("{0} 0 obj\n{1}\nendobj\n", i + 1, objects[i]);
            }
            int xref = pdf.Length;
            pdf.AppendFormat("xref\n0 {0}\n0000000000 65535 f \n", objects.Count + 1);
            offsets.ForEach(o => pdf.AppendFormat("{0:D10} 00000 n \n", o));
            pdf.AppendFormat("trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{1}\n%%EOF\n", objects.Count + 1, xref);
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        // {code}_json: both texts compact, as ucEreader splits them on ":[{" and "}],".
        public static byte[] JsonZip(SeedMedia media) => Zip(new Dictionary<string, byte[]>
        {
            ["addtional.txt"] = Encoding.UTF8.GetBytes(media.Additional.ToString(Formatting.None)),
            ["clickable.txt"] = Encoding.UTF8.GetBytes(media.Clickable.ToString(Formatting.None))
        });

        // {code}: every file that addtional.txt (SourceData) or clickable.txt (FilePath) names.
        public static byte[] DataZip(SeedMedia media)
        {
            Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
            foreach (JProperty named in media.Additional.Descendants().Concat(media.Clickable.Descendants()).OfType<JProperty>().Where(p => p.Name == "SourceData" || p.Name == "FilePath"))
            {
                string name = (string)named.Value;
                switch (Path.GetExtension(name))
                {
                    case ".wav":
                        files[name] = Wav();
                        break;
                    case ".png":
                        files[name] = Png(160, 120, name);
                        break;
                    case ".html":
                        files[name] = Encoding.UTF8.GetBytes(string.Format("<html><head><meta charset=\"utf-8\"></head><body><h1>{0}</h1><p>{1}</p></body></html>", named.Parent["Title"], named.Parent["ShortDescription"]));
                        break;
                }
            }
            return Zip(files);
        }

        // Exer{code}: {code}.qz, a SQLite database with the exam table (page zero-based).
        public static byte[] QuizZip(string code, SeedMedia media)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".qz");
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + file + ";Pooling=false"))
            {
                connection.Open();
                using (SQLiteCommand create = new SQLiteCommand("CREATE TABLE exam (exam_id INTEGER PRIMARY KEY, title TEXT, page INTEGER)", connection))
                {
                    create.ExecuteNonQuery();
                }
                foreach (KeyValuePair<string, int> exam in media.Exams)
                {
                    using SQLiteCommand insert = new SQLiteCommand("INSERT INTO exam (title, page) VALUES (@title, @page)", connection);
                    insert.Parameters.AddWithValue("@title", exam.Key);
                    insert.Parameters.AddWithValue("@page", exam.Value);
                    insert.ExecuteNonQuery();
                }
            }
            byte[] bytes = File.ReadAllBytes(file);
            File.Delete(file);
            return Zip(new Dictionary<string, byte[]> { [code + ".qz"] = bytes });
        }

        private static byte[] Zip(Dictionary<string, byte[]> files)
        {
            using MemoryStream memory = new MemoryStream();
            using (ZipArchive zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
            {
                foreach (KeyValuePair<string, byte[]> file in files)
                {
                    using Stream entry = zip.CreateEntry(file.Key).Open();
                    entry.Write(file.Value);
                }
            }
            return memory.ToArray();
        }

        // Half a second of a 440 Hz tone, 8 kHz mono 8-bit PCM.
        public static byte[] Wav()
        {
            const int rate = 8000;
            byte[] samples = new byte[rate / 2];
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = (byte)(128 + 100 * Math.Sin(2 * Math.PI * 440 * i / rate));
            }
            using MemoryStream memory = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memory);
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            writer.Write(36 + samples.Length);
            writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(rate);
            writer.Write(rate);
            writer.Write((short)1);
            writer.Write((short)8);
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write(samples.Length);
            writer.Write(samples);
            writer.Flush();
            return memory.ToArray();
        }

        // A plain RGB picture in a colour drawn from its name (covers, logos, banners, media pictures).
        public static byte[] Png(int width, int height, string name)
        {
            int rgb = name.Aggregate(17, (h, c) => h * 31 + c) & 0x7F7F7F;
            byte[] raw = new byte[height * (width * 3 + 1)];
            for (int i = 0; i < raw.Length; i++)
            {
                int x = i % (width * 3 + 1);
                raw[i] = x == 0 ? (byte)0 : (byte)(rgb >> (16 - (x - 1) % 3 * 8));
            }
            using MemoryStream deflated = new MemoryStream();
            using (ZLibStream zlib = new ZLibStream(deflated, CompressionLevel.Optimal, true))
            {
                zlib.Write(raw);
            }
            using MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", BigEndian(width).Concat(BigEndian(height)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
            Chunk(png, "IDAT", deflated.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void Chunk(Stream png, string type, byte[] data)
        {
            byte[] body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            png.Write(BigEndian(data.Length));
            png.Write(body);
            png.Write(BigEndian((int)~crc));
        }

        private static byte[] BigEndian(int value) => new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
    }
}
