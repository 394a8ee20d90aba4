using xb3040c4bbe38a72e;

namespace x413990df07749ba2
{
    /// <summary>
    /// A data row that tells its view when a property changes.
    /// </summary>
    public abstract class EntityBase : ViewModelBase
    {
    }
}
