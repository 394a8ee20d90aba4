/*
 * One family row: its name, document key, category name, id and cleaned flag, plus check and
 * selection flags that raise change notifications.
 */
using System.Reflection;

namespace RvFamilyPurge.DataModels
{
    [Obfuscation(Exclude = true)]
    public class FamInfo : EntityBase
    {
        public string Name { get; set; }
        public string DocKey { get; set; }
        public string CatName { get; set; }
        public int IdInt { get; set; }
        public bool Cleaned { get; set; }

        private bool _isChecked;
        public bool IsChecked 
        { 
            get => _isChecked;
            set
            {
                // Notifies only on a real change, so assigning the current value raises no event.
                if (value != _isChecked)
                {
                    _isChecked = value;
                    OnPropertyChanged(nameof(IsChecked));
                }
            }
        }

        private bool _isSelected;
        public bool IsSelected 
        { 
            get => _isSelected;
            set
            {
                // The same rule holds here: no event when the value is unchanged.
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }
    }
}
