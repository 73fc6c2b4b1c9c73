/*
 * A keypad dialog builds a page number as text and moves the owning e-reader to that page when it
 * lies between 1 and the maximum passed to the constructor. Digit buttons append their caption,
 * the clear button deletes the last character, and typed input is limited to digits. The go button
 * and the Enter key both run GotoPage, which jumps the reader, updates its slider and closes the
 * dialog.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace Bookworm.UserControls.Ereader.Popup
{
    public partial class ucGotoPage : Window
    {
        public ucGotoPage(ucEreader ereader, int maxPageNumber)
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            this._ereader = ereader;
            this._maxPageNumber = maxPageNumber;
        }

        private readonly ucEreader _ereader;
        private readonly int _maxPageNumber;
        #region Click event
        private void BtnPageNumber_Click(object sender, RoutedEventArgs e)
        {
            var pageStr = new StringBuilder(txtPageNumber.Text);
            // The button's Content must be a TextBlock; its text, such as "7", is appended, so
            // "12" becomes "127".
            var pageNumClick = ((sender as Button).Content as TextBlock).Text;
            pageStr.Append(pageNumClick);
            txtPageNumber.Text = pageStr.ToString();
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            if (txtPageNumber.Text.Length > 0)
            {
                var pageStr = new StringBuilder(txtPageNumber.Text);
                // Deletes only the last character, like backspace; empty text is left unchanged by
                // the length check.
                pageStr.Remove(txtPageNumber.Text.Length - 1, 1);
                txtPageNumber.Text = pageStr.ToString();
            }
        }

        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnGoToPage_Click(object sender, RoutedEventArgs e)
        {
            GotoPage();
        }

        #endregion

        private void GotoPage()
        {
            if (!string.IsNullOrEmpty(txtPageNumber.Text))
            {
                int pageNumber;
                // When parsing fails, for example a digit string too long for int, pageNumber
                // stays 0 and the range check rejects it.
                int.TryParse(txtPageNumber.Text, out pageNumber);
                if (pageNumber > 0 && pageNumber <= _maxPageNumber)
                {
                    _ereader.GoToPage(pageNumber, 0);
                    _ereader.SliderPage.Value = pageNumber;
                    this.Close();
                }
                else
                {
                    MessageBox.Show("Trang không tồn tại");
                }
            }
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            // The pattern matches any non-digit, and marking the event handled blocks that input.
            e.Handled = regex.IsMatch(e.Text);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var owner = Application.Current.MainWindow;
            // Centers on the main window: with owner Left 100, Width 800 and dialog width 200,
            // Left becomes 400.
            this.Left = owner.Left + (owner.Width - this.ActualWidth) / 2;
            this.Top = owner.Top + (owner.Height - this.ActualHeight) / 2; 
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // Empty text makes GotoPage do nothing, so Enter on an empty box is ignored.
            if (e.Key == Key.Enter)
            {
                GotoPage();
            }
        }

    }
}
