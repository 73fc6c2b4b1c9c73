/*
 * Empty library control that only loads its XAML layout.
 */
using System.Web;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Bookworm.Utils;

namespace Bookworm.UserControls.Library.Controls
{
    /// <summary>
    /// Interaction logic for ucAddLibrary.xaml
    /// </summary>
    public partial class ucAddLibrary : UserControl
    {
        public ucAddLibrary()
        {
            InitializeComponent();

        }
    }

}
