/*
 * Extension methods that delete unused line patterns, line styles and subcategories from a Revit
 * family document, plus one that reports an exception. Each purge method first gathers what is in
 * use, from categories, element type parameters, curves or forms. It then lists the candidates of
 * the kind it removes and keeps those not found in use. It deletes them through
 * FamilyPurgeHelper.DeleteElements inside its own transaction, opened only when that list is
 * non-empty. The only shared state is the static styleTypes list used by the line pattern purge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RevitConversions;
using FamilyPurge;
using App.Strings;
using System.Reflection;
using RvFamilyPurge;

namespace RvFamilyPurge.CleanupExtensions
{
    public static class DocumentCleanupExtensions
    {
        /// <summary>
        /// Records the line pattern ids that any category or subcategory uses for projection or
        /// cut, and those that any ElementId parameter of an element type points at. It then
        /// deletes every LinePatternElement whose id is not in that set.
        /// </summary>
        public static void PurgeUnusedLinePatterns(this Document familyDoc)
        {
            // Ids are kept as the int from GetId, so lookups compare plain integers.
            HashSet<int> stylesInUse = new HashSet<int>();
            Categories cats;
            cats = familyDoc.Settings.Categories;
            foreach (Category cat in cats)
            {
                RecordUsedLineStyles(cat, stylesInUse);
            }
            // Built-in Parameters
            List<Element> tSymbols = new FilteredElementCollector(familyDoc).WhereElementIsElementType().ToList();
            // Element types can reference a pattern through a parameter; without this pass,
            // patterns used only that way would be deleted.
            foreach (Element e in tSymbols)
            {
                foreach (Parameter p in e.Parameters)
                {
                    if (p.StorageType != StorageType.ElementId) continue;
                    ElementId id = p.AsElementId();
                    // A null or invalid id means the parameter is unset, so nothing is recorded.
                    if (id == null || id == ElementId.InvalidElementId) continue;
                    Element element = familyDoc.GetElement(id);
                    if (element == null) continue;
                    // The runtime type must be exactly LinePatternElement; ids that point at other
                    // element kinds are skipped.
                    if (element.GetType() != typeof(LinePatternElement)) continue;
                    stylesInUse.Add(id.GetId());
                }
            }
            // Identify patterns to purge
            List<ElementId> stylesToPurge = new List<ElementId>();
            foreach (ElementId id in
                new FilteredElementCollector(familyDoc).OfClass(typeof(LinePatternElement)).ToElementIds())
            {
                if (stylesInUse.Contains(id.GetId())) continue;
                stylesToPurge.Add(id);
            }
            // ... and delete
            if (stylesToPurge.Any())
            {
                // No transaction is started when nothing is left to delete.
                using (Transaction t = new Transaction(familyDoc, AppIdData.DeleteLineStyleName))
                {
                    t.Start();
                    FamilyPurgeHelper.DeleteElements(familyDoc, stylesToPurge);
                    t.Commit();
                }
            }
        }
        /// <summary>
        /// The style types read from each category: both the projection and the cut pattern of a
        /// category count as in use.
        /// </summary>
        static List<GraphicsStyleType> styleTypes = new List<GraphicsStyleType>()
        {
            GraphicsStyleType.Projection,
            GraphicsStyleType.Cut
        };
        /// <summary>
        /// Recursive: it adds the category's projection and cut pattern ids, then descends into
        /// each subcategory, so subcategories at any depth are covered.
        /// </summary>
        private static void RecordUsedLineStyles(Category cat, HashSet<int> stylesInUse)
        {
            // Main category
            foreach (GraphicsStyleType type in styleTypes)
            {
                ElementId styleId = cat.GetLinePatternId(type);
                // InvalidElementId means no pattern is set for that style type, so it is not
                // recorded.
                if (styleId != null && styleId != ElementId.InvalidElementId)
                {
                    stylesInUse.Add(styleId.GetId());
                }
            }
            // Subcategories
            foreach (Category subCat in cat.SubCategories)
            {
                RecordUsedLineStyles(subCat, stylesInUse);
            }
        }

        /// <summary>
        /// Finds the line styles a model curve may take and keeps those that no CurveElement uses
        /// and whose name does not start with AppIdData.TempName. It then deletes them. It returns
        /// without deleting when the family has neither a curve nor a Level.
        /// </summary>
        public static void PurgeUnusedLineStyles(this Document familyDoc)
        {
            List<int> patsInUse = new List<int>();
            // Collect distinct line styles used by curves
            IList<Element> curves = new FilteredElementCollector(familyDoc).OfClass(typeof(CurveElement)).ToElements();
            foreach (Element e in curves)
            {
                CurveElement c = (CurveElement)e;
                patsInUse.Add(c.LineStyle.Id.GetId());
            }
            // Curves often share a style; Distinct leaves one id each.
            patsInUse = patsInUse.Distinct().ToList();
            // Sample line styles hooked to model lines
            List<ElementId> lineStyleIdSample = new List<ElementId>();
            // GetLineStyleIds on a curve lists the styles it may be assigned; the first curve
            // serves as the sample.
            Element elem = curves.FirstOrDefault();
            if (elem != null)
            {
                CurveElement model = elem as CurveElement;
                lineStyleIdSample = model.GetLineStyleIds().ToList();
            }
            else
            {
                // With no curve to sample, a temporary model curve is drawn on the first Level and
                // then discarded.
                Level level = new FilteredElementCollector(familyDoc).OfClass(typeof(Level)).Cast<Level>().FirstOrDefault();
                if (level == null) return;
                // The line starts at the level's elevation so it lies on the sketch plane made
                // from that level. For example, at elevation 10 it runs from (0,0,10) to (1,0,10).
                XYZ origin = XYZ.Zero + XYZ.BasisZ * level.ProjectElevation;
                Line line = Line.CreateBound(origin, origin + XYZ.BasisX);
                using (Transaction t = new Transaction(familyDoc, AppIdData.ActivateLinePatternName))
                {
                    t.Start();
                    SketchPlane sketchPlane = SketchPlane.Create(familyDoc, level.Id);
                    elem = familyDoc.Create.NewModelCurve(line, sketchPlane);
                    ModelCurve model = elem as ModelCurve;
                    lineStyleIdSample = model.GetLineStyleIds().ToList();
                    // Rolling back removes the temporary curve and sketch plane; the style ids
                    // read before it stay in lineStyleIdSample.
                    t.RollBack();
                }
            }
            // Gather sample line style ids that are not in use
            List<ElementId> patIdsToPurge = new List<ElementId>();
            foreach (ElementId id in lineStyleIdSample)
            {
                // Ids that do not resolve to a GraphicsStyle are ignored.
                GraphicsStyle style = familyDoc.GetElement(id) as GraphicsStyle;
                if (style == null) continue;
                if (style.Name.StartsWith(AppIdData.TempName)) continue;
                if (patsInUse.Contains(id.GetId())) continue;
                patIdsToPurge.Add(id);
            }
            patIdsToPurge = patIdsToPurge.Distinct().ToList();
            // ... and delete
            if (patIdsToPurge.Any())
            {
                using (Transaction t = new Transaction(familyDoc, AppIdData.DeleteLinePatternName))
                {
                    t.Start();
                    FamilyPurgeHelper.DeleteElements(familyDoc, patIdsToPurge);
                    t.Commit();
                }
            }
        }

        /// <summary>
        /// Deletes subcategories of the family's own category that are not used by any curve's line
        /// style or any GenericForm. Names starting with AppIdData.TempName, and ids of zero or
        /// below, are kept.
        /// </summary>
        public static void PurgeUnusedSubCategories(this Document familyDoc)
        {
            List<ElementId> subCatsToPurge = new List<ElementId>();
            List<ElementId> styleIdsInUse = new List<ElementId>();
            IList<Element> curves = new FilteredElementCollector(familyDoc).OfClass(typeof(CurveElement)).ToElements();
            foreach (Element e in curves)
            {
                CurveElement c = (CurveElement)e;
                GraphicsStyle s = c.LineStyle as GraphicsStyle;
                // A curve's line style maps to its subcategory through GraphicsStyleCategory, so
                // this records that subcategory as in use.
                styleIdsInUse.Add(s.GraphicsStyleCategory.Id);
            }
            // A subcategory assigned to solid geometry, such as an extrusion, is in use too.
            foreach (GenericForm form in new FilteredElementCollector(familyDoc).OfClass(typeof(GenericForm)))
            {
                if (form.Subcategory != null) styleIdsInUse.Add(form.Subcategory.Id);
            }
            List<Category> subCats = new List<Category>();
            foreach (Category cat in familyDoc.OwnerFamily.FamilyCategory.SubCategories)
            {
                if (cat.Name.StartsWith(AppIdData.TempName)) continue;
                int id = cat.Id.GetId();
                // Ids of zero or below are skipped; Revit gives built-in categories negative ids.
                if (id <= 0) continue;
                // Contains compares ElementId values rather than references.
                if (styleIdsInUse.Contains(cat.Id)) continue;
                subCats.Add(cat);
                subCatsToPurge.Add(cat.Id);
            }
            if (subCatsToPurge.Any())
            {
                using (Transaction t = new Transaction(familyDoc, AppIdData.DeleteSubCategoryName))
                {
                    t.Start();
                    FamilyPurgeHelper.DeleteElements(familyDoc, subCatsToPurge);
                    t.Commit();
                }
            }
        }

        // Catch-all in event command fails for unexpected reason 
        public static void ReportError(this Exception e)
        {
            // The version of the executing assembly is sent along with the exception.
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            RvFamilyPurge.App.Core.ErrorReporter.Report(e, version, true);
        }
    }
}
