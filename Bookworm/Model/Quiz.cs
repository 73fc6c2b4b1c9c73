namespace Bookworm.Model
{
    /// <summary>
    /// Một bài tập của sách (bảng exam trong tệp {code}.qz).
    /// </summary>
    public class Quiz
    {
        /// <summary>
        /// Both properties hold their defaults (0 and null) until filled from the quiz file.
        /// </summary>
        public int ExamId { get; set; }

        public string Title { get; set; }
    }
}
