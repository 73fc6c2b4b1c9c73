/*
 * Drives a PDF e-reader view. The selected book file is rendered page by page through
 * PdfRenderRealtime into an image on a canvas, with several overlays on top: ink highlights stored
 * per page as stroke files, notes kept in SQLite and drawn as small panels, icon buttons for each
 * page's extra media and quizzes, and optional coloured clickable regions read from JSON text
 * files. Opening runs Loaded → loadBookReader → GetFile → Open, which resets per-book state, opens
 * the PDF, builds the extra-content list and jumps to the last viewed page. Navigation goes
 * through GoToPage, GoNext and goPrevious. Each saves the leaving page's strokes first, then lets
 * SetImage render and update currentPageView, then reloads notes, highlights, buttons and bookmark
 * state for the new page. The paths for all of these are built from CurrentItem.Forder and
 * MainApp.currentProCode.
 */
using Bookworm.AppCode;
using Bookworm.Model;
using Bookworm.UserControls.Ereader.Popup;
using Bookworm.UserControls.Library;
using Bookworm.Utils;
using CustomEntity;
using CustomEntity.Model;
using MaterialDesignThemes.Wpf;
using MupdfSharp;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Speech.Synthesis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Bookworm.UserControls
{
    /// <summary>
    /// Interaction logic for ucEreader.xaml
    /// </summary>
    public partial class ucEreader : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Host window; the constructor hooks its close events so the current page's highlight
        /// strokes are written out before the reader goes away.
        /// </summary>
        private MainApp _mainApp;
        /// <summary>
        /// Set to true by SelectFile_SelectionChanged; Open branches on it when it restores the
        /// last viewed page of the newly opened file.
        /// </summary>
        private bool ChangeFile { get; set; }

        /// <summary>
        /// Zoom factor handed to pdfrender.ScalePage. 1 means unscaled; ZoomIn and ZoomOut move it
        /// by ZOOM_STEP and clamp it to the range ZOOM_MIN_LEVEL..ZOOM_MAX_LEVEL.
        /// </summary>
        private float currentPercent = 1;
        /// <summary>
        /// Page renderer. It holds the 0-based CurrentPage, the PageCount and the CurrentPageBitmap
        /// that SetImage copies into imBookPanel and uses to size the canvas.
        /// </summary>
        private PdfRenderRealtime pdfrender;
        /// <summary>
        /// Static copy of the current book folder, reassigned every time GetFile runs.
        /// </summary>
        public static string rootFolderData = string.Empty;
        /// <summary>
        /// Primary screen height in device-independent units, read once when the type is
        /// initialised; Open passes it as the target height when the PDF is opened.
        /// </summary>
        private static int AreaDisplayHeight = (int)System.Windows.SystemParameters.PrimaryScreenHeight;
        /// <summary>
        /// Height of the last rendered page bitmap, recorded by SetImage.
        /// </summary>
        private static int ActualDisplayHeight = 0;
        private int totalPage = 0;
        /// <summary>
        /// Tracks whether the extra-content side panel is shown; BtnMore_Click flips it.
        /// </summary>
        private bool isShowPanelExtendData = true;
        /// <summary>
        /// The selected ProductPdf. Its Forder is the prefix for every book path (PDF, JSON folder,
        /// Ink folder, quiz file), and several concatenations add nothing between Forder and the
        /// code, so Forder is expected to end with a separator.
        /// </summary>
        private ProductPdf CurrentItem;

        // zoom size
        public static float ZOOM_MIN_LEVEL = 0.75f;
        /// <summary>
        /// Starting from 1, these bounds allow the zoom values 0.75, 1, 1.25, 1.5, 1.75 and 2.
        /// </summary>
        public const float ZOOM_STEP = 0.25f;
        public static float ZOOM_MAX_LEVEL = 2f;

        // View page
        private int currentPageView = 1;

        /// <summary>
        /// Extra-content groups per page, parsed from addtional.txt and extended with quizzes.
        /// After BindDataToQuizPanel, each PageNumber string is 1-based like currentPageView.
        /// </summary>
        public List<CustomEntity.AdditionalJsonTypes.ListAdditional> listAddtional = new List<CustomEntity.AdditionalJsonTypes.ListAdditional>();

        /// <summary>
        /// Clickable groups parsed from clickable.txt. Their PageNumber stays 0-based and is
        /// compared against currentPageView - 1.
        /// </summary>
        public List<ListClickable> listClickable = new List<ListClickable>();
        /// <summary>
        /// Clickable regions drawn by LoadClickable. ClickableData_MouseDown looks items up here by
        /// the Id encoded in the panel name; reset replaces the list.
        /// </summary>
        public List<ClickableContent> listClickableContent = new List<ClickableContent>();
        /// <summary>
        /// Text-to-speech engine for clickable type 2. SetImage pauses it and drops the reference
        /// on every page render, so speech stops when the page changes.
        /// </summary>
        private SpeechSynthesizer speaker;
        /// <summary>
        /// Notes of the page most recently loaded. LoadNoteData replaces it only when the query
        /// returns at least one note.
        /// </summary>
        public List<Note> listNote = new List<Note>();

        public event PropertyChangedEventHandler PropertyChanged;

        private Player player = new Player();
        /// <summary>
        /// Product code captured at construction; SaveHighlight builds the Ink folder path from it.
        /// </summary>
        public string BookCode = string.Empty;

        /// <summary>
        /// Clickable panel currently shown as selected. It starts as a detached dummy panel, so the
        /// first resetBackgroundColor call has something to write to.
        /// </summary>
        private StackPanel currentClickable = new StackPanel();

        /// <summary>
        /// Original brush of the selected clickable panel, kept so resetBackgroundColor can undo
        /// the darkening.
        /// </summary>
        private SolidColorBrush currentBckClickable = new SolidColorBrush();
        /// <summary>
        /// Created in Open from the book's .qz file. LoadAllQuiz reads exercises from it, and the
        /// quiz handlers take the data path for exercise URLs from it.
        /// </summary>
        public QuizManager quizManager;

        #region highlight

        /// <summary>
        /// Toggle flags for the highlight and eraser tools: true means the next click switches that
        /// tool on. Switching one tool on sets the other's flag back to true.
        /// </summary>
        private bool isHighlightClicked = true;
        private bool isClearHighlightClicked = true;

        #endregion highlight

        /// <summary>
        /// True when the current page has no bookmark, so the next click inserts one. Every
        /// navigation refreshes it from the database.
        /// </summary>
        private bool flgAddBookMark = true;

        /// <summary>
        /// Armed by BtnNote_Click; the next left press on the page then places a note there and
        /// disarms it.
        /// </summary>
        private bool StartedNote = false;
        /// <summary>
        /// Set while a note panel is dragged with the left button down. NotePanel_PreviewMouseUp
        /// persists the new position only when it is set.
        /// </summary>
        private bool _isDraging;
        /// <summary>
        /// Slider flags: a thumb drag is left to DragCompleted, and a plain click on the track is
        /// handled in ValueChanged.
        /// </summary>
        private bool startDragThumb = false;
        private bool startClickSlider = false;
        /// <summary>
        /// Order matters here. InitializeComponent must run before named elements are touched. The
        /// selector is filled and set to index 0 before the SelectionChanged handler is attached,
        /// so that initial selection does not start a second load; the file is actually opened by
        /// the Loaded handler.
        /// </summary>
        public ucEreader(MainApp mainApp)
        {
            ChangeFile = false;
            _mainApp = mainApp;
            _mainApp.closeEventClose();
            this.DataContext = this;
            InitializeComponent();
            // load data for selector file
            this.SelectFile.ItemsSource = MainApp.dBSqlite.GetBookUrl(BienChung.DataID);
            this.SelectFile.SelectedIndex = 0;
            CurrentItem = (ProductPdf)this.SelectFile.SelectedItem;
            this.SelectFile.SelectionChanged += SelectFile_SelectionChanged;
            displayBookPanel.Focus();
            // The ink canvas sits over the page image; at 0.3 opacity the yellow strokes read as
            // marker over the text.
            inkHighlight.Opacity = 0.3;
            pdfrender = new MupdfSharp.PdfRenderRealtime();
            pdfrender.ProducdCode = MainApp.currentProCode;
            // Both close notifications go to _mainApp_Closed, which saves the strokes of the page
            // being shown.
            _mainApp.closeWindow += _mainApp_Closed;
            _mainApp.addEventClose();
            _mainApp.closeUcreader += _mainApp_Closed;
            BookCode = MainApp.currentProCode;
            _mainApp.ucHeader.ActivedUC = this.GetType().Name;
            pdfrender.Posittion = ((ProductPdf)this.SelectFile.SelectedItem).FileTitle;
            this.Loaded += UcEreader_Loaded;
            // Ink input stays off until the highlight or eraser tool is switched on.
            inkHighlight.IsEnabled = false;
            GC.Collect();
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Clears the per-book state before a new file is opened. The extra-content and clickable
        /// lists are replaced, the quiz manager is dropped, the side list is emptied and the page's
        /// icon buttons are removed.
        /// </summary>
        public void reset()
        {
            listAddtional = new List<CustomEntity.AdditionalJsonTypes.ListAdditional>();
            listClickable = new List<ListClickable>();
            listClickableContent = new List<ClickableContent>();
            quizManager = null;
            lvDataBinding.ItemsSource = new List<ViewModelAdditional>();
            ClearButtonDisplayWrapper();
        }

        /// <summary>
        /// Loaded can fire again when the control is put back into the visual tree. If a document
        /// is already open, its strokes are saved here, because the reopen below navigates with
        /// GoToPage(…, 5), which skips the save.
        /// </summary>
        private void UcEreader_Loaded(object sender, RoutedEventArgs e)
        {
            displayBookPanel.Focus();
            if (pdfrender.PageCount > 0)
                SaveHighlight();
            loadBookReader();
        }

        private void _mainApp_Closed(object sender, EventArgs e)
        {
            SaveHighlight();
        }

        /// <summary>
        /// Handler for items in the side list. It first jumps to the item's page, then opens
        /// content by type: 5 goes to the media player, 110 to the quiz page in a browser form, and
        /// anything else to AdditionalContentViewer.
        /// </summary>
        private void AdditionalContent_OnSelected(object sender, MouseButtonEventArgs e)
        {
            var data = (CustomEntity.AdditionalJsonTypes.AdditionalContent)((FrameworkElement)sender).DataContext;
            switch (data.Type)
            {
                case 5:
                    {
                        // For example, Forder "C:\Books\", code "B1" and SourceData "/media/a.mp4"
                        // give "C:\Books\B1\/media/a.mp4", which the replacements turn into
                        // "C:\Books\B1\media/a.mp4". Only mixed slash pairs are collapsed; lone
                        // forward slashes remain.
                        string path = (CurrentItem.Forder +  MainApp.currentProCode + "\\" + data.SourceData).Replace("/\\", "\\").Replace("\\/", "\\");
                        GoToPage(data.PageNumber, 0);
                        player = new Player(path, true, data.Type, "Trình phát Media");
                        player.ShowDialog();
                        break;
                    }
                case 110:
                    {
                       
                        // The exercise is opened as a local HTML page with its settings in the
                        // query string: exam mode, questionId -1, the exam id, the quiz data path,
                        // the book code and the page, plus the questionintro fragment.
                        string modeExam = "doexercise";
                        int questionid = -1;
                        int examid = data.Id;
                        string dataPath = quizManager.getDbname();
                        // Here the page is the item's 1-based PageNumber. btnImage_Click sends
                        // currentPageView - 1 instead.
                        int page = data.PageNumber;
                        string exerciseUrl = CustomEntity.Common.FOLDER_QUIZ_CACHE
                                                                  + "\\www"
                                                                  + "\\startexercise.html?"
                                                                  + "modeExam="
                                                                  + modeExam
                                                                  + "&questionId="
                                                                  + questionid.ToString()
                                                                  + "&examId="
                                                                  + examid.ToString()
                                                                  + "&dataPath="
                                                                  + dataPath
                                                                  + "&bookname="
                                                                  + MainApp.currentProCode
                                                                  + "&page="
                                                                  + page.ToString()
                                                                  + "#questionintro";
                        var browserForm = new BrowserForm(exerciseUrl);
                        // Navigation happens before the modal dialog opens, so the matching page
                        // is already on screen behind it.
                        GoToPage(data.PageNumber, 0);
                        browserForm.ShowDialog();
                        break;
                    }
                default:
                    {
                        string path = (CurrentItem.Forder + MainApp.currentProCode + "\\" + data.SourceData).Replace("/\\", "\\").Replace("\\/", "\\");
                        GoToPage(data.PageNumber, 0);
                        var adv = new AdditionalContentViewer(path, true, data.Type, "Trình phát Media", CurrentItem.Forder);
                        adv.ShowDialog();
                        break;
                    }
            }


        }

        /// <summary>
        /// Loads the per-page extra content and fills the side panel. When there is none, the panel
        /// is hidden and the More button disabled.
        /// </summary>
        private void BindDataToQuizPanel()
        {
            var filePath = string.Format("{0}\\{1}\\{2}",
                                              CurrentItem.Forder,
                                              MainApp.currentProCode + "_json",
                                              "addtional.txt").Replace("/\\", "\\").Replace("\\/", "\\");
            // A missing file returns before LoadAllQuiz, so quizzes are then not listed either.
            if (!System.IO.File.Exists(filePath))
            {
                this.pnExtendData.Visibility = Visibility.Collapsed;
                this.btnMore.IsEnabled = false;
                return;
            }

            string txtJson = System.IO.File.ReadAllText(filePath);
            // An empty object or array is treated like a missing file.
            if (txtJson.Equals("{}") || txtJson.Equals("[]") || String.IsNullOrEmpty(txtJson))
            {
                this.pnExtendData.Visibility = Visibility.Collapsed;
                this.btnMore.IsEnabled = false;
                return;
            }
            // The file is a JSON object keyed by page, and the code rewrites it into an array the
            // Additional type can deserialize. The split assumes ":[{" and "}]," occur only at
            // group boundaries. Example: {"0":[{"Type":5}],"3":[{"Type":1}]} splits into {"0" |
            // "Type":5 | "3" | "Type":1}]}. Even pieces are page keys, odd pieces are content
            // bodies.
            string[] split = txtJson.Split(new string[] { ":[{", "}]," }, StringSplitOptions.RemoveEmptyEntries);
            string jsonStringData = string.Empty;
            jsonStringData = "{\"ListAdditional\":[";
            for (int i = 0; i < split.Length; i++)
            {
                if (i == 0)
                {
                    // The first piece still carries the object's opening brace, which Substring
                    // drops. Tracing the example, this step gives {"PageNumber":"0".
                    jsonStringData += "{" + @"""PageNumber"":" + split[i].Substring(1, split[i].Length - 1);
                    continue;
                }
                else if (i % 2 == 0)
                {
                    // Each later even piece closes the previous group and starts a new one. In the
                    // example it appends }]},{"PageNumber":"3".
                    jsonStringData += "}]},{" + @"""PageNumber"":" + split[i];
                    continue;
                }
                // Odd pieces open the content array, for example , "AdditionalContent":[{"Type":5.
                // The final piece already ends in }]}, so appending ]} gives
                // {"ListAdditional":[{"PageNumber":"0",
                // "AdditionalContent":[{"Type":5}]},{"PageNumber":"3",
                // "AdditionalContent":[{"Type":1}]}]}.
                jsonStringData += @", ""AdditionalContent"":[{" + split[i];
            }
            jsonStringData += "]}";
            var objAdditional = JsonConvert.DeserializeObject<Additional>(jsonStringData);
            // Groups are sorted numerically; int.Parse throws on a non-numeric page key.
            listAddtional = objAdditional.ListAdditional.OrderBy(p => int.Parse(p.PageNumber)).ToList();
            foreach (CustomEntity.AdditionalJsonTypes.ListAdditional value in listAddtional)
            {
                // Shifts the stored 0-based page keys to the 1-based numbering used by
                // currentPageView, so "0" becomes "1".
                value.PageNumber = ((int.Parse(value.PageNumber) + 1).ToString()) ?? "";
            }
            // Quizzes are appended after the shift. LoadAllQuiz already adds one to their pages,
            // so they are not shifted twice.
            LoadAllQuiz();
            var datasources = BuildDatasourceForLeftPanel();

            if (datasources.Count > 0)
            {
                this.pnExtendData.Visibility = Visibility.Visible;
                this.lvDataBinding.ItemsSource = datasources;
            }
            else
            {
                this.pnExtendData.Visibility = Visibility.Collapsed;
                this.btnMore.IsEnabled = false;
            }
        }

        /// <summary>
        /// Redraws the page's extra-content icons as 30×30 buttons along the top of the canvas.
        /// Quizzes come first, then videos, images, sounds and wikis, each placed 30 units to the
        /// right of the previous one; apps are not drawn. Example: two quizzes and one video on the
        /// page sit at left 0, 30 and 60.
        /// </summary>
        private void BindExtendItemToDisplayPanel(object ListExtendData)
        {
            ClearButtonDisplayWrapper();
            // Pages are matched as strings against currentPageView, so the side-list entries must
            // carry the 1-based numbers built by BuildDatasourceForLeftPanel.
            if (ListExtendData != null && (ListExtendData as List<ViewModelAdditional>).FirstOrDefault(d => d.PageNumber.Equals(currentPageView.ToString())) != null)
            {
                var datasources = (from d in (ListExtendData as List<ViewModelAdditional>) where d.PageNumber.Equals(currentPageView.ToString()) select d).ToList();
                int currentLeft = 0; // default
                foreach (var item in datasources)
                {
                    if (item.AdditionalContentQuizs != null)
                    {
                        foreach (var content in item.AdditionalContentQuizs)
                        {
                            var imageElement = new Image();
                            imageElement.Height = 30;
                            imageElement.Width = 30;
                            Button wrap = new Button();
                            wrap.Height = 30;
                            wrap.Width = 30;
                            wrap.Padding = new Thickness(0);
                            wrap.Content = imageElement;
                            imageElement.Source = new BitmapImage(new Uri("pack://application:,,,/images/quizicon.png"));
                            // The content item travels in DataContext; btnImage_Click reads it
                            // back to decide what to open.
                            wrap.DataContext = content;
                            wrap.Click += btnImage_Click;
                            Canvas.SetLeft(wrap, currentLeft);
                            displayBookPanel.Children.Add(wrap);
                            currentLeft += 30;
                        }
                    }
                    if (item.AdditionalContentVideos != null)
                    {
                        foreach (var content in item.AdditionalContentVideos)
                        {
                            var imageElement = new Image();
                            imageElement.Height = 30;
                            imageElement.Width = 30;
                            Button wrap = new Button();
                            wrap.Height = 30;
                            wrap.Width = 30;
                            wrap.Padding = new Thickness(0);
                            wrap.Content = imageElement;
                            imageElement.Source = new BitmapImage(new Uri("pack://application:,,,/images/btnvideo.png"));
                            wrap.DataContext = content;
                            wrap.Click += btnImage_Click;
                            Canvas.SetLeft(wrap, currentLeft);
                            displayBookPanel.Children.Add(wrap);
                            currentLeft += 30;
                        }
                    }
                    if (item.AdditionalContentImages != null)
                    {
                        foreach (var content in item.AdditionalContentImages)
                        {
                            var imageElement = new Image();
                            imageElement.Height = 30;
                            imageElement.Width = 30;
                            Button wrap = new Button();
                            wrap.Height = 30;
                            wrap.Width = 30;
                            wrap.Padding = new Thickness(0);
                            wrap.Content = imageElement;
                            imageElement.Source = new BitmapImage(new Uri("pack://application:,,,/images/photoicon.png"));
                            wrap.DataContext = content;
                            wrap.Click += btnImage_Click;
                            Canvas.SetLeft(wrap, currentLeft);
                            displayBookPanel.Children.Add(wrap);
                            currentLeft += 30;
                        }
                    }
                    if (item.AdditionalContentSounds != null)
                    {
                        foreach (var content in item.AdditionalContentSounds)
                        {
                            var imageElement = new Image();
                            imageElement.Height = 30;
                            imageElement.Width = 30;
                            Button wrap = new Button();
                            wrap.Height = 30;
                            wrap.Width = 30;
                            wrap.Padding = new Thickness(0);
                            wrap.Content = imageElement;
                            imageElement.Source = new BitmapImage(new Uri("pack://application:,,,/images/Audio.png"));
                            wrap.DataContext = content;
                            wrap.Click += btnImage_Click;
                            Canvas.SetLeft(wrap, currentLeft);
                            displayBookPanel.Children.Add(wrap);
                            currentLeft += 30;
                        }
                    }
                    if (item.AdditionalContentWikis != null)
                    {
                        foreach (var content in item.AdditionalContentWikis)
                        {
                            var imageElement = new Image();
                            imageElement.Height = 30;
                            imageElement.Width = 30;
                            Button wrap = new Button();
                            wrap.Height = 30;
                            wrap.Width = 30;
                            wrap.Padding = new Thickness(0);
                            wrap.Content = imageElement;
                            imageElement.Source = new BitmapImage(new Uri("pack://application:,,,/images/Icon_doc.png"));
                            wrap.DataContext = content;
                            wrap.Click += btnImage_Click;
                            Canvas.SetLeft(wrap, currentLeft);
                            displayBookPanel.Children.Add(wrap);
                            currentLeft += 30;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the bookmark of the shown page. When flgAddBookMark is true a bookmark is
        /// inserted and the icon turns red; otherwise the stored bookmark is deleted. The flag
        /// flips afterwards to match.
        /// </summary>
        private void BtnAddFavorite_Click(object sender, RoutedEventArgs e)
        {
            if (!flgAddBookMark)
            {
                imgBookMark.Source = UtilContants.CreateImageSource("pack://application:,,,/images/bookmark.png");
                MainApp.dBSqlite.DeleteBookMark(MainApp.currentProCode, currentPageView);
            }
            else
            {
                imgBookMark.Source = UtilContants.CreateImageSource("pack://application:,,,/images/btnbookMarkred.png");
                BookMark bookmark = new BookMark()
                {
                    BookCode = MainApp.currentProCode,
                    PageNumber = currentPageView
                };
                MainApp.dBSqlite.InsertBookMark(bookmark);
            }
            flgAddBookMark = !flgAddBookMark;
        }
        private void BtnBookmark_Click(object sender, RoutedEventArgs e)
        {
            var ucBookmark = new ucBookMark(this);
            ucBookmark.ShowDialog();
        }

        private void BtnBookmark_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            icoBookmark.Source = UtilContants.CreateImageSource("pack://application:,,,/images/bookmark_Red.png");
        }

        private void BtnBookmark_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            icoBookmark.Source = UtilContants.CreateImageSource("pack://application:,,,/images/bookmark.png");
        }

        /// <summary>
        /// Keeps a reference to this reader in MainApp.readingBook, then replaces the main panel's
        /// content with the shelf view.
        /// </summary>
        private void BtnBookShelf_Click(object sender, RoutedEventArgs e)
        {
            MainApp.readingBook = this;
            _mainApp.mainPanel.Children.Clear();
            _mainApp.mainPanel.Children.Add(new ucBookShelf(_mainApp));
        }

        bool loaddedClickAble;
        /// <summary>
        /// Toggles the clickable-region overlay. Switching it off removes every StackPanel on the
        /// canvas, and note panels are StackPanels too, so the page's notes are loaded again
        /// straight after.
        /// </summary>
        private void BtnClickable_Click(object sender, RoutedEventArgs e)
        {
            loaddedClickAble = !loaddedClickAble;
            if (loaddedClickAble)
            {
                icoClickable.Source = UtilContants.CreateImageSource("pack://application:,,,/images/btnClickable_Red.png");
                LoadClickable();
            }
            else
            {
                ClearPanelDisplayWrapper();
                LoadNoteData(currentPageView.ToString());
                icoClickable.Source = UtilContants.CreateImageSource("pack://application:,,,/images/btnClickable.png");
            }
        }
        /// <summary>
        /// Called after each navigation; redraws the clickable regions for the new page only while
        /// the overlay is switched on.
        /// </summary>
        private void LoadDuLieuMoRong()
        {
            if (loaddedClickAble)
            {
                LoadClickable();
            }
        }

        /// <summary>
        /// Clears the current reading book, both through UtilContants and in MainApp.readingBook,
        /// before the host shows its data view.
        /// </summary>
        private void BtnCloseReadingBook_Click(object sender, RoutedEventArgs e)
        {
            Bookworm.Utils.UtilContants.setCurrentReadingBook(_mainApp, null);
            MainApp.readingBook = null;
            _mainApp.ShowData();
        }

        /// <summary>
        /// Eraser toggle. Switching it on puts the ink canvas into point-erase mode and resets the
        /// highlight tool. Switching it off restores the yellow 10-unit pen but disables the
        /// canvas, so no tool is left active.
        /// </summary>
        private void BtnEraseHightlight_Click(object sender, RoutedEventArgs e)
        {
            if (!isClearHighlightClicked)
            {

                inkHighlight.EditingMode = InkCanvasEditingMode.Ink;
                inkHighlight.DefaultDrawingAttributes.Color = Colors.Yellow;
                inkHighlight.DefaultDrawingAttributes.Height = 10;
                inkHighlight.DefaultDrawingAttributes.Width = 10;
                inkHighlight.IsEnabled = false;
                icoEraser.Source = UtilContants.CreateImageSource("pack://application:,,,/images/eraser.png");
            }
            else
            {
                inkHighlight.IsEnabled = true;
                inkHighlight.EditingMode = InkCanvasEditingMode.EraseByPoint;
                isHighlightClicked = true;
                icoEraser.Source = UtilContants.CreateImageSource("pack://application:,,,/images/eraser_Red.png");
                icoHighlight.Source = UtilContants.CreateImageSource("pack://application:,,,/images/highlight.png");
            }
            isClearHighlightClicked = !isClearHighlightClicked;
        }

        /// <summary>
        /// Highlight toggle. Switching it on enables yellow 10-unit ink and resets the eraser;
        /// switching it off only disables the canvas.
        /// </summary>
        private void BtnHighlight_Click(object sender, RoutedEventArgs e)
        {
            if (!isHighlightClicked)
            {
                inkHighlight.IsEnabled = false;   
                icoHighlight.Source = UtilContants.CreateImageSource("pack://application:,,,/images/highlight.png");
            }
            else
            {
                inkHighlight.EditingMode = InkCanvasEditingMode.Ink;
                inkHighlight.DefaultDrawingAttributes.Color = Colors.Yellow;
                inkHighlight.DefaultDrawingAttributes.Height = 10;
                inkHighlight.DefaultDrawingAttributes.Width = 10;
                inkHighlight.IsEnabled = true;
                isClearHighlightClicked = true;
                icoHighlight.Source = UtilContants.CreateImageSource("pack://application:,,,/images/highlight_Red.png");
                icoEraser.Source = UtilContants.CreateImageSource("pack://application:,,,/images/eraser.png");
            }
            isHighlightClicked = !isHighlightClicked;
        }

        private void BtnHightlightDone_Click(object sender, RoutedEventArgs e)
        {
            inkHighlight.IsEnabled = false;
            btnHighlight.IsEnabled = true;
        }

        /// <summary>
        /// Handler for the icon buttons on the page; no navigation is needed because the item
        /// belongs to the shown page. Types 5 and 6 open the media player, 2 and any unlisted type
        /// open AdditionalContentViewer, and 110 opens the quiz page.
        /// </summary>
        private void btnImage_Click(object sender, RoutedEventArgs e)
        {
            var data = (CustomEntity.AdditionalJsonTypes.AdditionalContent)((FrameworkElement)sender).DataContext;
            switch (data.Type)
            {
                case 5:
                    {
                        // The first Replace turns every forward slash into a backslash. Example:
                        // Forder "C:\Books\", code "B1" and source "media/v.mp4" give
                        // "C:\Books\\B1\media\v.mp4".
                        string path = string.Format(@"{0}\{1}\{2}",
                                                     CurrentItem.Forder,
                                                     MainApp.currentProCode,
                                                     data.SourceData).Replace(@"/", @"\").Replace(@"/\", @"\").Replace(@"\/", @"\");
                        player = new Player(path, true, data.Type, "Trình phát Media");

                        player.ShowDialog();
                        break;
                    }
                case 6:
                    {
                        // Type 6 also collapses doubled backslashes, so the example above becomes
                        // "C:\Books\B1\media\v.mp4".
                        string path = string.Format(@"{0}\{1}\{2}",
                                                                             CurrentItem.Forder,
                                                                             MainApp.currentProCode,
                                                                             data.SourceData).Replace(@"/", @"\").Replace(@"/\", @"\").Replace(@"\/", @"\").Replace(@"\\", @"\");
                        player = new Player(path, true, data.Type, "Trình phát Media");
                        player.ShowDialog();
                        break;
                    }
                case 2:
                    {
                        string path = string.Format(@"{0}\{1}\{2}",
                                                           CurrentItem.Forder,
                                                           MainApp.currentProCode,
                                                           data.SourceData).Replace(@"/", @"\").Replace(@"/\", @"\").Replace(@"\/", @"\");
                        var adv = new AdditionalContentViewer(path, true, data.Type, "Trình phát Media", CurrentItem.Forder);
                        adv.ShowDialog();
                        break;
                    }

                case 110:
                    {
                        string modeExam = "doexercise";
                        int questionid = -1;
                        int examid = data.Id;
                        string dataPath = quizManager.getDbname();
                        // The 0-based index of the shown page; a 1-based currentPageView of 12
                        // gives 11.
                        int page = currentPageView - 1;
                        string exerciseUrl = CustomEntity.Common.FOLDER_QUIZ_CACHE
                                                                   + "\\www"
                                                                   + "\\startexercise.html?"
                                                                   + "modeExam="
                                                                   + modeExam
                                                                   + "&questionId="
                                                                   + questionid.ToString()
                                                                   + "&examId="
                                                                   + examid.ToString()
                                                                   + "&dataPath="
                                                                   + dataPath
                                                                   + "&bookname="
                                                                   + MainApp.currentProCode
                                                                   + "&page="
                                                                   + page.ToString()
                                                                   + "#questionintro";
                        var browserForm = new BrowserForm(exerciseUrl);
                        browserForm.ShowDialog();
                        break;
                    }
                default:
                    {
                        string path = string.Format(@"{0}\{1}\{2}",
                                                            CurrentItem.Forder,
                                                            MainApp.currentProCode,
                                                            data.SourceData).Replace(@"/", @"\").Replace(@"/\", @"\").Replace(@"\/", @"\");
                        var adv = new AdditionalContentViewer(path, true, data.Type, "Trình phát Media", CurrentItem.Forder);

                        adv.ShowDialog();
                        break;
                    }
            }
        }

        /// <summary>
        /// Does nothing unless a library is selected; otherwise it records this reader in
        /// MainApp.readingBook and redirects to the book list.
        /// </summary>
        private void BtnLibrary_Click(object sender, RoutedEventArgs e)
        {
            if (MainApp.currentLibrary != null)
            {
                MainApp.readingBook = this;
                _mainApp.RedirectToListBook();
                MainApp.readingBook = this;
            }
        }

        private void BtnMore_Click(object sender, RoutedEventArgs e)
        {
            isShowPanelExtendData = !isShowPanelExtendData;
            this.pnExtendData.Visibility = isShowPanelExtendData ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Opens the go-to-page dialog, bounded by the renderer's page count.
        /// </summary>
        private void BtnNextPage_Click(object sender, RoutedEventArgs e)
        {
            ucGotoPage gotoPage = new ucGotoPage(this, pdfrender.PageCount);
            gotoPage.ShowDialog();
        }

        /// <summary>
        /// Arms note placement. The button stays disabled and the cursor shows a hand until the
        /// next press on the page places the note.
        /// </summary>
        private void BtnNote_Click(object sender, RoutedEventArgs e)
        {
            btnNote.IsEnabled = false;
            icoNote.Source = UtilContants.CreateImageSource("pack://application:,,,/images/note_Red.png");
            StartedNote = true;
            this.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Jumps to the item's page and plays its media. Forder and the code are joined with no
        /// separator, and any exception ends the handler silently.
        /// </summary>
        private void btnVideo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (((FrameworkElement)sender).DataContext is CustomEntity.AdditionalJsonTypes.AdditionalContent)
                {
                    var data = (CustomEntity.AdditionalJsonTypes.AdditionalContent)((FrameworkElement)sender).DataContext;
                    GoToPage(data.PageNumber, 0);
                    string path = string.Format(@"{0}{1}\{2}",
                                                         CurrentItem.Forder,
                                                         MainApp.currentProCode,
                                                         data.SourceData).Replace(@"/", @"\").Replace(@"/\", @"\").Replace(@"\/", @"\");
                    player = new Player(path, true, data.Type, "Trình phát Media");
                    player.ShowDialog();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Zoom buttons act only below the upper bound and above the lower bound; ZoomIn and
        /// ZoomOut clamp again themselves.
        /// </summary>
        private void BtnZoomIn_Click(object sender, RoutedEventArgs e)
        {
            if (currentPercent < ZOOM_MAX_LEVEL)
            {
                ZoomIn();
            }
        }

        private void BtnZoomIn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            icoZoomIn.Source = UtilContants.CreateImageSource("pack://application:,,,/images/btnzoomin_Red.png");
        }

        private void BtnZoomIn_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            icoZoomIn.Source = UtilContants.CreateImageSource("pack://application:,,,/images/btnzoomin.png");
        }

        private void BtnZoomOut_Click(object sender, RoutedEventArgs e)
        {
            if (currentPercent > ZOOM_MIN_LEVEL)
            {
                ZoomOut();
            }
        }

        private void BtnZoomOut_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            icoZoomout.Source = UtilContants.CreateImageSource("pack://application:,,,/images/btnzoomout_Red.png");
        }

        private void BtnZoomOut_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            icoZoomout.Source = UtilContants.CreateImageSource("pack://application:,,,/images/btnzoomout.png");
        }

        /// <summary>
        /// Build viewmodel for left side databinding
        /// </summary>
        /// <returns></returns>
        private List<ViewModelAdditional> BuildDatasourceForLeftPanel()
        {
            // Contents are sorted into buckets by type: 6 video, 1 image, 5 sound, 2, 3 and 109
            // wiki, 108 app, 110 quiz. Type 4 and any unlisted type are dropped.
            List<CustomEntity.AdditionalJsonTypes.AdditionalContent> ListVideo = new List<CustomEntity.AdditionalJsonTypes.AdditionalContent>();
            List<CustomEntity.AdditionalJsonTypes.AdditionalContent> ListImage = new List<CustomEntity.AdditionalJsonTypes.AdditionalContent>();
            List<CustomEntity.AdditionalJsonTypes.AdditionalContent> ListSound = new List<CustomEntity.AdditionalJsonTypes.AdditionalContent>();
            List<CustomEntity.AdditionalJsonTypes.AdditionalContent> ListApp = new List<CustomEntity.AdditionalJsonTypes.AdditionalContent>();
            List<CustomEntity.AdditionalJsonTypes.AdditionalContent> ListWiki = new List<CustomEntity.AdditionalJsonTypes.AdditionalContent>();
            List<CustomEntity.AdditionalJsonTypes.AdditionalContent> ListQuiz = new List<CustomEntity.AdditionalJsonTypes.AdditionalContent>();
            List<ViewModelAdditional> ListOutput = new List<ViewModelAdditional>();
            // Highest page number seen; the loop below runs from page 0 up to it.
            int maxPage = 0;
            for (int i = 0; i < listAddtional.Count(); i++)
            {
                var item = listAddtional[i];
                if (Convert.ToInt32(item.PageNumber) > maxPage)
                {
                    maxPage = Convert.ToInt32(item.PageNumber);
                }
                for (int j = 0; j < item.AdditionalContent.Count(); j++)
                {
                    var cont = item.AdditionalContent[j];
                    // The group's page is stamped onto every content item, so handlers can call
                    // GoToPage(data.PageNumber) directly.
                    cont.PageNumber = Convert.ToInt32(item.PageNumber);
                    switch (cont.Type)
                    {
                        case 4:
                            continue;

                        case 6:
                            ListVideo.Add(cont);
                            continue;

                        case 1:
                            ListImage.Add(cont);
                            continue;

                        case 5:
                            ListSound.Add(cont);
                            continue;

                        case 3:
                        case 2:
                        case 109:
                            ListWiki.Add(cont);
                            continue;

                        case 108:
                            ListApp.Add(cont);
                            continue;

                        case 110:
                            ListQuiz.Add(cont);
                            continue;
                    }
                }
            }
            // Builds one entry per page that has any content, scanning upward, so the output is
            // sorted by page. Example: content on pages 2 and 5 gives maxPage 5, and the loop over
            // 0..5 emits entries only for 2 and 5. Negative pages are never reached.
            for (int i = 0; i <= maxPage; i++)
            {
                int page = i;
                if (ListVideo.Any(x => x.PageNumber == page) || ListImage.Any(x => x.PageNumber == page) ||
                        ListSound.Any(x => x.PageNumber == page) || ListApp.Any(x => x.PageNumber == page) ||
                          ListWiki.Any(x => x.PageNumber == page) || ListQuiz.Any(x => x.PageNumber == page))
                {
                    ViewModelAdditional data = new ViewModelAdditional();
                    data.PageNumber = page.ToString();
                    var ListSoundPage = ListSound.Where(x => x.PageNumber == page).ToList();
                    var ListVideoPage = ListVideo.Where(x => x.PageNumber == page).ToList();
                    var ListImagePage = ListImage.Where(x => x.PageNumber == page).ToList();
                    var ListAppPage = ListApp.Where(x => x.PageNumber == page).ToList();
                    var ListWikiPage = ListWiki.Where(x => x.PageNumber == page).ToList();
                    var ListExercisePage = ListQuiz.Where(x => x.PageNumber == page).ToList();
                    // Categories with no items on a page stay null, which is why
                    // BindExtendItemToDisplayPanel checks each collection before iterating.
                    if (ListVideoPage != null && ListVideoPage.Count > 0)
                    {
                        ObservableCollection<CustomEntity.AdditionalJsonTypes.AdditionalContent> additionalContents = new ObservableCollection<CustomEntity.AdditionalJsonTypes.AdditionalContent>();
                        ListVideoPage.ForEach(x => additionalContents.Add(x));
                        data.AdditionalContentVideos = additionalContents;
                    }
                    if (ListImagePage != null && ListImagePage.Count > 0)
                    {
                        ObservableCollection<CustomEntity.AdditionalJsonTypes.AdditionalContent> additionalContents = new ObservableCollection<CustomEntity.AdditionalJsonTypes.AdditionalContent>();
                        ListImagePage.ForEach(x => additionalContents.Add(x));
                        data.AdditionalContentImages = additionalContents;
                    }
                    if (ListSoundPage != null && ListSoundPage.Count > 0)
                    {
                        ObservableCollection<CustomEntity.AdditionalJsonTypes.AdditionalContent> additionalContents = new ObservableCollection<CustomEntity.AdditionalJsonTypes.AdditionalContent>();
                        ListSoundPage.ForEach(x => additionalContents.Add(x));
                        data.AdditionalContentSounds = additionalContents;
                    }
                    if (ListAppPage != null && ListAppPage.Count > 0)
                    {
                        ObservableCollection<CustomEntity.AdditionalJsonTypes.AdditionalContent> additionalContents = new ObservableCollection<CustomEntity.AdditionalJsonTypes.AdditionalContent>();
                        ListAppPage.ForEach(x => additionalContents.Add(x));
                        data.AdditionalContentApps = additionalContents;
                    }
                    if (ListWikiPage != null && ListWikiPage.Count > 0)
                    {
                        ObservableCollection<CustomEntity.AdditionalJsonTypes.AdditionalContent> additionalContents = new ObservableCollection<CustomEntity.AdditionalJsonTypes.AdditionalContent>();
                        ListWikiPage.ForEach(x => additionalContents.Add(x));
                        data.AdditionalContentWikis = additionalContents;
                    }
                    if (ListExercisePage != null && ListExercisePage.Count > 0)
                    {
                        ObservableCollection<CustomEntity.AdditionalJsonTypes.AdditionalContent> additionalContents = new ObservableCollection<CustomEntity.AdditionalJsonTypes.AdditionalContent>();
                        ListExercisePage.ForEach(x => additionalContents.Add(x));
                        data.AdditionalContentQuizs = additionalContents;
                    }
                    ListOutput.Add(data);
                }
            }
            return ListOutput;
        }

        /// <summary>
        /// Removes every StackPanel on the page canvas, which covers both clickable regions and
        /// note panels. The panels are collected first so that Children is not changed while it is
        /// being searched.
        /// </summary>
        private void ClearPanelDisplayWrapper()
        {
            var removeStackPanels = UtilContants.GetLogicalChildCollection<StackPanel>(displayBookPanel);
            var elementsCount = removeStackPanels.Count;
            if (elementsCount > 0)
            {
                for (int i = 0; i < elementsCount; i++)
                {
                    displayBookPanel.Children.Remove(removeStackPanels[i]);
                }
            }
            GC.Collect();
        }

        /// <summary>
        /// Same as ClearPanelDisplayWrapper, but for Button children, which removes the
        /// extra-content icon buttons.
        /// </summary>
        private void ClearButtonDisplayWrapper()
        {
            var removeButton = UtilContants.GetLogicalChildCollection<Button>(displayBookPanel);
            var elementsCount = removeButton.Count;
            if (elementsCount > 0)
            {
                for (int i = 0; i < elementsCount; i++)
                {
                    displayBookPanel.Children.Remove(removeButton[i]);
                }
            }
            GC.Collect();
        }


        /// <summary>
        /// Handles a click on a clickable region. The Id comes from the panel name set in
        /// LoadClickable, so "stack_17" gives 17. An Id missing from listClickableContent leaves
        /// currentContent null, and the switch then throws into the catch, which shows a message
        /// box.
        /// </summary>
        private void ClickableData_MouseDown(object sender, MouseEventArgs e)
        {
            string currentName = ((Panel)sender).Name;
            currentName = currentName.Replace("stack_", "");
            var currentContent = (from p in listClickableContent where p.Id == int.Parse(currentName) select p).FirstOrDefault();
            try
            {

                if (sender is StackPanel)
                {
                    // Restores the previously selected region's brush, then darkens this one by
                    // 30% so the current selection stands out.
                    resetBackgroundColor();
                    // set selected state
                    var curentClicked = (StackPanel)sender;
                    var currentBrushges = (SolidColorBrush)curentClicked.Background;
                    currentBckClickable = currentBrushges;
                    var updatedBackground = Bookworm.Utils.UtilContants.ChangeColorBrightness(currentBrushges.Color, -0.3f);
                    curentClicked.Background = new SolidColorBrush(updatedBackground);
                    currentClickable = curentClicked;
                }

                // task
                string filePath = "";
                switch (currentContent.ClickAbleType)
                {
                    // Type 1 is an internal link: FilePath holds the 1-based target page number.
                    case 1:
                        {
                            int pageNumber = int.Parse(currentContent.FilePath);
                            GoToPage(pageNumber, 0);
                            break;
                        }
                    case 3:
                        {
                            filePath = string.Format(@"{0}\{1}\{2}",
                                               CurrentItem.Forder,
                                               MainApp.currentProCode,
                                               currentContent.FilePath).Replace(@"/", @"\").Replace(@"/\", @"\").Replace(@"\/", @"\");
                            player = new Player(filePath, true, currentContent.ClickAbleType, "Trình phát Media");
                            player.ShowDialog();
                            break;
                        }
                    case 109:
                        {
                            filePath = string.Format(@"{0}\{1}\{2}",
                                               CurrentItem.Forder,
                                               MainApp.currentProCode,
                                               currentContent.FilePath).Replace(@"/", @"\").Replace(@"/\", @"\").Replace(@"\/", @"\");
                            var additionalContentViewer = new ClickContentViewer(filePath, true, currentContent.ClickAbleType, "Chú Thích", CurrentItem.Forder);
                            additionalContentViewer.ShowDialog();
                            break;
                        }
                    // Type 110 passes FilePath unchanged, not a path joined onto the book folder
                    // like types 109 and 6.
                    case 110:
                        {

                            var adv = new ClickContentViewer(currentContent.FilePath, true, currentContent.ClickAbleType, "Chú Thích", CurrentItem.Forder);
                            adv.ShowDialog();
                            break;

                        }
                    case 6:
                        {
                            filePath = string.Format(@"{0}\{1}\{2}",
                                                   CurrentItem.Forder,
                                                   MainApp.currentProCode,
                                                   currentContent.FilePath).Replace(@"/", @"\").Replace(@"/\", @"\").Replace(@"\/", @"\");
                            var additionalContentViewer = new ClickContentViewer(filePath, true, currentContent.ClickAbleType, "Chú Thích", "");
                            additionalContentViewer.ShowDialog();
                            break;
                        }
                    case 2:
                        {
                            // The previous synthesizer is disposed so a new reading does not
                            // overlap one still speaking.
                            if (speaker != null)
                                speaker.Dispose();
                            PlayFileTTS(currentContent.FilePath);
                            break;
                        }
                    case 4:
                        {
                            filePath = string.Format(@"{0}\{1}\{2}",
                                                CurrentItem.Forder,
                                               MainApp.currentProCode,
                                               currentContent.FilePath).Replace(@"/", @"\").Replace(@"/\", @"\").Replace(@"\/", @"\");

                            player = new Player(filePath, true, currentContent.ClickAbleType, "Trình phát Media");
                            player.ShowDialog();
                            break;
                        }
                }
                currentContent = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Có lỗi xảy ra khi đọc media " + ex.Message, "Thông báo");
            }
        }
        /// <summary>
        /// Speaks the given text asynchronously with the first installed voice. With no voices
        /// installed, FirstOrDefault gives null and the call throws, which the caller's catch
        /// reports. The instance is kept so SetImage can pause it when the page changes.
        /// </summary>
        private void PlayFileTTS(string words)
        {
            speaker = new SpeechSynthesizer();
            speaker.SelectVoice(speaker.GetInstalledVoices().FirstOrDefault().VoiceInfo.Name);
            speaker.SpeakAsync(words);
        }

        /// <summary>
        /// Scales the zoom by the work-area height relative to 728, rounded to four decimals
        /// through a string. Example: a work area 1040 high gives 1.4286, so a zoom of 1 becomes
        /// 1.4286.
        /// </summary>
        private void ConfigcurrentPercent()
        {
            var heightRatio = System.Windows.SystemParameters.WorkArea.Height / 728;
            currentPercent = currentPercent * Single.Parse(heightRatio.ToString("0.0000"));
        }

        /// <summary>
        /// Jumps to the item's page before playing its media, so the page matches what is being
        /// played.
        /// </summary>
        private void ContentVideo_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is CustomEntity.AdditionalJsonTypes.AdditionalContent)
            {
                var data = (CustomEntity.AdditionalJsonTypes.AdditionalContent)((FrameworkElement)sender).DataContext;
                GoToPage(data.PageNumber, 0);
                string path = string.Format(@"{0}\{1}\{2}",
                                                        CurrentItem.Forder,
                                                       MainApp.currentProCode,
                                                       data.SourceData).Replace(@"/", @"\").Replace(@"/\", @"\").Replace(@"\/", @"\");
                player = new Player(path, true, data.Type, "Trình phát Media");
                player.ShowDialog();
            }
        }

        #region Note

        /// <summary>
        /// Deletes the note from the database, drops it from listNote and removes its canvas panel,
        /// which it finds by the name "pnl_" + id. If several children match, the last one found is
        /// removed.
        /// </summary>
        public void DeleteNote(long noteID)
        {
            MainApp.dBSqlite.DeleteNote(noteID);
            UIElement currentElement = null;
            foreach (var item in displayBookPanel.Children)
            {
                if (((FrameworkElement)item).Name.Equals("pnl_" + noteID))
                {
                    currentElement = (UIElement)item;
                }
            }
            listNote.Remove(listNote.FirstOrDefault(x => x.ID == noteID));
            displayBookPanel.Children.Remove(currentElement);
        }

        /// <summary>
        /// With note placement armed, the press position relative to the canvas becomes the
        /// location of a new note. The dialog gets empty text, id 0 and mode 1. Placement is
        /// disarmed after the dialog closes, whatever its outcome.
        /// </summary>
        private void DisplayBookPanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (StartedNote)
            {
                //Add Note
                Mouse.Capture(this);
                System.Windows.Point Location = Mouse.GetPosition(displayBookPanel);
                Mouse.Capture(null);
                var popup = new ucAddNote(this, Location, string.Empty, 0, 1);
                popup.ShowDialog();
                StartedNote = false;
                btnNote.IsEnabled = true;
                this.Cursor = Cursors.Arrow;
                icoNote.Source = UtilContants.CreateImageSource("pack://application:,,,/images/note.png");
            }
        }

        /// <summary>
        /// GetFile touches WPF elements throughout, so it runs through the dispatcher. The Task.Run
        /// wrapper makes this method return to its caller before the file is opened.
        /// </summary>
        public async void loadBookReader()
        {
            await Task.Run(() =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    bool flgOpenFile = GetFile();
                    if (!flgOpenFile)
                    {
                        MessageBox.Show("Đã có lỗi xảy ra trong quá trình đọc sách");
                    }
                });
            });
        }

        /// <summary>
        /// Opens &lt;Forder&gt;&lt;code&gt;.pdf, for example "C:\Books\" + "B1" + ".pdf". A missing
        /// file shows a message box and returns false, and any exception from Open also yields
        /// false.
        /// </summary>
        public bool GetFile()
        {
            bool flgResult;
            string fileNamePath = CurrentItem.Forder + MainApp.currentProCode + ".pdf";
           
            rootFolderData = CurrentItem.Forder;
            if (!string.IsNullOrEmpty(fileNamePath) && System.IO.File.Exists(fileNamePath))
            {
                try
                {
                    flgResult = Open(fileNamePath);
                }
                catch
                {
                    flgResult = false;
                }
            }
            else
            {
                MessageBox.Show(Application.Current.MainWindow, "Không tìm thấy file.", "Thông báo");
                flgResult = false;
            }

            return flgResult;
        }

        /// <summary>
        /// The order matters. The current page's strokes are saved before GotoNextPage changes
        /// currentPageView, because the stroke file name uses that page number. After that the
        /// notes, highlights, icon buttons, bookmark state and clickable regions of the new page
        /// are loaded.
        /// </summary>
        private void GoNext()
        {
            SaveHighlight();
            GotoNextPage();
            LoadNoteData(currentPageView.ToString());
            loadHighlight();
            BindExtendItemToDisplayPanel(lvDataBinding.ItemsSource);
            var bookMark = MainApp.dBSqlite.GetBookMarkByPageNumber(MainApp.currentProCode, currentPageView);
            if (bookMark.BookMarkID <= 0)
            {
                imgBookMark.Source = UtilContants.CreateImageSource("pack://application:,,,/images/bookmark.png");
            }
            else
            {
                imgBookMark.Source = UtilContants.CreateImageSource("pack://application:,,,/images/btnbookMarkred.png");
            }
            // A BookMarkID of 0 or less means the page has no bookmark, so the next bookmark click
            // will insert one.
            flgAddBookMark = bookMark.BookMarkID <= 0;
            LoadDuLieuMoRong();
        }

        /// <summary>
        /// Mirror of GoNext for the previous page, with the same order: save the strokes, move,
        /// reload the overlays, refresh the bookmark.
        /// </summary>
        private void goPrevious()
        {
            scvReader.ScrollToTop();
            SaveHighlight();
            GotoPreviousPage();
            LoadNoteData(currentPageView.ToString());
            loadHighlight();
            BindExtendItemToDisplayPanel(lvDataBinding.ItemsSource);
            var bookMark = MainApp.dBSqlite.GetBookMarkByPageNumber(MainApp.currentProCode, currentPageView);
            if (bookMark.BookMarkID <= 0)
            {
                imgBookMark.Source = UtilContants.CreateImageSource("pack://application:,,,/images/bookmark.png");
            }
            else
            {
                imgBookMark.Source = UtilContants.CreateImageSource("pack://application:,,,/images/btnbookMarkred.png");
            }
            flgAddBookMark = bookMark.BookMarkID <= 0;
            LoadDuLieuMoRong();
        }
        /// <summary>
        /// Renders the first page and loads its strokes, but does not save the leaving page or
        /// reload notes and buttons.
        /// </summary>
        public void GotoFirstPage()
        {
            if (pdfrender != null)
            {
                pdfrender.GotoFirstPage();
                SetImage();
                loadHighlight();
            }
        }

        /// <summary>
        /// Clears the strokes and StackPanels of the old page before the renderer advances. Then it
        /// renders, and moves the page box and slider to the new currentPageView set by SetImage.
        /// </summary>
        public void GotoNextPage()
        {
            if (pdfrender != null)
            {
                scvReader.ScrollToTop();
                inkHighlight.Strokes.Clear();
                ClearPanelDisplayWrapper();
                pdfrender.GotoNextPage();
                // A newly selected page renders at base scale, so the stored zoom is applied again
                // whenever it is not 1.
                if (currentPercent != 1)
                {
                    pdfrender.ScalePage(currentPercent);
                }
                SetImage();
                GC.Collect();
                txtPageSeek.Text = currentPageView.ToString();
                sldPageSeek.Value = Convert.ToDouble(currentPageView.ToString());
            }
        }

        /// <summary>
        /// pageNum is 1-based and the renderer index 0-based, so page 12 selects index 11. With k
        /// of 0 (user navigation), the strokes of the page being left are saved first, unless the
        /// page is unchanged. A nonzero k, as Open uses, skips the save, because the canvas then
        /// holds strokes that do not belong to the file being opened.
        /// </summary>
        public void GoToPage(int pageNum, int k = 0)
        {
            if (pdfrender != null)
            {
                scvReader.ScrollToTop();
                if (k == 0 && pageNum != currentPageView)
                    SaveHighlight();
                inkHighlight.Strokes.Clear();
                pdfrender.SetCurrentPage(pageNum - 1);
                // The scale is always reapplied here, even at 1.
                pdfrender.ScalePage(currentPercent);
                if (k == 0)
                {
                    SetImage();
                }
                else
                {
                    SetImage(k);
                }
                // Runs after rendering, so the old page's notes and regions are gone before the
                // new page's notes are added.
                ClearPanelDisplayWrapper();
                LoadNoteData(pageNum.ToString());
                loadHighlight();
                BindExtendItemToDisplayPanel(lvDataBinding.ItemsSource);
                txtPageSeek.Text = currentPageView.ToString();
                // The bookmark lookup and the note query use the requested pageNum, not the value
                // SetImage derived.
                var bookMark = MainApp.dBSqlite.GetBookMarkByPageNumber(MainApp.currentProCode, pageNum);
                if (bookMark.BookMarkID <= 0)
                {
                    imgBookMark.Source = UtilContants.CreateImageSource("pack://application:,,,/images/bookmark.png");
                }
                else
                {
                    imgBookMark.Source = UtilContants.CreateImageSource("pack://application:,,,/images/btnbookMarkred.png");
                }
                flgAddBookMark = bookMark.BookMarkID <= 0;
                LoadDuLieuMoRong();
            }
        }

        /// <summary>
        /// Mirror of GotoNextPage: clear the overlays, step back, reapply the zoom, render, then
        /// update the page box and slider.
        /// </summary>
        public void GotoPreviousPage()
        {
            if (pdfrender != null)
            {
                inkHighlight.Strokes.Clear();
                ClearPanelDisplayWrapper();
                pdfrender.GotoPreviousPage();
                if (currentPercent != 1)
                {
                    pdfrender.ScalePage(currentPercent);
                }
                SetImage();
                GC.Collect();
                txtPageSeek.Text = currentPageView.ToString();
                sldPageSeek.Value = Convert.ToDouble(currentPageView.ToString());
            }
        }

        private void ImNext_Click(object sender, RoutedEventArgs e)
        {
            GoNext();
        }

        private void ImPrevious_Click(object sender, RoutedEventArgs e)
        {
            goPrevious();
        }

        /// <summary>
        /// Sets up the page box and slider for the opened document: the maximum is the page count
        /// and the value is the 1-based current page.
        /// </summary>
        private void InitialPageSeek()
        {
            long pageCount = pdfrender.PageCount;
            txtPageCount.Text = pageCount.ToString();
            sldPageSeek.Maximum = double.Parse(pageCount.ToString());
            sldPageSeek.Value = currentPageView;
            txtPageSeek.Text = currentPageView.ToString();
        }

        /// <summary>
        /// Turns each quiz into its own extra-content group holding one type-110 item. The
        /// Hashtable keys are 0-based pages and each value is an ArrayList of Quiz. Example: key 4
        /// with two quizzes adds two groups, both with PageNumber "5". quizManager must already
        /// exist, which Open guarantees before BindDataToQuizPanel runs.
        /// </summary>
        private void LoadAllQuiz()
        {
            Hashtable exs = quizManager.getExercise();
            foreach (object page in exs.Keys)
            {
                foreach (Quiz qz in (ArrayList)exs[page])
                {
                    CustomEntity.AdditionalJsonTypes.ListAdditional listadd = new CustomEntity.AdditionalJsonTypes.ListAdditional();
                    listadd.PageNumber = ((Int32.Parse(page.ToString())) + 1).ToString();
                    listadd.Id = qz.ExamId;
                    CustomEntity.AdditionalJsonTypes.AdditionalContent content = new CustomEntity.AdditionalJsonTypes.AdditionalContent();
                    content.Title = qz.Title;
                    content.Type = 110;
                    content.ShortDescription = "Bài tập";
                    content.Id = qz.ExamId;
                    listadd.AdditionalContent = new CustomEntity.AdditionalJsonTypes.AdditionalContent[] { content };
                    listadd.Exercise = content.Title;
                    listAddtional.Add(listadd);
                }
            }
        }

        /// <summary>
        /// Draws the current page's clickable regions from clickable.txt. The text is rewritten
        /// into an array using the same split scheme as BindDataToQuizPanel, so the same boundary
        /// assumptions hold. Each region is a 0.3-opacity StackPanel named "stack_" + Id, coloured
        /// by type; type 5 gets no background.
        /// </summary>
        public void LoadClickable()
        {
            var filePath = (CurrentItem.Forder + "\\" + MainApp.currentProCode + "_json" + "\\" + "clickable.txt").Replace(@"/\", @"\").Replace(@"\/", @"\");
            if (!System.IO.File.Exists(filePath))
            {
                return;
            }
            string txtJson = System.IO.File.ReadAllText(filePath);
            if (txtJson.Equals("[]") || txtJson.Equals("{}"))
            {
                return;
            }
            var split = txtJson.Split(new string[] { ":[{", "}]," }, StringSplitOptions.RemoveEmptyEntries);
            var jsonStringData = string.Empty;
            jsonStringData = "{\"ListClickable\":[";
            for (int i = 0; i < split.Length; i++)
            {
                if (i == 0)
                {
                    jsonStringData += "{" + @"""PageNumber"":" + split[i].Substring(1, split[i].Length - 1);
                    continue;
                }
                else if (i % 2 == 0)
                {
                    jsonStringData += "}]},{" + @"""PageNumber"":" + split[i];
                    continue;
                }
                jsonStringData += @", ""ClickableContent"":[{" + split[i];
            }
            jsonStringData += "]}";
            var objClickable = JsonConvert.DeserializeObject<Clickable>(jsonStringData);
            // Horizontal offset that centres the page inside the canvas: a canvas 1000 wide with a
            // bitmap 800 wide gives 100. SetImage sizes the canvas to the bitmap, so after a
            // render the offset is 0.
            double midDistance = (displayBookPanel.Width - pdfrender.CurrentPageBitmap.Width) / 2;
            this.listClickable = objClickable.ListClickable.OrderBy(p => p.PageNumber).ToList();
            int count = listClickable.Count();
            int contentCounters = 0;
            for (int i = 0; i < count; i++)
            {
                // if page number is matching
                if ((currentPageView - 1) == int.Parse(listClickable[i].PageNumber))
                {
                    contentCounters = listClickable[i].ClickableContent.Count();
                    for (int j = 0; j < contentCounters; j++)
                    {
                        var data = listClickable[i].ClickableContent[j];
                        var divWrap = new StackPanel();
                        divWrap.Opacity = 0.3;
                        switch (data.ClickAbleType)
                        {
                            case 1:
                                divWrap.Background = System.Windows.Media.Brushes.Red;
                                break;
                            case 108:
                                divWrap.Background = System.Windows.Media.Brushes.DarkGray;
                                break;
                            case 3:
                                divWrap.Background = System.Windows.Media.Brushes.Blue;
                                break;
                            case 109:
                                divWrap.Background = System.Windows.Media.Brushes.Magenta;
                                break;
                            case 110:
                                divWrap.Background = System.Windows.Media.Brushes.Magenta;
                                break;

                            case 6:
                                divWrap.Background = System.Windows.Media.Brushes.Green;
                                break;

                            case 2:
                                divWrap.Background = System.Windows.Media.Brushes.Cyan;
                                break;

                            case 4:
                                divWrap.Background = System.Windows.Media.Brushes.Yellow;
                                break;

                            case 5:
                                break;
                        }
                        divWrap.Name = "stack_" + data.Id;
                        // Region coordinates and sizes go through GetCoordinateInPage with the
                        // rendered bitmap's dimensions, so the regions follow the current zoom.
                        var point = new Point((int)(UtilContants.GetCoordinateInPage(data.X, pdfrender.CurrentPageBitmap.Width) + midDistance), UtilContants.GetCoordinateInPage(data.Y, pdfrender.CurrentPageBitmap.Height));
                        Canvas.SetLeft(divWrap, point.X);
                        Canvas.SetTop(divWrap, point.Y);
                        divWrap.Width = UtilContants.GetCoordinateInPage(data.Width, pdfrender.CurrentPageBitmap.Width);
                        divWrap.Height = UtilContants.GetCoordinateInPage(data.Height, pdfrender.CurrentPageBitmap.Height);
                        divWrap.MouseDown += ClickableData_MouseDown;
                        listClickableContent.Add(data);
                        this.displayBookPanel.Children.Add(divWrap);
                    }
                    break;
                }
            }
            // The flag is set even when no region matched, keeping it in step with the overlay
            // button.
            loaddedClickAble = true;
        }

        /// <summary>
        /// Loads the shown page's strokes from &lt;Forder&gt;&lt;code&gt;\Ink\&lt;page&gt;.ifs. A
        /// missing file, or any read error, leaves the canvas empty.
        /// </summary>
        public void loadHighlight()
        {
            try
            {
                inkHighlight.Strokes.Clear();
                string path = string.Format(@"{0}{1}\{2}\{3}.ifs", this.CurrentItem.Forder, MainApp.currentProCode, "Ink", currentPageView).Replace(@"/\", @"\").Replace(@"\/", @"\");
                if (!System.IO.File.Exists(path))
                {
                    inkHighlight.Strokes.Clear();
                    return;
                }
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    // The file holds a serialized StrokeCollection, read back with the stream
                    // constructor that matches StrokeCollection.Save in SaveHighlight.
                    StrokeCollection strokes = new StrokeCollection(fs);
                    inkHighlight.Strokes = strokes;
                    fs.Close();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Adds a panel for every note on the given page. Existing panels are not removed, so
        /// callers clear the canvas first. When the query returns nothing, listNote keeps its
        /// previous contents.
        /// </summary>
        private void LoadNoteData(string pagenumber)
        {
            var lst = MainApp.dBSqlite.SelectAllNoteByPageNumberAndBookID(pagenumber, MainApp.currentProCode);
            if (lst != null && lst.Count > 0)
            {
                listNote = lst;
                lst.ForEach(x => ShowNote(x));
            }
        }

        private void NotePanel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// A double click opens the edit dialog for the note. The id is cut from the panel name, so
        /// "pnl_42" gives 42, and the note's text, position and mode are read fresh from the
        /// database.
        /// </summary>
        private void NotePanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
            {
                try
                {
                    if (sender is StackPanel)
                    {
                        StackPanel notePanel = ((StackPanel)sender);
                        string name = notePanel.Name;
                        long id = long.Parse(name.Substring(4, name.Length - 4));
                        var note = MainApp.dBSqlite.SelectNoteByID(id);
                        var popup = new ucAddNote(this, new Point(double.Parse(note.X.ToString()), double.Parse(note.Y.ToString())), note.NoteText, note.ID, note.Mode);
                        popup.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    UtilContants.LogError("Reader", ex.Message, false);
                }
            }
        }

        /// <summary>
        /// While the left button is held, the panel follows the pointer, offset by 20 units so the
        /// pointer stays inside the 30-unit icon. Only the canvas position changes here; the
        /// database is written on mouse up.
        /// </summary>
        private void NotePanel_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                try
                {
                    if (sender is StackPanel)
                    {
                        StackPanel notePanel = ((StackPanel)sender);
                        Point currentPoint = e.GetPosition(displayBookPanel);

                        string name = notePanel.Name;
                        long id = long.Parse(name.Substring(4, name.Length - 4));

                        var note = MainApp.dBSqlite.SelectNoteByID(id);
                        double X = currentPoint.X - 20;
                        double Y = currentPoint.Y - 20;
                        Canvas.SetLeft(notePanel, X);
                        Canvas.SetTop(notePanel, Y);
                        _isDraging = true;
                    }
                }
                catch (Exception ex)
                {
                    UtilContants.LogError("Reader", ex.Message, false);
                }
            }
        }

        /// <summary>
        /// Ends a drag. The panel's final position is stored after rounding, so X 123.6 becomes
        /// 124, and only if the note is present in listNote.
        /// </summary>
        private void NotePanel_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_isDraging)
            {
                try
                {
                    if (sender is StackPanel)
                    {
                        StackPanel notePanel = ((StackPanel)sender);
                        Point currentPoint = e.GetPosition(displayBookPanel);

                        string name = notePanel.Name;
                        long NoteId = long.Parse(name.Substring(4, name.Length - 4));

                        var note = MainApp.dBSqlite.SelectNoteByID(NoteId);
                        double X = currentPoint.X - 20;
                        double Y = currentPoint.Y - 20;
                        var updatedItem = listNote.FirstOrDefault(d => d.ID == NoteId);
                        if (updatedItem != null)
                        {
                            updatedItem.X = long.Parse(Math.Round(X).ToString());
                            updatedItem.Y = long.Parse(Math.Round(Y).ToString());
                            MainApp.dBSqlite.UpdateNote(updatedItem);
                        }
                    }
                }
                catch (Exception ex)
                {
                    UtilContants.LogError("Reader", ex.Message, false);
                }
                _isDraging = false;
            }
        }

        /// <summary>
        /// Resets per-book state and creates the quiz manager from
        /// &lt;Forder&gt;\Exer&lt;code&gt;\&lt;code&gt;.qz. It then opens the PDF with a descriptor
        /// built from AppUtils.cal_window_id() and the path, at zero width and screen height.
        /// Returns true only when a .pdf opened; a .doc-like extension just hides the reader and
        /// returns false.
        /// </summary>
        public bool Open(string fileName)
        {
            reset();
            // phần quiz
            quizManager = new QuizManager((CurrentItem.Forder + "\\Exer" + MainApp.currentProCode + "\\" + MainApp.currentProCode + ".qz").Replace(@"/\", @"\").Replace(@"\/", @"\"));
            bool completed = false;
            bool isOpen = false;
            if (System.IO.File.Exists(fileName))
            {
                if (Path.GetExtension(fileName) == ".pdf")
                {

                    this.scvReader.Visibility = Visibility.Visible;
                    try
                    {
                        string formater = string.Format(@"#OCB#{0}#{1}",
                                                            AppUtils.cal_window_id(),
                                                            fileName);
                        
                        
                        var openStatus = pdfrender.OpenFile(formater,
                                                                new System.Drawing.SizeF(0, AreaDisplayHeight));
                        if (openStatus)
                        {
                            // Extra content is bound before navigating, because GoToPage draws the
                            // page's icon buttons from lvDataBinding.ItemsSource.
                            BindDataToQuizPanel();
                            if (ChangeFile)
                            {
                                // SetImage stores the last page as a 0-based index, hence the + 1.
                                // Out-of-range values fall back to page 1. Example: a stored 9 in
                                // a 120-page book opens page 10, while 0 or anything of 120 or
                                // more opens page 1.
                                int lastPageViewed = UtilContants.GetLastViewPage(fileName);
                                if (lastPageViewed <= 0 || lastPageViewed >= pdfrender.PageCount)
                                {
                                    GoToPage(1, 5);
                                }
                                else
                                {
                                    GoToPage(lastPageViewed + 1, 5);
                                }
                            }
                            else
                            {
                                int lastPageViewed = UtilContants.GetLastViewPage(fileName);
                                if (lastPageViewed <= 0 || lastPageViewed >= pdfrender.PageCount)
                                {
                                    GoToPage(1, 5);
                                }
                                else
                                {
                                    GoToPage(lastPageViewed + 1, 5);
                                }
                            }

                            // The ink canvas is sized to match the page image so strokes line up
                            // with the page.
                            inkHighlight.Height = this.imBookPanel.Height;
                            inkHighlight.Width = this.imBookPanel.Width;
                            isOpen = true;
                            InitialPageSeek();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    completed = isOpen;
                }
                else if (Path.GetExtension(fileName).Contains(".doc"))
                {
                    this.scvReader.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                completed = isOpen;
            }
            return completed;
        }

        /// <summary>
        /// Gives the previously selected region its original brush back, then points the fields at
        /// fresh dummies so a second reset has no effect on a real panel.
        /// </summary>
        private void resetBackgroundColor()
        {
            currentClickable.Background = currentBckClickable;
            currentClickable = new StackPanel();
            currentBckClickable = new SolidColorBrush();
        }

        /// <summary>
        /// Writes the strokes of currentPageView to
        /// &lt;Forder&gt;&lt;BookCode&gt;\Ink\&lt;page&gt;.ifs, creating the Ink folder when needed
        /// and replacing any old file. It must run before currentPageView or CurrentItem changes,
        /// or the strokes land under the wrong page or book. An empty canvas still writes a file.
        /// </summary>
        public void SaveHighlight()
        {
            if (!Directory.Exists(CurrentItem.Forder))
            {
                return; // Sách đã trả: thư mục của sách đã bị xóa.
            }
            string folder = string.Format(@"{0}{1}\{2}", CurrentItem.Forder, BookCode, "Ink");
            string file = string.Format(@"{0}{1}\{2}\{3}.ifs", CurrentItem.Forder, BookCode, "Ink", currentPageView);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            if (System.IO.File.Exists(file))
            {
                System.IO.File.Delete(file);
            }
            using (FileStream fs = new FileStream(file, FileMode.Create))
            {
                inkHighlight.Strokes.Save(fs);
                fs.Close();
            }
        }

        /// <summary>
        /// Stores a note for the page recorded in MainApp.lastPageView, which SetImage keeps equal
        /// to currentPageView. An update replaces the list entry and the canvas panel. An insert
        /// takes the database-assigned ID before drawing, so the panel name "pnl_" + ID can find
        /// the note later.
        /// </summary>
        public void SaveNote(Note note, System.Windows.Point point, bool isInsert = true)
        {
            if (!isInsert)
            {
                note.BookID = MainApp.currentProCode;
                note.PageNumber = MainApp.lastPageView.ToString();
                MainApp.dBSqlite.UpdateNote(note);
                listNote.RemoveAll(x => x.ID == note.ID);
                listNote.Add(note);
                UIElement currentElement = null;
                foreach (var item in displayBookPanel.Children)
                {
                    if (((FrameworkElement)item).Name.Equals("pnl_" + note.ID))
                    {
                        currentElement = (UIElement)item;
                    }
                }
                displayBookPanel.Children.Remove(currentElement);
                ShowNote(note);
            }
            else
            {
                note.BookID = MainApp.currentProCode;
                note.PageNumber = MainApp.lastPageView.ToString();
                note.ID = MainApp.dBSqlite.InsertNote(note);
                listNote.Add(note);
                ShowNote(note);
            }
        }

        /// <summary>
        /// Shows the renderer's current bitmap. Speech is stopped, the hidden temp folder is
        /// created if needed and the canvas is sized to the bitmap. Then currentPageView is derived
        /// as CurrentPage + 1, and the 0-based page is remembered under the PDF path. Any exception
        /// leaves the page state unchanged.
        /// </summary>
        private void SetImage(int k = 0, int zoom = 0)
        {
            try
            {
                if (speaker != null)
                    speaker.Pause();
                speaker = null;
                if (!Directory.Exists(CustomEntity.Common.FOLDER_TEMP_READER))
                {
                    Directory.CreateDirectory(CustomEntity.Common.FOLDER_TEMP_READER);
                    AppUtils.setHiddenFolder(CustomEntity.Common.FOLDER_TEMP_READER, true);
                }

                ActualDisplayHeight = pdfrender.CurrentPageBitmap.Height;
                displayBookPanel.Width = pdfrender.CurrentPageBitmap.Width;
                displayBookPanel.Height = ActualDisplayHeight;
                imBookPanel.Source = UtilContants.BitmapToImageSource(pdfrender.CurrentPageBitmap);
                imBookPanel.Stretch = System.Windows.Media.Stretch.Fill;

                GC.Collect();

                totalPage = pdfrender.PageCount;
                currentPageView = pdfrender.CurrentPage + 1;
                MainApp.lastPageView = currentPageView;
                UtilContants.SetLastViewPage(CurrentItem.Forder + MainApp.currentProCode + ".pdf", pdfrender.CurrentPage);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Draws a note as a 0.3-opacity panel named "pnl_" + ID at the note's stored position.
        /// Mode 0 shows a 30×30 comment icon; any other mode shows the note text in a label. The
        /// mouse handlers give every note double-click editing and dragging.
        /// </summary>
        private void ShowNote(Note note)
        {
            StackPanel tempPanel = new StackPanel();
            tempPanel.Opacity = 0.3;
            tempPanel.Background = System.Windows.Media.Brushes.YellowGreen;
            tempPanel.Name = "pnl_" + note.ID;
            if (note.Mode != 0)
            {
                Canvas.SetLeft(tempPanel, double.Parse(note.X.ToString()));
                Canvas.SetTop(tempPanel, double.Parse(note.Y.ToString()));
                Label tempLabel = new Label()
                {
                    Name = "label_" + note.ID,
                    Tag = note.NoteText,
                    Content = note.NoteText
                };
                tempPanel.Children.Add(tempLabel);
                displayBookPanel.Children.Add(tempPanel);
            }
            else
            {
                Canvas.SetLeft(tempPanel, double.Parse(note.X.ToString()));
                Canvas.SetTop(tempPanel, double.Parse(note.Y.ToString()));
                PackIcon iconNote = new PackIcon();
                // The icon is built by parsing XAML with the Material Design namespace; the
                // instance created just above is replaced by the parsed one.
                iconNote = (PackIcon)XamlReader.Parse("<materialDesign:PackIcon xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' xmlns:materialDesign='http://materialdesigninxaml.net/winfx/xaml/themes' Kind='CommentText' />");
                iconNote.Width = 30;
                iconNote.Height = 30;
                tempPanel.Children.Add(iconNote);
                tempPanel.Width = 30;
                tempPanel.Height = 30;
                displayBookPanel.Children.Add(tempPanel);
            }

            tempPanel.PreviewMouseLeftButtonDown += NotePanel_PreviewMouseLeftButtonDown;
            tempPanel.PreviewMouseMove += NotePanel_PreviewMouseMove;
            tempPanel.PreviewMouseUp += NotePanel_PreviewMouseUp;
        }

        /// <summary>
        /// A thumb drag navigates once, when it ends, and clears both slider flags.
        /// </summary>
        private void SldPageSeek_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            int valueSlider = Convert.ToInt32(this.sldPageSeek.Value);
            GoToPage(valueSlider, 0);
            startDragThumb = false;
            startClickSlider = false;
        }

        private void SldPageSeek_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            startDragThumb = true;
        }

        private void SldPageSeek_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            startClickSlider = true;
        }

        /// <summary>
        /// The page box always follows the slider. Navigation happens here only for a click on the
        /// track, never during a thumb drag, which DragCompleted handles. Code that sets the value,
        /// as GotoNextPage does, does not navigate, because startClickSlider is false then.
        /// </summary>
        private void SldPageSeek_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int valueSlider = Convert.ToInt32(this.sldPageSeek.Value);
            txtPageSeek.Text = valueSlider.ToString();
            if (!startDragThumb && startClickSlider)
            {
                GoToPage(valueSlider, 0);
                startClickSlider = false;
            }
        }

        /// <summary>
        /// Plays the item's sound in the media player with type 1 passed in, whatever the item's
        /// own type is. Forder and the code are joined with no separator.
        /// </summary>
        private void SoundContent_OnClick(object sender, MouseButtonEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is CustomEntity.AdditionalJsonTypes.AdditionalContent)
            {
                var data = (CustomEntity.AdditionalJsonTypes.AdditionalContent)((FrameworkElement)sender).DataContext;
                string path = string.Format(@"{0}{1}\{2}",
                                                            CurrentItem.Forder,
                                                           MainApp.currentProCode,
                                                           data.SourceData).Replace(@"/", @"\").Replace(@"/\", @"\").Replace(@"\/", @"\");
                player = new Player(path, true, 1, "Trình phát Media");
                player.ShowDialog();
            }
        }

        /// <summary>
        /// PageUp and PageDown scroll within the page; Left and Right turn pages through goPrevious
        /// and GoNext, including the highlight save.
        /// </summary>
        private void UserControl_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.PageUp:
                    this.scvReader.ScrollToTop();
                    break;

                case Key.PageDown:
                    this.scvReader.ScrollToBottom();
                    break;

                case Key.Left:
                    goPrevious();
                    break;

                case Key.Right:
                    GoNext();
                    break;
            }
        }

        /// <summary>
        /// Clears the region and note panels, then jumps to the group's page, whose PageNumber is
        /// already 1-based.
        /// </summary>
        private void WrapPanel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ClearPanelDisplayWrapper();

            if (((FrameworkElement)sender).DataContext is CustomEntity.AdditionalJsonTypes.ListAdditional)
            {
                var data = (CustomEntity.AdditionalJsonTypes.ListAdditional)((FrameworkElement)sender).DataContext;
                GoToPage(int.Parse(data.PageNumber), 0);
            }
        }

        /// <summary>
        /// Scales the ink canvas by the zoom factor, so strokes drawn at one zoom stay over the
        /// same text at another.
        /// </summary>
        private void ZoomHighlight(double percentWidth, double percentHeight)
        {
            inkHighlight.LayoutTransform = new System.Windows.Media.ScaleTransform(percentWidth, percentHeight, inkHighlight.Width / 2, inkHighlight.Height / 2);
        }

        /// <summary>
        /// Zooming turns the clickable overlay off and resets its icon, because the region
        /// positions were computed for the old page size. Then it steps the zoom up, clamped at the
        /// maximum (1.75 + 0.25 gives 2), renders again, scales the ink and redraws the notes that
        /// the clear removed.
        /// </summary>
        private void ZoomIn()
        {
            icoClickable.Source = UtilContants.CreateImageSource("pack://application:,,,/images/btnClickable.png");
            ClearPanelDisplayWrapper();
            loaddedClickAble = false;
            beforeWidth = this.displayBookPanel.Width;
            beforeHeight = this.displayBookPanel.Height;
            currentPercent = currentPercent + ZOOM_STEP;
            if (currentPercent > ZOOM_MAX_LEVEL)
            {
                currentPercent = ZOOM_MAX_LEVEL;
            }
            pdfrender.ScalePage(currentPercent);
            SetImage(0, zoom: 1);
            ZoomHighlight(currentPercent, currentPercent);
            LoadNoteData(currentPageView.ToString());
        }

        /// <summary>
        /// Mirror of ZoomIn: step down, clamped at the minimum (1 - 0.25 gives 0.75), render, scale
        /// the ink and redraw the notes.
        /// </summary>
        private void ZoomOut()
        {
            icoClickable.Source = UtilContants.CreateImageSource("pack://application:,,,/images/btnClickable.png");
            ClearPanelDisplayWrapper();
            loaddedClickAble = false;
            beforeWidth = this.displayBookPanel.Width;
            beforeHeight = this.displayBookPanel.Height;
            currentPercent = currentPercent - ZOOM_STEP;
            if (currentPercent < ZOOM_MIN_LEVEL)
            {
                currentPercent = ZOOM_MIN_LEVEL;
            }
            pdfrender.ScalePage(currentPercent);
            SetImage(0, zoom: 1);

            ZoomHighlight(currentPercent, currentPercent);
            LoadNoteData(currentPageView.ToString());
        }

        /// <summary>
        /// GET PROPERT DATA BINDING
        /// </summary>

        public System.Windows.Controls.Slider SliderPage { get { return this.sldPageSeek; } }

        #endregion Note

        /// <summary>
        /// The strokes are saved while CurrentItem still points at the old file, because
        /// SaveHighlight builds its path from CurrentItem.Forder. Only then does the selection
        /// switch, and the new file is loaded.
        /// </summary>
        private void SelectFile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ChangeFile = true;
            SaveHighlight();
            ProductPdf selectedFile = (ProductPdf)this.SelectFile.SelectedItem;
            CurrentItem = selectedFile;
            pdfrender.Posittion = selectedFile.FileTitle;
            loadBookReader();
        }
        double beforeWidth, beforeHeight;
    }
}
