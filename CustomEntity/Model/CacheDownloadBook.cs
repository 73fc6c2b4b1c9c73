/*
 * Wraps a list of ProductDetail records in one object; it has no JSON key mappings of its own.
 */
using System.Collections.Generic;

namespace CustomEntity.Model
{
    public class CacheDownloadBook
    {
        public List<ProductDetail> ListBook { get; set; }
    }
}
