/*
 * Reads a book's exercises from a SQLite quiz file, opened read-only, and groups them by page.
 * getExercise returns an empty table when the file is absent. Otherwise it reads the exam table
 * sorted by page and then exam_id, and adds one Quiz per row to that page's ArrayList, so each
 * list stays in exam_id order.
 */
using System;
using System.Collections;
using System.Data.SQLite;
using System.IO;
using Bookworm.Model;

namespace Bookworm.AppCode
{
    /// <summary>
    /// Đọc bài tập của sách từ tệp {code}.qz (SQLite, bảng exam).
    /// </summary>
    public class QuizManager
    {
        private readonly string dbname;

        public QuizManager(string dbname)
        {
            this.dbname = dbname;
        }

        public string getDbname()
        {
            return dbname;
        }

        /// <summary>
        /// Trang (từ 0) -> ArrayList các Quiz của trang; rỗng khi sách không có tệp bài tập.
        /// </summary>
        public Hashtable getExercise()
        {
            Hashtable exercises = new Hashtable();
            // A missing quiz file is not an error; the caller gets an empty table.
            if (!File.Exists(dbname))
            {
                return exercises;
            }
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + dbname + ";Read Only=True"))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand("SELECT exam_id, title, page FROM exam ORDER BY page, exam_id", connection))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Keys are boxed ints, so lookups must pass an int: a long 3 would not
                        // match the key 3.
                        int page = Convert.ToInt32(reader["page"]);
                        if (!exercises.ContainsKey(page))
                        {
                            // The first row for a page creates its list; later rows with that page
                            // append to it.
                            exercises[page] = new ArrayList();
                        }
                        ((ArrayList)exercises[page]).Add(new Quiz { ExamId = Convert.ToInt32(reader["exam_id"]), Title = Convert.ToString(reader["title"]) });
                    }
                }
            }
            return exercises;
        }
    }
}
