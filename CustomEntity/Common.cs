using System;
using System.IO;

namespace CustomEntity
{
    public class Common
    {
        /// <summary>
        /// LocalApplicationData is per user, so each Windows user gets separate folders.
        /// </summary>
        public static readonly string FOLDER_APP = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Bookworm");

        /// <summary>
        /// The trailing separator lets callers append a file name directly, as LastViewPageFile
        /// does.
        /// </summary>
        public static readonly string FOLDER_UNZIP = Path.Combine(FOLDER_APP, "Books") + Path.DirectorySeparatorChar;

        public static readonly string FOLDER_DOWLOAD_PRODUCT = Path.Combine(FOLDER_APP, "Downloads") + Path.DirectorySeparatorChar;

        /// <summary>
        /// Unlike its neighbours this path has no trailing separator, so join names to it with
        /// Path.Combine.
        /// </summary>
        public static readonly string FOLDER_QUIZ_CACHE = Path.Combine(FOLDER_APP, "QuizCache");

        public static readonly string FOLDER_TEMP_READER = Path.Combine(FOLDER_APP, "TempReader") + Path.DirectorySeparatorChar;

        public const string API_KEY = "APPWINDOW.1.0";

        public enum RequestMethod
        {
            GET,
            POST
        }

        public enum UcBookMode
        {
            Borrowed,
            Reserved
        }
    }
}
