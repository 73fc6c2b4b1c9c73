/*
 * Dialog for adding, editing or deleting one note at a point on a reader page. The caller passes
 * the page point, the existing note text (empty for a new note), the note id and a mode. Saving
 * builds a Note and passes it to the parent reader's SaveNote with a flag that says whether the
 * note is new; deleting calls DeleteNote with the id. Both hide the window instead of closing it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CustomEntity;
using CustomEntity.Model;
using System.Windows.Input;

namespace Bookworm.UserControls.Ereader.Popup
{
    /// <summary>
    /// Interaction logic for ucAddNote.xaml
    /// </summary>
    public partial class ucAddNote : Window
    {
        /// <summary>
        /// Reader that owns the notes; every save and delete is handed to it.
        /// </summary>
        private ucEreader _parent;
        private Point _point = new Point(0.0, 0.0);
        /// <summary>
        /// Original note text; whether it is empty decides between a new note and an update.
        /// </summary>
        private string _note = string.Empty;
        private long _id;

        #region Constructor
        public ucAddNote(ucEreader parent, Point point, string note, long id, long mode = 1)
        {
            _parent = parent;
            _point = point;
            _note = note;
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            // Delete is enabled here only for an existing note, because an empty note has nothing
            // stored to remove.
            if (!string.IsNullOrEmpty(note))
            {
                txtNoteContent.Text = note;
                btnDelete.IsEnabled = true;
            }
            // Only mode 1 checks the box; every other value leaves it unchecked.
            if (mode == 1)
            {
                cbxMode.IsChecked = true;
            }
            else
            {
                cbxMode.IsChecked = false;
            }

            _id = id;
        }
        #endregion
        #region Events

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            ExecAddNote();
        }
        #endregion
        #region Functions
        /// <summary>
        /// Empty text saves nothing but still hides the dialog.
        /// </summary>
        private void ExecAddNote()
        {
            String content = this.txtNoteContent.Text;
            if (!String.IsNullOrEmpty(content))
            {
                Note note = new Note();
                // A new note gets no ID, so the parent must assign one; an edited note keeps _id.
                if (string.IsNullOrEmpty(_note))
                {
                    note.NoteText = content;
                    // The checkbox maps back to mode 1 when checked and 0 otherwise, including
                    // when its state is null.
                    note.Mode = cbxMode.IsChecked.HasValue && cbxMode.IsChecked.Value ? 1 : 0;
                    // The cast truncates the coordinate, so 12.7 is stored as 12.
                    note.X = (long)this._point.X;
                    note.Y = (long)this._point.Y;
                }
                else
                {
                    note.ID = _id;
                    note.NoteText = content;
                    note.Mode = cbxMode.IsChecked.HasValue && cbxMode.IsChecked.Value ? 1 : 0;
                    note.X = (long)this._point.X;
                    note.Y = (long)this._point.Y;
                }
                // The third argument is true only for a new note, matching the branch above.
                _parent.SaveNote(note, this._point, string.IsNullOrEmpty(_note));
            }
            this.Hide();
        }
        #endregion

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            _parent.DeleteNote(_id);
            this.Hide();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // get the main app window
            Window mainWindow = Application.Current.MainWindow;

            //set the child window in the center
            Left = mainWindow.Left + (mainWindow.Width - this.ActualWidth) / 2;
            Top = mainWindow.Top + (mainWindow.Height - this.ActualHeight) / 2;
        }

        /// <summary>
        /// Enter works as Save, so pressing Return in the dialog stores the note at once.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ExecAddNote();
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
