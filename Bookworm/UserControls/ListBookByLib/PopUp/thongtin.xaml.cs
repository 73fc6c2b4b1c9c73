/*
 * Information dialog, owned by the main window, that shows the value from AppUtils.getUniqueKey
 * and the running assembly's version, and colors its toolbar from the current theme. The window is
 * its own DataContext, so the toolbar color properties are bound through INotifyPropertyChanged.
 * Assigning LibraryTheme in the constructor is what fills BackgroundToolbarColor and
 * FontColorToolbar, and each of those raises PropertyChanged. The cancel button closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media;
using CefSharp;
using CefSharp.Wpf;
using Application = System.Windows.Application;
using Window = System.Windows.Window;
using Color = System.Windows.Media.Color;
using System.Reflection;
using CustomEntity.Model;
using Bookworm.AppCode;

namespace Bookworm.UserControls.ListBookByLib.PopUp
{
    /// <summary>
    /// Interaction logic for thongtin.xaml
    /// </summary>
    public partial class thongtin : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged
    {
        private string TAG = "ucLoginForm";

        public thongtin()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            MaThietBi.Text = AppUtils.getUniqueKey();
            // Version.ToString() gives all four parts, for example 1.0.0.0.
            PhienBan.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            DataContext = this;
            // Goes through the LibraryTheme setter, which derives both toolbar colors from the
            // saved theme.
            LibraryTheme = Properties.Settings.Default.CurrentTheme;


        }
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }
        /// <summary>
        /// Raises PropertyChanged only when something has subscribed; with no subscribers the call
        /// does nothing.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private string _backgroundToolbarColor;

        public string BackgroundToolbarColor
        {
            get
            {
                return _backgroundToolbarColor;
            }
            set
            {
                _backgroundToolbarColor = value;
                OnPropertyChanged("BackgroundToolbarColor");
            }
        }

        private string _fontColorToolbar;
        public string FontColorToolbar
        {
            get
            {
                return _fontColorToolbar;
            }
            set
            {
                _fontColorToolbar = value;
                OnPropertyChanged("FontColorToolbar");
            }
        }

        private Theme _libraryTheme;

        public Theme LibraryTheme
        {
            get
            {
                return _libraryTheme;
            }
            set
            {
                _libraryTheme = value;

                // A null theme, or any ToolBarForegroundIcon other than 1, falls back to fixed
                // colors: a value of 0 gives background #CAE4CD with text #565656, while 1 uses
                // the theme's HomeToolBarBackgroundColor with white text.
                if (_libraryTheme == null || _libraryTheme.ToolBarForegroundIcon != 1)
                {
                    BackgroundToolbarColor = "#CAE4CD";
                    FontColorToolbar = "#565656";
                }
                else
                {
                    BackgroundToolbarColor = _libraryTheme.HomeToolBarBackgroundColor;
                    FontColorToolbar = "#FFFFFF";
                }
            }
        }
        
    }
}
