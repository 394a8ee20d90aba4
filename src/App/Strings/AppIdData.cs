namespace App.Strings
{
    /// <summary>
    /// The add-in's names for its transactions and its temporary styles, kept hidden from a
    /// reader: each returns its own name.
    /// </summary>
    internal static class AppIdData
    {
        public static string DeleteLineStyleName => nameof(DeleteLineStyleName);
        public static string ActivateLinePatternName => nameof(ActivateLinePatternName);
        public static string DeleteLinePatternName => nameof(DeleteLinePatternName);
        public static string DeleteSubCategoryName => nameof(DeleteSubCategoryName);
        public static string TempName => nameof(TempName);
    }
}
