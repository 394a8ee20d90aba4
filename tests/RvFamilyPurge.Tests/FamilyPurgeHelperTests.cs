/*
 * Tests FamilyPurgeHelper against family documents built in memory with the Families helpers. Each
 * test builds a document, makes one purge or utility call, and then uses IsValidObject to tell
 * which elements were deleted and which survived. A purge should remove unused nested types,
 * materials and their assets, and keep anything placed, referenced by a family type or assigned to
 * a subcategory. Line, pattern and subcategory purging depend on settings in App.Data.MainModel.
 */
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using FamilyPurge;
using PurgeTypes;
using Xunit;

namespace RvFamilyPurge.Tests
{
    public class FamilyPurgeHelperTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so StartApp runs before each one.
        /// </summary>
        public FamilyPurgeHelperTests() => Families.StartApp();

        [Fact]
        public void UnusedNestedTypeAndMaterialWithItsAssetGo()
        {
            Document doc = Families.New(new Application(), "Chair");
            FamilySymbol usedType = doc.Add(new FamilySymbol());
            FamilySymbol unusedType = doc.Add(new FamilySymbol());
            AppearanceAssetElement usedAsset = doc.Add(new AppearanceAssetElement());
            AppearanceAssetElement unusedAsset = doc.Add(new AppearanceAssetElement());
            // Only usedType is placed, and its instance carries usedMaterial, which points at
            // usedAsset; nothing kept refers to the other three.
            Material usedMaterial = doc.Add(new Material { AppearanceAssetId = usedAsset.Id });
            Material unusedMaterial = doc.Add(new Material { AppearanceAssetId = unusedAsset.Id });
            Families.Place(doc, usedType).MaterialIds.Add(usedMaterial.Id);

            FamilyPurgeHelper.PurgeFamilies(doc, new FamilyLoadOptions());

            Assert.True(usedType.IsValidObject && usedMaterial.IsValidObject && usedAsset.IsValidObject);
            // The asset goes along with its material, so the purge follows the material-to-asset
            // link.
            Assert.False(unusedType.IsValidObject || unusedMaterial.IsValidObject || unusedAsset.IsValidObject);
        }

        [Fact]
        public void MaterialsOfOtherFamilyTypesAndOfSubcategoriesStayWithTheirAssets()
        {
            Document doc = Families.New(new Application(), "Chair");
            AppearanceAssetElement typeAsset = doc.Add(new AppearanceAssetElement());
            Material typeMaterial = doc.Add(new Material { AppearanceAssetId = typeAsset.Id });
            Material styleMaterial = doc.Add(new Material());
            FamilyParameter finish = new FamilyParameter(StorageType.ElementId, SpecTypeId.Reference.Material);
            doc.FamilyManager.Parameters.Add(finish);
            // typeMaterial is reachable only through a family type's material parameter value, and
            // styleMaterial only through the Seat subcategory; neither one is placed.
            doc.FamilyManager.Types.Add(new FamilyType { ElementIds = { [finish] = typeMaterial.Id } });
            doc.Add(new Category { Name = "Seat", Parent = doc.OwnerFamily.FamilyCategory, Material = styleMaterial });

            FamilyPurgeHelper.PurgeFamilies(doc, new FamilyLoadOptions());

            Assert.True(typeMaterial.IsValidObject && typeAsset.IsValidObject && styleMaterial.IsValidObject);
        }

        [Fact]
        public void NestedFamilyIsPurgedAndLoadedBack()
        {
            Application app = new Application();
            Document table = Families.New(app, "Table");
            Document leg = Families.New(app, "Leg");
            FamilySymbol unusedLegType = leg.Add(new FamilySymbol());
            // The purge has to reach into leg, remove its unused type and load leg back, after
            // which the leg document is expected to be closed.
            Families.Nest(table, leg);

            FamilyPurgeHelper.PurgeFamilies(table, new FamilyLoadOptions());

            Assert.False(unusedLegType.IsValidObject);
            Assert.Equal(new[] { leg }, table.LoadedFamilies);
            Assert.False(leg.IsValidObject);
        }

        [Fact]
        public void AnnotationFamilyLosesNestedFamiliesOfAnotherCategoryType()
        {
            Application app = new Application();
            Document tag = Families.New(app, "Tag", CategoryType.Annotation);
            // Box keeps the default category type, unlike the annotation host, while Arrow matches
            // it, so only Box should be removed.
            Family box = Families.Nest(tag, Families.New(app, "Box"));
            Family arrow = Families.Nest(tag, Families.New(app, "Arrow", CategoryType.Annotation));

            FamilyPurgeHelper.PurgeFamilies(tag, new FamilyLoadOptions());

            Assert.False(box.IsValidObject);
            Assert.True(arrow.IsValidObject);
        }

        [Fact]
        public void LineStylesPatternsAndSubcategoriesArePurgedOnlyWhenTheirOptionsAreOn()
        {
            Document doc = Families.New(new Application(), "Chair");
            LineWork lines = new LineWork(doc);

            // This first purge expects all three options to be off, so nothing in lines.Unused is
            // removed yet.
            FamilyPurgeHelper.PurgeFamilies(doc, new FamilyLoadOptions());
            Assert.All(lines.Unused, e => Assert.True(e.IsValidObject));

            // These are shared settings on App.Data, and this test does not reset them.
            App.Data.MainModel.PurgeLineStyles = true;
            App.Data.MainModel.PurgeLinePatterns = true;
            App.Data.MainModel.PurgeSubCategories = true;
            FamilyPurgeHelper.PurgeFamilies(doc, new FamilyLoadOptions());
            Assert.All(lines.Unused, e => Assert.False(e.IsValidObject));
            Assert.All(lines.Used, e => Assert.True(e.IsValidObject));
        }

        [Fact]
        public void DeleteElementsSkipsIdsWithoutAnElement()
        {
            Document doc = Families.New(new Application(), "Chair");
            Material material = doc.Add(new Material());

            // Id 999 has no element, so the returned array holds only the material id.
            ElementId[] deleted = FamilyPurgeHelper.DeleteElements(doc, new List<ElementId> { material.Id, new ElementId(999) });

            Assert.Equal(new[] { material.Id }, deleted);
            Assert.False(material.IsValidObject);
        }

        [Fact]
        public void OnlyRevitBackupNamesHaveAVersionSuffix()
        {
            // A numeric dot segment before .rfa counts as a version suffix, while "M10" after a
            // space and the non-numeric "old" do not.
            Assert.True(FamilyPurgeHelper.HasVersionSuffix(@"C:\Families\Door.0001.rfa"));
            Assert.False(FamilyPurgeHelper.HasVersionSuffix(@"C:\Families\Frame M10.rfa"));
            Assert.False(FamilyPurgeHelper.HasVersionSuffix(@"C:\Families\Door.old.rfa"));
        }

        [Fact]
        public void FamilyDocumentsWithoutViewsAreClosed()
        {
            Application app = new Application();
            Document project = new Document(app, "Project", false);
            Document unviewed = Families.New(app, "Door");
            Document viewed = Families.New(app, "Window");
            viewed.OpenUIViews.Add(new UIView());

            // True means a family document with an open view was left open; once its views are
            // cleared, the second call returns false.
            Assert.True(FamilyPurgeHelper.CloseUnviewedFamilyDocuments(project, app));
            Assert.False(unviewed.IsValidObject);
            Assert.True(viewed.IsValidObject);

            viewed.OpenUIViews.Clear();
            Assert.False(FamilyPurgeHelper.CloseUnviewedFamilyDocuments(project, app));
        }
    }
}
