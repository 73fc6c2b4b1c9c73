using System.Collections.Generic;

namespace Bookworm.Model
{
    /// <summary>
    /// Nội dung mở rộng của sách (addtional.txt), theo trang.
    /// </summary>
    public class Additional
    {
        /// <summary>
        /// Null until deserialized or set; no default list is created.
        /// </summary>
        public List<CustomEntity.AdditionalJsonTypes.ListAdditional> ListAdditional { get; set; }
    }
}
