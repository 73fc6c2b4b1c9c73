/*
 * Shows one comment entry: a user name and comment text, each pushed into its text element, plus
 * an avatar source. Each value is a dependency property, so it can be set in code or by data
 * binding. Username and Comment register change callbacks that copy the new value into txtUsername
 * and txtComment. Binding updates skip the CLR setters, so the callbacks are what keep the text
 * elements current in that case. AvatarSource is only stored; no code here forwards it to an
 * element.
 */
using System.Windows;
using System.Windows.Controls;

namespace Bookworm.UserControls.Book.Controls
{
    /// <summary>
    /// Interaction logic for UCComment.xaml
    /// </summary>
    public partial class UCComment : UserControl
    {
        public UCComment()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered with a null default and no change callback, so any use of the value happens
        /// outside this class, for example through XAML binding.
        /// </summary>
        public static readonly DependencyProperty AvatarSourceProperty =
                DependencyProperty.Register(
            "AvatarSource", typeof(string), typeof(UCComment)
            , new PropertyMetadata(null)
            );

        public string AvatarSource
        {
            get => (string)GetValue(AvatarSourceProperty);
            set => SetValue(AvatarSourceProperty, value);
        }

        public static readonly DependencyProperty UsernameProperty =
                DependencyProperty.Register(
            "Username", typeof(string), typeof(UCComment)
            , new PropertyMetadata(null, (d, e) => ((UCComment)d).txtUsername.Text = (string)e.NewValue)
            );

        public string Username
        {
            get => (string)GetValue(UsernameProperty);
            set {
                txtUsername.Text = value;
                SetValue(UsernameProperty, value);
            }
        }

        public static readonly DependencyProperty CommentProperty =
                DependencyProperty.Register(
            "Comment", typeof(string), typeof(UCComment)
            , new PropertyMetadata(null, (d, e) => ((UCComment)d).txtComment.Text = (string)e.NewValue)
            );

        /// <summary>
        /// The setter writes the text element directly and then stores the value. The stored value
        /// triggers the change callback, which writes the same text a second time.
        /// </summary>
        public string Comment
        {
            get => (string)GetValue(CommentProperty);
            set {
                txtComment.Text = value;
                SetValue(CommentProperty, value);
            }
        }
    }
}
