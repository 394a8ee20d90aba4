/*
 * Presents the families listed as corrupt in an observable collection, with a default view sorted
 * by category name and then family name.
 */
using RvFamilyPurge.DataModels;
using System.Collections.ObjectModel;
using System.ComponentModel;

using System.Reflection;
using System.Windows.Data;


namespace RvFamilyPurge.ViewModels
{
    [Obfuscation(Exclude = true)]
    public class ResultViewModel : ViewModelBase
    {
        private ObservableCollection<FamInfo> _corruptFamCollection;
        private ICollectionView _corruptFamView;
        public ObservableCollection<FamInfo> CorruptFamCollection
        {
            get => _corruptFamCollection;
            set
            {
                if (value != _corruptFamCollection)
                {
                    _corruptFamCollection = value;
                    OnPropertyChanged(nameof(CorruptFamCollection));
                }
            }
        }
        public ICollectionView CorruptFamView { get => _corruptFamView; }

        public ResultViewModel() { }
        public ResultViewModel(System.Collections.Generic.List<FamInfo> corruptFams)
        {
            // A null list becomes an empty one, so the view and its bindings always get a
            // collection.
            _corruptFamCollection = new ObservableCollection<FamInfo>(corruptFams ?? new System.Collections.Generic.List<FamInfo>());
            // The field already holds this value, so the setter raises no notification here.
            CorruptFamCollection = _corruptFamCollection;
            _corruptFamView =  CollectionViewSource.GetDefaultView(_corruptFamCollection);
            // Sorting matches the family list's default order.
            if (_corruptFamView != null)
            {
                _corruptFamView.SortDescriptions.Add(new SortDescription(nameof(FamInfo.CatName), ListSortDirection.Ascending));
                _corruptFamView.SortDescriptions.Add(new SortDescription(nameof(FamInfo.Name), ListSortDirection.Ascending));
            }


        }
    }
}
