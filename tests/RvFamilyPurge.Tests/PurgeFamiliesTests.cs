using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using FamilyPurge;
using PurgeTypes;
using Xunit;

namespace RvFamilyPurge.Tests
{
    public class PurgeFamiliesTests
    {
        public PurgeFamiliesTests() => Families.StartApp();

        [Fact]
        public void UnusedNestedTypeAndMaterialWithItsAssetGo()
        {
            Document doc = Families.New(new Application(), "Chair");
            FamilySymbol usedType = doc.Add(new FamilySymbol());
            FamilySymbol unusedType = doc.Add(new FamilySymbol());
            AppearanceAssetElement usedAsset = doc.Add(new AppearanceAssetElement());
            AppearanceAssetElement unusedAsset = doc.Add(new AppearanceAssetElement());
            Material usedMaterial = doc.Add(new Material { AppearanceAssetId = usedAsset.Id });
            Material unusedMaterial = doc.Add(new Material { AppearanceAssetId = unusedAsset.Id });
            Families.Place(doc, usedType).MaterialIds.Add(usedMaterial.Id);

            FamilyPurgeHelper.PurgeFamilies(doc, new FamilyLoadOptions());

            Assert.True(usedType.IsValidObject && usedMaterial.IsValidObject && usedAsset.IsValidObject);
            Assert.False(unusedType.IsValidObject || unusedMaterial.IsValidObject || unusedAsset.IsValidObject);
        }
    }
}
