/*
 * Holds the user's purge options: folders to purge, backup and subfolder handling, warning and
 * error dismissal, which extra purges to run, and the active tab. Every option except the tab
 * index raises a change notification when set. It is serialized as part of AppData, with the
 * command and the utilities reference left out of the XML.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Input;
using System.Xml.Serialization;
using RevitCore;
namespace RvFamilyPurge.ViewModels
{
    // ViewModel for main settings

    [Obfuscation(Exclude = true)]
    public class MainViewModel : ViewModelBase
    {
        // Backing fields

        private bool _dismissWarnings;
        private bool _dismissErrors;
        private ObservableCollection<string> _foldersToPurge;
        private bool _skipBackups;
        private bool _purgeSubfolders;
        private bool _purgeLineStyles;
        private bool _purgeLinePatterns;
        private bool _purgeSubCategories;
        private int _activeTabIndex;

        // Properties

        public bool DismissWarnings 
        { 
            get => _dismissWarnings;
            set
            {
                _dismissWarnings = value;
                OnPropertyChanged(nameof(DismissWarnings));
            }
        }

        public bool DismissErrors
        {
            get => _dismissErrors;
            set
            {
                _dismissErrors = value;
                OnPropertyChanged(nameof(DismissErrors));
            }
        }

        public ObservableCollection<string> FoldersToPurge 
        { 
            get => _foldersToPurge;
            set
            {
                _foldersToPurge = value;
                OnPropertyChanged(nameof(FoldersToPurge));
            }
        }

        public bool SkipBackups 
        { 
            get => _skipBackups;
            set
            {
                _skipBackups = value;
                OnPropertyChanged(nameof(SkipBackups));
            }
        }

        public bool PurgeSubfolders 
        { 
            get => _purgeSubfolders;
            set
            {
                _purgeSubfolders = value;
                OnPropertyChanged(nameof(PurgeSubfolders));
            }
        }

        public bool PurgeLineStyles
        {
            get => _purgeLineStyles;
            set
            {
                _purgeLineStyles = value;
                OnPropertyChanged(nameof(PurgeLineStyles));
            }
        }

        public bool PurgeLinePatterns
        {
            get => _purgeLinePatterns;
            set
            {
                _purgeLinePatterns = value;
                OnPropertyChanged(nameof(PurgeLinePatterns));
            }
        }

        public bool PurgeSubCategories
        {
            get => _purgeSubCategories;
            set
            {
                _purgeSubCategories = value;
                OnPropertyChanged(nameof(PurgeSubCategories));
            }
        }

        public int ActiveTabIndex
        {
            get => _activeTabIndex;
            // Setting the tab index raises no notification, so changes made in code are not pushed
            // to bound controls.
            set { _activeTabIndex = value; }
        }

        /// <summary>
        /// The command is not written to the file; the constructor rebuilds it when the settings
        /// are loaded.
        /// </summary>
        [XmlIgnore]
        public ICommand DeleteCommand { get; set; }

        /// <summary>
        /// Defaults to the shared App.Core instance and is kept out of the settings file.
        /// </summary>
        [XmlIgnore]
        public RevitUtilities RvbUtils { get; set; } = App.Core;

        // Constructors

        public MainViewModel()
        {
            // XmlSerializer runs this constructor first, so values found in a file replace these
            // defaults and missing ones keep them.
            SkipBackups = true;
            PurgeSubfolders = true;
            DismissWarnings = true;
            DismissErrors = false;
            PurgeLineStyles = false;
            PurgeLinePatterns = false;
            PurgeSubCategories = false;
            FoldersToPurge = new ObservableCollection<string>();
            // Delete runs for any parameter, since the can-execute check always returns true.
            DeleteCommand = new RelayCommand((o) => Delete(o), (o) => true);
        }

        // Methods

        private void Delete(object parameter)
        {
            // The command parameter is a folder path; a non-string gives null, and a folder not in
            // the list leaves the list unchanged.
            string folder = parameter as string;
            if (FoldersToPurge.Contains(folder))
            {
                FoldersToPurge.Remove(folder);
            }
        }
    }
}
