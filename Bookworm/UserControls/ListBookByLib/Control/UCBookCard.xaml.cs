/*
 * A book card control that exposes mouse-down on its inner BookCard element as its own click
 * event, and switches to a hand cursor when the pointer enters it.
 */
using Bookworm.Utils;
using MaterialDesignThemes.Wpf;
using QuizApp;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Bookworm.UserControls.ListBookByLib.Control
{
    /// <summary>
    /// Interaction logic for UCBookCard.xaml
    /// </summary>
    public partial class UCBookCard : UserControl
    {
        /// <summary>
        /// Subscriptions go straight onto BookCard.MouseDown, so handlers receive BookCard as
        /// sender, and removing one needs the same delegate instance.
        /// </summary>
        public event MouseButtonEventHandler BookCardClick
        {
            add
            {
                this.BookCard.MouseDown += value;

            }
            remove
            {
                this.BookCard.MouseDown -= value;

            }
        }

        public UCBookCard()
        {
            InitializeComponent();
        }

        private void BookCard_MouseEnterBookCard_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }
    }
}
