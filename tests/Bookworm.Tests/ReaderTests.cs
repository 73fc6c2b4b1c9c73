/*
 * Covers reader helpers that need no library service. These are QuizManager reading a book's
 * SQLite exercise file, the start page written by initTempFolders, the last page kept per book
 * file, per-mille page coordinates, and the PdfRenderRealtime stub counting pages. Each test has
 * its own temporary folder, but the quiz-cache and reader folders named in Common are global, not
 * per test.
 */
using System;
using System.Collections;
using System.Data.SQLite;
using System.IO;
using System.Text;
using Bookworm.AppCode;
using Bookworm.Model;
using Bookworm.Utils;
using CustomEntity;
using MupdfSharp;
using Xunit;

namespace Bookworm.Tests
{
    public class ReaderTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "reader-" + Guid.NewGuid().ToString("N"));

        public ReaderTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Clears System.Data.SQLite's connection pools so no pooled connection still holds the
            // .qz file when the folder is deleted.
            SQLiteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void QuizManager_ListsTheBooksExercisesByZeroBasedPage()
        {
            string qz = Path.Combine(folder, "B1.qz");
            using (var connection = new SQLiteConnection("Data Source=" + qz))
            {
                connection.Open();
                // Two exercises on page 0, inserted with 7 before 3, and one on page 4.
                using (var command = new SQLiteCommand(
                    "CREATE TABLE exam (exam_id INTEGER PRIMARY KEY, title TEXT, page INTEGER);" +
                    "INSERT INTO exam VALUES (7, 'Bài 2', 0), (3, 'Bài 1', 0), (9, 'Ôn tập', 4);", connection))
                {
                    command.ExecuteNonQuery();
                }
            }

            var manager = new QuizManager(qz);
            // Keys are page numbers starting at 0, and values are ArrayLists of Quiz.
            Hashtable exercises = manager.getExercise();

            Assert.Equal(qz, manager.getDbname());
            Assert.Equal(2, exercises.Count);
            var first = (ArrayList)exercises[0];
            // Exercise 3 comes before 7 although 7 was inserted first.
            Assert.Equal(new[] { 3, 7 }, new[] { ((Quiz)first[0]).ExamId, ((Quiz)first[1]).ExamId });
            Assert.Equal("Bài 1", ((Quiz)first[0]).Title);
            Assert.Equal("Ôn tập", ((Quiz)((ArrayList)exercises[4])[0]).Title);
        }

        [Fact]
        public void QuizManager_BookWithoutExerciseFileHasNoExercises()
        {
            // Neither the file nor its Exer folder exists.
            string qz = Path.Combine(folder, "Exer", "B2.qz");

            Assert.Empty(new QuizManager(qz).getExercise());
            // Asking for exercises must not create the file, which opening a SQLite connection on
            // a missing path can do.
            Assert.False(File.Exists(qz));
        }

        [Fact]
        public void Start_PutsTheExercisePageWhereTheReaderOpensIt()
        {
            string www = Path.Combine(Common.FOLDER_QUIZ_CACHE, "www");
            if (Directory.Exists(www))
            {
                // Removed so the check reads a page written by initTempFolders in this run.
                Directory.Delete(www, true);
            }

            AppUtils.initTempFolders();

            // The start page is expected to read its exercise from the query string.
            Assert.Contains("location.search", File.ReadAllText(Path.Combine(www, "startexercise.html")));
        }

        [Fact]
        public void LastViewPage_IsKeptPerBookFileAndReadBack()
        {
            Directory.CreateDirectory(Common.FOLDER_TEMP_READER);
            // The same file name in two folders must keep two separate last pages.
            string book = Path.Combine("ReaderTests", "B1_1", "B1.pdf");
            string other = Path.Combine("ReaderTests", "B1_2", "B1.pdf");

            // A file that was never set gives page 0.
            Assert.Equal(0, UtilContants.GetLastViewPage(Path.Combine(folder, "B1.pdf")));
            UtilContants.SetLastViewPage(book, 7);
            UtilContants.SetLastViewPage(other, 2);
            // A second set for the same file replaces 7 with 5.
            UtilContants.SetLastViewPage(book, 5);

            Assert.Equal(5, UtilContants.GetLastViewPage(book));
            Assert.Equal(2, UtilContants.GetLastViewPage(other));
        }

        [Fact]
        public void GetCoordinateInPage_ReadsPerMilleOfThePage()
        {
            // 250 per mille of 800 is 250 × 800 / 1000 = 200; 1000 per mille gives the whole 1123.
            Assert.Equal(200, UtilContants.GetCoordinateInPage(250, 800));
            Assert.Equal(1123, UtilContants.GetCoordinateInPage(1000, 1123));
        }

        [Fact]
        public void Renderer_CountsThePagesOfThePdfAfterTheWindowPrefix()
        {
            string pdf = Path.Combine(folder, "B1.pdf");
            // Three page objects, one written without spaces, and a /Type /Pages node that must
            // not count; the stub's pattern rejects a letter after "Page".
            File.WriteAllText(pdf,
                "%PDF-1.4\n1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj\n" +
                "2 0 obj << /Type /Pages /Kids [3 0 R 4 0 R 5 0 R] /Count 3 /MediaBox [0 0 595 842] >> endobj\n" +
                "3 0 obj << /Type /Page /Parent 2 0 R >> endobj\n4 0 obj <</Type/Page/Parent 2 0 R>> endobj\n" +
                "5 0 obj << /Type /Page /Parent 2 0 R >> endobj\ntrailer << /Root 1 0 R >>\n%%EOF\n", Encoding.ASCII);
            var renderer = new PdfRenderRealtime();

            // The prefix is "#OCB#", a window id and '#', then the path; a width of 0 takes the
            // width from the MediaBox ratio, 595 / 842 × 842 = 595.
            Assert.True(renderer.OpenFile("#OCB#4242#" + pdf, new System.Drawing.SizeF(0, 842)));
            Assert.Equal(3, renderer.PageCount);
            // A path to a missing file makes OpenFile return false.
            Assert.False(renderer.OpenFile("#OCB#4242#" + pdf + ".missing", new System.Drawing.SizeF(0, 842)));
        }
    }
}
