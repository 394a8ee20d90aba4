using RvFamilyPurge.ViewModels;

namespace RvFamilyPurge.DataModels
{
    /// <summary>
    /// A data row that tells its view when a property changes.
    /// </summary>
    public abstract class EntityBase : ViewModelBase
    {
    }
}
