// Stand-in for the MaterialDesignThemes.Wpf package, which no registry serves here.
// It holds only the controls and members that Bookworm's XAML and code use, drawn with plain WPF.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public enum PackIconKind
    {
        AccountCircle,
        ChevronDoubleRight,
        ChevronLeft,
        ChevronRight,
        Close,
        CommentText,
        DotsHorizontal,
        Download,
        HelpCircleOutline,
        Magnify,
        Refresh
    }

    /// <summary>A raised panel: a content control with a border.</summary>
    public class Card : ContentControl
    {
        public Card()
        {
            // These are set as local values, so a Style's setters for them don't apply;
            // MaterialDesign's Card also draws a shadow and rounded corners, which this one does
            // not.
            BorderThickness = new Thickness(1);
            BorderBrush = System.Windows.Media.Brushes.LightGray;
            Background = System.Windows.Media.Brushes.White;
        }
    }

    /// <summary>An icon named by its kind; drawn as a glyph in plain text.</summary>
    public class PackIcon : ContentControl
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            "Kind", typeof(PackIconKind), typeof(PackIcon), new PropertyMetadata(PackIconKind.Close, OnKindChanged));

        public PackIcon()
        {
            Width = 16;
            Height = 16;
            HorizontalContentAlignment = HorizontalAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;
            // Shows a text glyph where MaterialDesign's PackIcon draws a vector path; any Content
            // set by hand is replaced whenever Kind changes.
            Content = Glyph(Kind);
        }

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        private static void OnKindChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PackIcon)d).Content = Glyph((PackIconKind)e.NewValue);
        }

        private static string Glyph(PackIconKind kind)
        {
            switch (kind)
            {
                case PackIconKind.AccountCircle: return "\u263A";
                case PackIconKind.ChevronDoubleRight: return "\u00BB";
                case PackIconKind.ChevronLeft: return "\u2039";
                case PackIconKind.ChevronRight: return "\u203A";
                case PackIconKind.Close: return "\u2715";
                case PackIconKind.CommentText: return "\u270E";
                case PackIconKind.DotsHorizontal: return "\u2026";
                case PackIconKind.Download: return "\u2193";
                case PackIconKind.HelpCircleOutline: return "?";
                case PackIconKind.Magnify: return "\u2315";
                default: return "\u21BB";
            }
        }
    }

    /// <summary>A bar at the bottom that shows its message while IsActive is true.</summary>
    [ContentProperty("Message")]
    public class Snackbar : ContentControl
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            "IsActive", typeof(bool), typeof(Snackbar), new PropertyMetadata(false, OnIsActiveChanged));

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
            "Message", typeof(SnackbarMessage), typeof(Snackbar), new PropertyMetadata(null, OnMessageChanged));

        public Snackbar()
        {
            // Shown and hidden at once through Visibility, with none of the slide animation of
            // MaterialDesign's Snackbar.
            Visibility = Visibility.Collapsed;
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        public SnackbarMessage Message
        {
            get => (SnackbarMessage)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        private static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Snackbar)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        private static void OnMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Snackbar)d).Content = e.NewValue;
        }
    }

    /// <summary>The message of a Snackbar: its content and one action button.</summary>
    public class SnackbarMessage : ContentControl
    {
        public static readonly DependencyProperty ActionContentProperty = DependencyProperty.Register(
            "ActionContent", typeof(object), typeof(SnackbarMessage), new PropertyMetadata(null, OnActionContentChanged));

        public static readonly RoutedEvent ActionClickEvent = EventManager.RegisterRoutedEvent(
            "ActionClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SnackbarMessage));

        private readonly ContentPresenter text = new ContentPresenter { VerticalAlignment = VerticalAlignment.Center };
        private readonly Button action = new Button { Margin = new Thickness(8, 0, 0, 0) };
        private readonly DockPanel panel;

        public SnackbarMessage()
        {
            var panel = new DockPanel { Background = System.Windows.Media.Brushes.DimGray };
            DockPanel.SetDock(action, Dock.Right);
            panel.Children.Add(action);
            panel.Children.Add(text);
            action.Click += (s, e) => RaiseEvent(new RoutedEventArgs(ActionClickEvent, this));
            AddVisualChild(panel);
            this.panel = panel;
        }

        public object ActionContent
        {
            get => GetValue(ActionContentProperty);
            set => SetValue(ActionContentProperty, value);
        }

        public event RoutedEventHandler ActionClick
        {
            add => AddHandler(ActionClickEvent, value);
            remove => RemoveHandler(ActionClickEvent, value);
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => panel;

        protected override Size MeasureOverride(Size constraint)
        {
            panel.Measure(constraint);
            return panel.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            panel.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            text.Content = newContent;
        }

        private static void OnActionContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SnackbarMessage)d).action.Content = e.NewValue;
        }
    }

    /// <summary>The hint shown in an empty text box: kept as an attached value, shown as its tooltip.</summary>
    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached(
            "Hint", typeof(object), typeof(HintAssist), new PropertyMetadata(null, OnHintChanged));

        public static object GetHint(DependencyObject element) => element.GetValue(HintProperty);

        public static void SetHint(DependencyObject element, object value) => element.SetValue(HintProperty, value);

        private static void OnHintChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element)
            {
                // MaterialDesign draws the hint as placeholder text inside the empty field; here
                // it replaces the element's tooltip, which shows on hover whether or not the field
                // is empty.
                element.ToolTip = e.NewValue;
            }
        }
    }
}
