/*
 * Holds one category node for the book list's category tree: its id, name, code, parent id, depth,
 * whether it starts selected, and its child nodes.
 */
using System.Collections.Generic;

namespace Bookworm.UserControls.ListBookByLib
{
    public class CategoriesViewModel
    {
        public long CategoryId { get; set; }
        public string CategoryName { get; set; }
        public string CategoryCode { get; set; }
        public int Depth { get; set; }
        public long ParentId { get; set; }
        public bool IsSelected { get; set; }
        public IEnumerable<CategoriesViewModel> CategoryChildren { get; set; }
    }
}
