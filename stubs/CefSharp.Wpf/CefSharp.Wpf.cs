// Stand-in for the CefSharp.Wpf package (an embedded Chromium), which no registry serves here.
// It shows the page in WPF's own WebBrowser and keeps the objects registered for the page's scripts.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace CefSharp
{
    public static class CefSharpSettings
    {
        public static bool LegacyJavascriptBindingEnabled { get; set; }
    }
}

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : ContentControl
    {
        private readonly WebBrowser browser = new WebBrowser();
        private readonly Dictionary<string, object> jsObjects = new Dictionary<string, object>();
        private string address;
        private bool isBrowserInitialized;

        public ChromiumWebBrowser()
        {
            Content = browser;
            browser.LoadCompleted += (s, e) => SetInitialized();
        }

        public event DependencyPropertyChangedEventHandler IsBrowserInitializedChanged;

        public string Address
        {
            get => address;
            set
            {
                address = value;
                if (!string.IsNullOrEmpty(value))
                {
                    browser.Navigate(ToUri(value));
                }
            }
        }

        // A local path keeps its query and fragment: C:\www\page.html?a=1#b -> file:///C:/www/page.html?a=1#b
        private static Uri ToUri(string value)
        {
            Uri uri = new Uri(value, UriKind.RelativeOrAbsolute);
            int cut = value.IndexOfAny(new[] { '?', '#' });
            if (cut < 0 || !uri.IsAbsoluteUri || !uri.IsFile)
            {
                return uri;
            }
            return new Uri(new Uri(value.Substring(0, cut)).AbsoluteUri + value.Substring(cut).Replace("\\", "%5C"));
        }

        public void RegisterJsObject(string name, object objectToBind)
        {
            // Only stored: nothing here hands the object to the WebBrowser's scripts, unlike
            // CefSharp, which exposes it to the page under this name.
            jsObjects[name] = objectToBind;
        }

        private void SetInitialized()
        {
            if (!isBrowserInitialized)
            {
                isBrowserInitialized = true;
                // Raised after the first finished page load, naming IsEnabledProperty; CefSharp
                // raises it once the browser itself is created.
                IsBrowserInitializedChanged?.Invoke(this, new DependencyPropertyChangedEventArgs(UIElement.IsEnabledProperty, false, true));
            }
        }
    }
}
