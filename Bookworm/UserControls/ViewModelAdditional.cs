/*
 * Groups an ID, a page number stored as text, and six separate collections of AdditionalContent
 * items into a single object with public settable properties.
 */
using System.Collections.ObjectModel;
using static CustomEntity.AdditionalJsonTypes;

namespace Bookworm.UserControls
{
    class ViewModelAdditional
    {
        #region Properties and fields
        public int ID { get; set; }
        /// <summary>
        /// Kept as a string, so the page number is stored as-is and no numeric check is made here.
        /// </summary>
        public string PageNumber { get; set; }
        /// <summary>
        /// ObservableCollection reports items being added or removed, but assigning a new
        /// collection raises no notice because this class does not implement
        /// INotifyPropertyChanged.
        /// </summary>
        public ObservableCollection<AdditionalContent> AdditionalContentVideos { get; set; }

       
        public ObservableCollection<AdditionalContent> AdditionalContentImages { get; set; }

       
        public ObservableCollection<AdditionalContent> AdditionalContentSounds { get; set; }

        public ObservableCollection<AdditionalContent> AdditionalContentWikis { get; set; }

        public ObservableCollection<AdditionalContent> AdditionalContentQuizs { get; set; }
        public ObservableCollection<AdditionalContent> AdditionalContentApps { get; set; }
        #endregion
    }
}
