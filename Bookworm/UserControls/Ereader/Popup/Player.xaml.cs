using System;
using System.Windows;

namespace Bookworm.UserControls.Ereader.Popup
{
    /// <summary>
    /// Trình phát âm thanh và video (MediaElement của WPF).
    /// </summary>
    public partial class Player : Window
    {
        #region Constructor
        public Player()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so that mediaPlayer exists before it is used.
        /// path must be absolute, or new Uri throws.
        /// </summary>
        public Player(string path, bool autoPlay, int type, string title) : this()
        {
            Owner = Application.Current.MainWindow;
            Title = title;
            mediaPlayer.Source = new Uri(path);
            if (autoPlay)
            {
                mediaPlayer.Play();
            }
        }
        #endregion
    }
}
