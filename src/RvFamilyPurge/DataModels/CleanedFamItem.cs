/*
 * Marks a family, by its file-name-safe name, as cleaned in one document.
 */
using System.Reflection;

namespace RvFamilyPurge.DataModels
{
    [Obfuscation(Exclude = true)]
    public class CleanedFamItem
    {
        public string DocKey { get; set; }
        public string LegalName { get; set; }
    }
}
