/*
 * Checks the document purge extensions on small family documents built by Families and LineWork,
 * using IsValidObject after each purge to tell which elements were kept and which were deleted.
 * xUnit creates a new instance for every test, so the constructor gives each test fresh App.Core
 * and App.Data before a new Chair family is built.
 */
using App.Strings;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using RvFamilyPurge.CleanupExtensions;
using Xunit;

namespace RvFamilyPurge.Tests
{
    public class DocumentCleanupExtensionsTests
    {
        public DocumentCleanupExtensionsTests() => Families.StartApp();

        [Fact]
        public void PatternsOfACategoryOrATypeParameterStay()
        {
            Document doc = Families.New(new Application(), "Chair");
            LinePatternElement ofCategory = doc.Add(new LinePatternElement());
            LinePatternElement ofParameter = doc.Add(new LinePatternElement());
            LinePatternElement unused = doc.Add(new LinePatternElement());
            // The first pattern is referenced only through the family category's cut pattern, and
            // the second only through an ElementId parameter on a family type. The third has no
            // reference at all, so it is the only one expected to go.
            doc.OwnerFamily.FamilyCategory.SetLinePatternId(ofCategory.Id, GraphicsStyleType.Cut);
            doc.Add(new FamilySymbol()).Parameters.Add(new Parameter(StorageType.ElementId, ofParameter.Id));

            doc.PurgeUnusedLinePatterns();

            Assert.True(ofCategory.IsValidObject && ofParameter.IsValidObject);
            Assert.False(unused.IsValidObject);
        }

        [Fact]
        public void StylesThatNoCurveDrawsWithGoExceptTemporaryOnes()
        {
            Document doc = Families.New(new Application(), "Chair");
            LineWork lines = new LineWork(doc);
            // A name that starts with AppIdData.TempName marks the style as temporary, and it is
            // expected to stay even though no curve draws with it.
            GraphicsStyle temporary = doc.Add(new GraphicsStyle { Name = AppIdData.TempName + "1" });

            doc.PurgeUnusedLineStyles();

            // In LineWork's arrays, index 1 is the graphics style, after the subcategory at 0 and
            // before the pattern at 2.
            Assert.True(lines.Used[1].IsValidObject && temporary.IsValidObject);
            Assert.False(lines.Unused[1].IsValidObject);
        }

        [Fact]
        public void WithoutCurvesATemporaryCurveOnTheFirstLevelListsTheStyles()
        {
            Document doc = Families.New(new Application(), "Chair");
            GraphicsStyle style = doc.Add(new GraphicsStyle { Name = "Thin" });

            // With no level in the document, even a style with no curves is expected to survive
            // the purge.
            doc.PurgeUnusedLineStyles();
            Assert.True(style.IsValidObject);

            doc.Add(new Level());
            // Once a level exists, the same purge is expected to delete the unused style and to
            // leave no CurveElement in the document afterwards.
            doc.PurgeUnusedLineStyles();
            Assert.False(style.IsValidObject);
            Assert.Empty(new FilteredElementCollector(doc).OfClass(typeof(CurveElement)));
        }

        [Fact]
        public void SubcategoriesThatNoCurveOrFormUsesGoExceptBuiltInOnes()
        {
            Document doc = Families.New(new Application(), "Chair");
            LineWork lines = new LineWork(doc);
            // Giving the subcategory the OST_Lines id makes it built-in, so it must stay even
            // though nothing draws with it. Solid stays because the GenericForm below uses it.
            Category builtIn = doc.Add(new Category { Name = "Lines", Id = new ElementId(BuiltInCategory.OST_Lines), Parent = doc.OwnerFamily.FamilyCategory });
            Category solid = doc.Add(new Category { Name = "Solid", Parent = doc.OwnerFamily.FamilyCategory });
            doc.Add(new GenericForm { Subcategory = solid });

            doc.PurgeUnusedSubCategories();

            // Index 0 of LineWork's arrays is the subcategory.
            Assert.True(lines.Used[0].IsValidObject && builtIn.IsValidObject && solid.IsValidObject);
            Assert.False(lines.Unused[0].IsValidObject);
        }
    }
}
