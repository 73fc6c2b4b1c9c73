/*
 * Two plain records with no JSON attributes, so serializers use the property names as keys. Note
 * pages are strings, while bookmark pages are ints.
 */
namespace CustomEntity.Model
{
    public class Note
    {
        public long ID { get; set; }

        public string BookID { get; set; }

        public string PageNumber { get; set; }

        public string NoteText { get; set; }

        public long Mode { get; set; }

        public long X { get; set; }

        public long Y { get; set; }
    }

    public class BookMark
    {
        public long BookMarkID { get; set; }

        public string BookCode { get; set; }

        public int PageNumber { get; set; }
    }
}
