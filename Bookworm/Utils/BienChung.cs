using CustomEntity;

namespace Bookworm.Utils
{
    /// <summary>
    /// Biến dùng chung giữa các màn hình: sách đang xem.
    /// </summary>
    public class BienChung
    {
        public static int DataID { get; set; }

        public static Book Book { get; set; }
    }
}
