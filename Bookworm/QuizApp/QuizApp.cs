// The objects BrowserForm hands to the exercise page (storage, filemanager, txobj, mlog, mediacontrol).
// Their only callers are the scripts that come with the exercise content, not this project, so they have no members here.
namespace QuizApp
{
    public class LocalStorage
    {
    }

    public class FileUtils
    {
    }
}

namespace QuizApp.cs
{
    /// <summary>
    /// This is the namespace QuizApp.cs, separate from the QuizApp namespace above.
    /// </summary>
    public class SqlitePlugin
    {
    }

    public class Log
    {
    }

    public class MediaPlayerControl
    {
    }
}
