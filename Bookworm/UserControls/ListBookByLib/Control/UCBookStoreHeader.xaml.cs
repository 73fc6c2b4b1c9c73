/*
 * A header control for one row of books in a list-by-library view. Its constructor loads the XAML,
 * binds the control to itself, copies the scrollbar colour from the main app, and then publishes
 * the named inner elements through public properties. The left and right buttons scroll the list's
 * internal ScrollViewer. A mouse-down on a book card is re-raised as Book_Click, and the "see all"
 * link's click is forwarded as HyperlinkClick.
 */
using Bookworm.Utils;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Bookworm.UserControls.ListBookByLib.Control
{
    /// <summary>
    /// Interaction logic for UCBookStoreHeader.xaml
    /// </summary>
    public partial class UCBookStoreHeader : UserControl, INotifyPropertyChanged
    {
        private string TAG = "UCBookStoreHeader";


        /// <summary>
        /// This and the other element properties stay null until InitControl runs in the
        /// constructor, which must come after InitializeComponent so the named elements exist.
        /// </summary>
        public TextBlock TextBlockCategoryName { get; set; }
        public StackPanel PanelBook { get; set; }
        public ListView lvBooks { get; set; }
        public Button Hyperlink { get; set; }
        private MainApp mainApp { get; set; }
        /// <summary>
        /// Holds the ScrollViewer passed in by the caller, which is separate from the one found
        /// inside lvItems for the arrow buttons.
        /// </summary>
        public ScrollViewer scrollViewer { get; set; }

        private string _scrollbarForeground;
        /// <summary>
        /// The value is copied from mainApp once, in the constructor, so later changes on mainApp
        /// do not reach this control.
        /// </summary>
        public string ScrollbarForeground
        {
            get { return _scrollbarForeground; }
            set
            {
                _scrollbarForeground = value;
                OnPropertyChanged("ScrollbarForeground");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Handlers attach to Link_SeeAll.Click, so they receive that button as sender.
        /// </summary>
        public event RoutedEventHandler HyperlinkClick
        {
            add
            {
                this.Link_SeeAll.Click += value;

            }
            remove
            {
                this.Link_SeeAll.Click -= value;

            }
        }

        /// <summary>
        /// Raised with the original sender, so subscribers get the clicked card element rather than
        /// this header.
        /// </summary>
        public event EventHandler Book_Click;

        public UCBookStoreHeader(MainApp _mainApp, ScrollViewer _scrollViewer)
        {
            InitializeComponent();
            this.mainApp = _mainApp;
            this.scrollViewer = _scrollViewer;
            // XAML bindings such as ScrollbarForeground resolve against this control's own
            // properties.
            this.DataContext = this;
            ScrollbarForeground = mainApp.ScrollbarForeground;
            InitControl();
        }

        private void InitControl()
        {
            this.TextBlockCategoryName = this.txtCategoryName;
            this.Hyperlink = this.Link_SeeAll;
            this.lvBooks = lvItems;
        }

        private void BtnTurnLeft_Click(object sender, RoutedEventArgs e)
        {
            // The ScrollViewer from the ListView's template is looked up on each click, and
            // LineLeft moves it one line step.
            ScrollViewer scrollViewer = UtilContants.SearchVisualTree<ScrollViewer>(lvItems);
            scrollViewer.LineLeft();
        }

        private void BtnTurnRight_Click(object sender, RoutedEventArgs e)
        {
            ScrollViewer scrollViewer = UtilContants.SearchVisualTree<ScrollViewer>(lvItems);
            scrollViewer.LineRight();
        }

        private void BookCard_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Any exception thrown by a subscriber is caught and dropped here, so it does not
                // propagate out of the mouse event.
                if (Book_Click != null) Book_Click(sender, new EventArgs());
            }
            catch (Exception)
            {
               
            }
        }
    }
}
