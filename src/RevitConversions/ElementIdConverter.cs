using Autodesk.Revit.DB;

namespace RevitConversions
{
    public static class ElementIdConverter
    {
        /// <summary>
        /// The id as an int, as the family rows and the purge's used-id lists keep it.
        /// </summary>
        public static int GetId(this ElementId id) => (int)id.Value;
    }
}
