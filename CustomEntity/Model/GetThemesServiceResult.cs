/*
 * Maps a theme response: the getAttributeResult key yields a list of Theme records, each carrying
 * colour, font and image strings and a nested BannerTheme of three image URLs.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CustomEntity.Model
{
    public class GetThemesServiceResult
    {
        [JsonProperty("getAttributeResult")] public List<Theme> Theme { get; set; }
    }

    public class Theme
    {
        private string homeToolBarBackgroundColor;
        [JsonProperty("Splash_Screen")] public string SplashScreen { get; set; }

        [JsonProperty("ThemesId")] public int ThemesID { get; set; }

        [JsonProperty("ThemesType")] public int ThemeType { get; set; }

        [JsonProperty("book_detail_background_color")] public string DetailBackgroundColor { get; set; }

        [JsonProperty("general_font")] public string GeneralFont { get; set; }

        [JsonProperty("objbanner_image")] public BannerTheme BannerImages { get; set; }

        [JsonProperty("home_tool_bar_background_color")]
        public string HomeToolBarBackgroundColor
        {
            // A null or empty value yields "#01A471", so a JSON value of "" reads back as
            // "#01A471", and serializing writes "#01A471" instead of the empty string.
            get => !String.IsNullOrEmpty(this.homeToolBarBackgroundColor) ? this.homeToolBarBackgroundColor : "#01A471";
            set => this.homeToolBarBackgroundColor = value;
        }
        [JsonProperty("logo_image")] public string LogoImage { get; set; }
        /// <summary>
        /// There is no JsonProperty here, so Newtonsoft uses the C# name ToolBarForeground as the
        /// key; the same holds for ToolBarForegroundIcon.
        /// </summary>
        public string ToolBarForeground { get; set; }

        public int ToolBarForegroundIcon
        {
            get; set;
        }
    }

    public class BannerTheme
    {
        [JsonProperty("url_image_1")] public string UrlImage1 { get; set; }

        [JsonProperty("url_image_2")] public string UrlImage2 { get; set; }

        [JsonProperty("url_image_3")] public string UrlImage3 { get; set; }
    }
}
