namespace RvFamilyPurge.Resource
{
    public static class LangResource
    {
        /// <summary>
        /// The text in the add-in's one language, which is the text itself.
        /// </summary>
        public static string _(string text) => text;
    }
}
