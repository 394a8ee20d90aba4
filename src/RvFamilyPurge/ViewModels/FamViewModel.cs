/*
 * Wraps a list of FamInfo in an observable collection and a sorted default collection view for the
 * family check and selection tab. The constructor sets the collection and up to two ascending sort
 * keys. AllChecked and AllSelected rebuild their contents from the rows' IsChecked and IsSelected
 * flags on every read. AppData reads FamView's sort keys and FamCollection's flags when it saves.
 */
using RvFamilyPurge.DataModels;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using System.Reflection;

namespace RvFamilyPurge.ViewModels
{
    // ViewModel for the Family Check and Selection tab

    [Obfuscation(Exclude = true)]
    public class FamViewModel : ViewModelBase
    {
        // Members

        private ObservableCollection<FamInfo> _famCollection; // ObservableCollection to notify for changes in control
        private ObservableCollection<FamInfo> _allChecked;
        private ObservableCollection<FamInfo> _allSelected;
        private FamInfo _selectedFam;
        private ICollectionView _famView;

        // Properties

        public ObservableCollection<FamInfo> FamCollection
        {
            get => _famCollection;
            set
            {
                if (value != _famCollection)
                {
                    _famCollection = value;
                    OnPropertyChanged(nameof(FamCollection));
                }
            }
        }

        public ObservableCollection<FamInfo> AllChecked
        {
            // Each read builds a new collection of the rows whose IsChecked is true, so it follows
            // the current flags; FamCollection must be set or the loop throws.
            get => GetCheckedFams();
            set
            {
                if (value != _allChecked)
                {
                    _allChecked = value;
                    OnPropertyChanged(nameof(AllChecked));
                }
            }
        }

        public ObservableCollection<FamInfo> AllSelected
        {
            // Same as AllChecked, but filters on IsSelected.
            get => GetSelectedFams();
            set
            {
                if (value != _allSelected)
                {
                    _allSelected = value;
                    OnPropertyChanged(nameof(AllSelected));
                }
            }
        }

        public FamInfo SelectedFam
        {
            get => _selectedFam;
            // Raises a notification on every assignment, even of the same item.
            set 
            {
                _selectedFam = value;
                OnPropertyChanged(nameof(SelectedFam));
            } 
        }

        public ICollectionView FamView { get => _famView; }

        // Constructors

        public FamViewModel() { }

        public FamViewModel(List<FamInfo> data, string sortProp1, string sortProp2)
        {
            FamCollection = new ObservableCollection<FamInfo>(data);
            // GetDefaultView returns the view that WPF controls bound to FamCollection use, so
            // sorting here orders the displayed list.
            _famView = CollectionViewSource.GetDefaultView(FamCollection);
            // Keys apply in the order added. With CatName then Name, rows sort by category and
            // ties by family name. A null key is skipped.
            if (sortProp1 != null)
                _famView.SortDescriptions.Add(new SortDescription(sortProp1, ListSortDirection.Ascending));
            if (sortProp2 != null)
                _famView.SortDescriptions.Add(new SortDescription(sortProp2, ListSortDirection.Ascending));
        }

        // Methods

        // Get all checked fams
        private ObservableCollection<FamInfo> GetCheckedFams()
        {
            ObservableCollection<FamInfo> ret = new ObservableCollection<FamInfo>();
            foreach (FamInfo fam in FamCollection)
            {
                if (fam.IsChecked)
                {
                    ret.Add(fam);
                }
            }
            return ret;
        }

        // Get all selected fams
        private ObservableCollection<FamInfo> GetSelectedFams()
        {
            ObservableCollection<FamInfo> ret = new ObservableCollection<FamInfo>();
            foreach (FamInfo fam in FamCollection)
            {
                if (fam.IsSelected)
                {
                    ret.Add(fam);
                }
            }
            return ret;
        }
    }
}
