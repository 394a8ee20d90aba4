using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using RevitCore;
using RvFamilyPurge;
using RvFamilyPurge.DataModels;
using RvFamilyPurge.ViewModels;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RvFamilyPurge.Tests
{
    /// <summary>
    /// Builds family documents on the Revit stand-in, and App's state as OnStartup and a scan
    /// leave it.
    /// </summary>
    internal static class Families
    {
        public static void StartApp()
        {
            App.Core = new RevitUtilities("RvFamilyPurge", "RvFamilyPurge", new System.Version(1, 0), "", "", "");
            App.Data = new AppData { MainModel = new MainViewModel() };
        }

        /// <summary>
        /// A family document whose own family, named after it, has a category of the given type.
        /// </summary>
        public static Document New(Application app, string name, CategoryType type = CategoryType.Model)
        {
            Document doc = new Document(app, name + ".rfa", true);
            Category category = doc.Add(new Category { Name = name + " category", CategoryType = type });
            doc.OwnerFamily = new Family { Name = name, FamilyCategory = category };
            return doc;
        }

        /// <summary>
        /// An element placed in the document, of the given type.
        /// </summary>
        public static Element Place(Document doc, ElementType type)
        {
            Element element = doc.Add(new Element());
            element.ChangeTypeId(type.Id);
            return element;
        }

        /// <summary>
        /// The family nested into the host, with its own document.
        /// </summary>
        public static Family Nest(Document host, Document nested, bool editable = true)
        {
            return host.Add(new Family { Name = nested.OwnerFamily.Name, FamilyCategory = nested.OwnerFamily.FamilyCategory, FamilyDocument = nested, IsEditable = editable });
        }
    }

    /// <summary>
    /// Line work in a family: a curve draws with a style of one subcategory, whose line pattern
    /// is set, beside a style, a subcategory and a pattern that nothing uses.
    /// </summary>
    internal class LineWork
    {
        public LineWork(Document doc)
        {
            Category category = doc.OwnerFamily.FamilyCategory;
            Category usedSub = doc.Add(new Category { Name = "Used", Parent = category });
            GraphicsStyle usedStyle = doc.Add(new GraphicsStyle { Name = "Used", GraphicsStyleCategory = usedSub });
            LinePatternElement usedPattern = doc.Add(new LinePatternElement());
            usedSub.SetLinePatternId(usedPattern.Id, GraphicsStyleType.Projection);
            doc.Add(new ModelCurve { LineStyle = usedStyle });
            Category unusedSub = doc.Add(new Category { Name = "Unused", Parent = category });
            Used = new Element[] { usedSub, usedStyle, usedPattern };
            Unused = new Element[] { unusedSub, doc.Add(new GraphicsStyle { Name = "Unused", GraphicsStyleCategory = unusedSub }), doc.Add(new LinePatternElement()) };
        }

        public Element[] Used { get; }
        public Element[] Unused { get; }
    }
}
