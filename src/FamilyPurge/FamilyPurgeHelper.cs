/*
 * Purges Revit family documents of unused content, and provides the event handlers and helpers
 * that the purge relies on. PurgeFamilies walks a family recursively: it opens each editable
 * nested family with EditFamily, purges it, loads it back, and then deletes from the host any
 * nested families that don't fit an annotation host, unused family types found by a Performance
 * Adviser rule, unreferenced materials with their assets, and, if enabled, line styles, patterns
 * and subcategories. OnFailuresProcessing, when subscribed, writes each failure to LogFilePath
 * through AppendLog and deletes or resolves it according to the MainModel settings;
 * OnDialogBoxShowing answers one family-data dialog. The static used-id lists are shared state:
 * GetUnusedMaterials refills them right before UnusedMaterialsPurge reads them. GetHandleCount
 * guards the recursion against heavy USER-object use, and CloseDocument can close even the active
 * document by switching to a temporary project first.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using RvFamilyPurge;
using RvFamilyPurge.CleanupExtensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using static RvFamilyPurge.Resource.LangResource;

namespace FamilyPurge
{
    public static class FamilyPurgeHelper
    {

        /// <summary>
        /// Ceiling for the USER-object count that GetHandleCount reports; PurgeFamilies returns at
        /// once, or stops opening nested families, once the count is above it.
        /// </summary>
        public static int MaxHandleCount = 9000;

        #region HideMessage
        /// <summary>
        /// User32's GetGuiResources; flag 1 asks for the count of USER objects
        /// rather than GDI objects.
        /// </summary>
        [DllImport("User32", EntryPoint = "GetGuiResources")]
        static private extern int GetGuiResources(this IntPtr hProcess, int uiFlags);
        

        /// <summary>
        /// Dialog handler: a task dialog whose message contains the family data inconsistency text
        /// is answered with OK, so it doesn't wait for the user; all other dialogs are left alone.
        /// </summary>
        public static void OnDialogBoxShowing(
            object sender,
            DialogBoxShowingEventArgs e)
        {
            if (e is TaskDialogShowingEventArgs args)
            {
                // A Contains check, so any message that includes this text matches, whatever comes
                // after it.
                if (args.Message.Contains(_("There are inconsistencies in the data of the family")))
                {
                    args.OverrideResult((int)Autodesk.Revit.UI.TaskDialogResult.Ok);
                }
            }
        }
        

        /// <summary>
        /// Closes, without saving, each open family document that has no open UI views, then
        /// reports whether any remaining family document differs from doc: by title when doc has
        /// never been saved, otherwise by path.
        /// </summary>
        public static bool CloseUnviewedFamilyDocuments(Document doc, Autodesk.Revit.ApplicationServices.Application app)
        {
            
            foreach (Document d in app.Documents)
            {
                if (d.IsFamilyDocument)
                {
                    UIDocument u = new UIDocument(d);
                    if(u.GetOpenUIViews().Count == 0)
                    {
                        d.Close(false);
                    }
                }
            }
            

            string curntFamily_FullName = doc.Title;
            string curntFamily_Path = doc.PathName;
            // An unsaved document has an empty PathName, so its title is the only way to tell it
            // apart from the others.
            bool curntFamily_NewDoc = curntFamily_Path.Length == 0;

            bool FamilyDocsChanged = false;
            foreach (Document d in app.Documents)
            {
                if (d.IsFamilyDocument)
                {
                    string otherFamily = d.PathName;
                    if (otherFamily.Length == 0) otherFamily = d.Title;
                    // Once a difference is found the flag stays true; later documents are not
                    // compared.
                    if (!FamilyDocsChanged)
                    {
                        // For example, with doc saved as A.rfa and another family open as B.rfa
                        // the result is true; if doc is the only family left, its own entry
                        // matches and the result is false.
                        if (curntFamily_NewDoc && d.Title != curntFamily_FullName) FamilyDocsChanged = true;
                        else if (d.PathName != curntFamily_Path) FamilyDocsChanged = true;
                    }
                }
            }
            return FamilyDocsChanged;
        }
        #endregion

        #region Error Handling
        /// <summary>
        /// Set to true by OnFailuresProcessing whenever a failure list is non-empty; this class
        /// only ever sets it and never clears it.
        /// </summary>
        public static bool FailuresHandled = false;
        /// <summary>
        /// Text pieces passed to AppendLog either as the message or as its prefix argument; for
        /// example, AppendLog(cEx0, cEx4) writes a new line, then cEx4, then cEx0.
        /// </summary>
        private static readonly string cEx0 = _("revit finished its update successfully.");
        private static readonly string cEx1 = _(" Deleted  WARNINGS: ");
        private static readonly string cEx2 = _(" Deleted  ERRORS: ");
        private static readonly string cEx3 = _("ResolveFailure: ");
        private static readonly string cEx4 = _("Failure: ");
        /// <summary>
        /// Target of every AppendLog call. It has to be set before anything is logged, because
        /// File.AppendAllText rejects a null path.
        /// </summary>
        public static string LogFilePath = null;

        /// <summary>
        /// Failure-processing handler: logs each failure with its failing element ids, deletes
        /// warnings when DismissWarnings is on and resolves errors when DismissErrors is on. If at
        /// least one failure was deleted or resolved, the transaction proceeds to commit; otherwise
        /// the user sees a warning and the transaction rolls back.
        /// </summary>
        public static void OnFailuresProcessing(object sender, FailuresProcessingEventArgs failuresAccessor)
        {

            FailuresAccessor fa = failuresAccessor.GetFailuresAccessor();
            IList<FailureMessageAccessor> failList = fa.GetFailureMessages();

            if (failList.Count == 0) //////////// If there are no messages, just return "Continue"
            {
                failuresAccessor.SetProcessingResult(FailureProcessingResult.Continue);
                return;
            }
            else
            {
                FailuresHandled = true; //indicating that there was an exception during regeneration
                // Becomes true once any failure has been deleted or resolved; a single one is
                // enough for a commit, even if other failures were left untouched.
                bool checkResult = false;
                foreach (FailureMessageAccessor fmA in failList)
                {
                    // Every failure gets this header line, whatever its severity.
                    AppendLog(cEx0, cEx4);
                    FailureSeverity fs = fmA.GetSeverity();

                    #region if Warnings
                    if (fs == FailureSeverity.Warning)
                    {
                        // Newlines in the description are replaced with spaces so each description
                        // stays on one log line.
                        AppendLog(cEx1 + fmA.GetDescriptionText().Replace(Environment.NewLine, " "), cEx2);

                        AppendLog("  ID: ", cEx2);
                        foreach (ElementId feid in fmA.GetFailingElementIds())
                        {
                            AppendLog(feid.ToString(), cEx3);
                        }
                        if (RvFamilyPurge.App.Data.MainModel.DismissWarnings)
                        {
                            // Deleting the warning from the accessor lets the transaction go on
                            // without it.
                            fa.DeleteWarning(fmA);
                            AppendLog("  DismissWarning: ", cEx2);
                            checkResult = true;
                        }
                    }
                    #endregion

                    #region if Errors
                    else if (fs == FailureSeverity.Error)
                    {
                        AppendLog(cEx2 + fmA.GetDescriptionText().Replace(Environment.NewLine, " "), cEx2);

                        AppendLog("  ID: ", cEx2);
                        foreach (ElementId feid in fmA.GetFailingElementIds())
                        {
                            AppendLog(feid.ToString(), cEx3);
                        }
                        if (RvFamilyPurge.App.Data.MainModel.DismissErrors)
                        {
                            // When resolutions exist, the default one is applied, and its caption
                            // is logged first.
                            if (fmA.HasResolutions())
                            {
                                AppendLog("   Resolution: " + fmA.GetDefaultResolutionCaption(), cEx2);
                                fa.ResolveFailure(fmA);
                                AppendLog("  Resolved.  ", cEx2);
                                checkResult = true;
                            }
                            else
                            {
                                // Without resolutions, ResolveFailure is still attempted; if it
                                // throws, this failure stays unhandled, and unless another failure
                                // was handled the result is a rollback.
                                AppendLog("   DeleteElement: ", cEx2);
                                try
                                {
                                    fa.ResolveFailure(fmA);
                                    AppendLog("  Deleted.  ", cEx2);
                                    checkResult = true;
                                }
                                catch (Exception)
                                {
                                    //ignore
                                }
                            }
                        }
                    }
                    #endregion

                    else if (fs == FailureSeverity.DocumentCorruption)
                    {
                        // Document corruption is only logged; it never sets checkResult.
                        AppendLog("FailureSeverity.DocumentCorruption: ");
                        AppendLog("  Transaction: " + fa.GetTransactionName());
                    }

                }

                // For example, with DismissWarnings off and only warnings in the list, checkResult
                // stays false, so the message box appears and the change is rolled back.
                if (checkResult)
                {
                    failuresAccessor.SetProcessingResult(FailureProcessingResult.ProceedWithCommit);
                }
                else
                {
                    string message = _("There are inconsistencies in the data of the family.What to do? Reboot Revit, if possible.");
                    MessageBox.Show(message, _("Error"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    failuresAccessor.SetProcessingResult(FailureProcessingResult.ProceedWithRollBack);
                }

            }
        }
        #endregion

        #region ProcessingCore
        /// <summary>
        /// Recursively purges doc and its nested families. PathList carries the family names
        /// already visited across the whole recursion, so a family nested in several places is
        /// opened only once; top-level callers pass null. The method starts its own transactions
        /// and calls EditFamily, so doc can't be inside an open transaction.
        /// </summary>
        public static void PurgeFamilies(Document doc, IFamilyLoadOptions loadSilent, List<string> PathList = null)
        {            
            // Does nothing for a null document or once the USER-object count is over
            // MaxHandleCount.
            if (doc == null || GetHandleCount() > MaxHandleCount)
                return;
            
            if (PathList == null)
                PathList = new List<string>();

            Family family = doc.OwnerFamily;
            // When the host is an annotation family, only annotation families may stay nested in
            // it.
            bool onlyCommonFamily = family.FamilyCategory.CategoryType == CategoryType.Annotation;
            family.Dispose();

            string path = doc.Title;
            // The title loses a trailing .rfa in any letter case; for example, "Tag.RFA" becomes
            // "Tag".
            if (path.ToLower().EndsWith(_(".rfa"))) path = path.Substring(0, path.Length - ".rfa".Length);

            List<ElementId> elementIdNestedToDelete = new();
            // Only editable families can be opened with EditFamily. The ids are collected up front
            // because the loop below reloads and deletes families.
            List<ElementId> nestedFamilyIds = new FilteredElementCollector(doc)
                .OfClass(typeof(Family))
                .Cast<Family>()
                .Where(x => x.IsEditable)
                .Select(x => x.Id)
                .ToList();

            foreach (ElementId nestedFamilyId in nestedFamilyIds)
            {
                // The document and the handle budget are checked before each nested family is
                // opened; either check ends the loop, but the cleanup below still runs while doc
                // is valid.
                if (!doc.IsValidObject) { break; }
                if (GetHandleCount() > MaxHandleCount) { break; }
                using Autodesk.Revit.DB.Element nestedElement = doc.GetElement(nestedFamilyId);
                if (nestedElement == null) { continue; }
                if (!nestedElement.IsValidObject) { continue; }
                using Family? nestedFamily = nestedElement as Family;
                if (nestedFamily == null) { continue; }

                string nestedFamilyPath = nestedFamily.Name;
                if (nestedFamilyPath.ToLower().EndsWith(_(".rfa")))
                {
                    nestedFamilyPath = nestedFamilyPath.Substring(0, nestedFamilyPath.Length - ".rfa".Length);
                }
                // Compares nestedFamily.Name, not the stripped nestedFamilyPath, with the stripped
                // host title.
                if (nestedFamily.Name == path) continue;

                // A name already in PathList, from this level or from any other, is skipped, so
                // each family name is purged once per top-level call.
                if (PathList.Contains(nestedFamilyPath)) continue;
                PathList.Add(nestedFamilyPath);
                try
                {
                    using Document? nestedDoc = doc.EditFamily(nestedFamily);
                    if (nestedDoc == null) continue;
                    using Family? nestedOwner = nestedDoc.OwnerFamily;
                    using Category nestedCategory = nestedOwner.FamilyCategory;
                    // A non-annotation family inside an annotation host: its editor document is
                    // closed unchanged and the family is queued for deletion from doc.
                    if (onlyCommonFamily && nestedCategory.CategoryType != CategoryType.Annotation)
                    {
                        nestedDoc.Close(false);
                        elementIdNestedToDelete.Add(nestedFamilyId);
                    }
                    else
                    {
                        // The nested family is purged first, with the same PathList, and then
                        // loaded back into doc using the given IFamilyLoadOptions.
                        PurgeFamilies(nestedDoc, loadSilent, PathList);
                        try
                        {
                            // A failed load is ignored, so doc keeps its previous copy of this
                            // nested family.
                            nestedDoc.LoadFamily(doc, loadSilent);
                        }
                        catch (Exception)
                        {
                            //ignore
                        }
                        nestedDoc.Close(false);
                    }
                }
                catch (Exception)
                {
                    // A failure while opening or purging one nested family skips only that family;
                    // its name stays in PathList, so it is not tried again elsewhere.
                    continue;
                }
            }


            // All queued nested families are deleted in a single transaction.
            if (elementIdNestedToDelete.Count > 0 && doc.IsValidObject)
            {
                using (Transaction t = new(doc, _("Purge nested families")))
                {
                    t.Start();
                    DeleteElements(doc, elementIdNestedToDelete);
                    t.Commit();
                }
            }


            if (doc.IsValidObject)
            {
                // Collects the built-in categories of family-type parameters (ElementId storage
                // with a category data type); unused types in those categories are kept below,
                // since such a parameter can point at them.
                List<BuiltInCategory> bics = new();
                foreach (FamilyParameter fp in doc.FamilyManager.Parameters)
                {
                    if (fp.StorageType != StorageType.ElementId)
                        continue;
                    ForgeTypeId fti = fp.Definition.GetDataType();
                    if (Category.IsBuiltInCategory(fti))
                    {
                        bics.Add(Category.GetBuiltInCategory(fti));
                    }
                }

                ICollection<ElementId> foundUnusedElements = GetUnusedNestedSymbols(doc);
                if (bics.Any())
                {
                    List<ElementId> elementsLeft = new();
                    foreach (ElementId unusedId in foundUnusedElements)
                    {
                        FamilySymbol? fs = doc.GetElement(unusedId) as FamilySymbol;
                        // A symbol whose category id, read as a BuiltInCategory, is in bics
                        // survives; for example, one family-type parameter of the door category
                        // keeps every unused door type.
                        if (fs != null && bics.Contains((BuiltInCategory)(int)fs.Category.Id.Value)) continue;
                        elementsLeft.Add(unusedId);
                    }
                    foundUnusedElements = elementsLeft;
                }

                if (foundUnusedElements.Any())
                {
                    using (Transaction t = new(doc, _("Delete unused FamilyType")))
                    {
                        t.Start();
                        DeleteElements(doc, foundUnusedElements.ToList());
                        t.Commit();
                    }
                }
                
                // Called twice: the second call rebuilds the used-id lists from what the first
                // pass left and deletes whatever is unreferenced at that point.
                UnusedMaterialsPurge(doc);
                UnusedMaterialsPurge(doc);


                // Each of these extra purges runs only when its MainModel option is on.
                if (RvFamilyPurge.App.Data.MainModel.PurgeLineStyles) DocumentCleanupExtensions.PurgeUnusedLineStyles(doc);
                if (RvFamilyPurge.App.Data.MainModel.PurgeLinePatterns) DocumentCleanupExtensions.PurgeUnusedLinePatterns(doc);
                if (RvFamilyPurge.App.Data.MainModel.PurgeSubCategories) DocumentCleanupExtensions.PurgeUnusedSubCategories(doc);


            }
        }

        /// <summary>
        /// Appends one entry to LogFilePath, and each entry starts on a new line. Without yn, the
        /// entry is stamped by GetLogPrefix (a blank line, then the date and time); with yn, that
        /// text is the prefix instead, so AppendLog("  ID: ", cEx2) writes cEx2 followed by "  ID:
        /// ".
        /// </summary>
        public static void AppendLog(string mes, string yn = null)
        {
            if (yn == null)
            {
                System.IO.File.AppendAllText(LogFilePath, Environment.NewLine + GetLogPrefix() + mes);
            }
            else System.IO.File.AppendAllText(LogFilePath, Environment.NewLine + yn + mes);
        }

        static public string GetLogPrefix()
        {
            // Returns a new line, the current local date and time in the format passed through _,
            // and a trailing space.
            return Environment.NewLine + DateTime.Now.ToString(_("MMMM dd, yyyy HH:mm:ss")) + " ";
        }

        /// <summary>
        /// Runs only the Performance Adviser rule whose Guid equals s and returns the failing
        /// element ids of its first result; if no rule has that Guid or the rule reports nothing,
        /// an empty list comes back.
        /// </summary>
        static private ICollection<ElementId> GetUnusedNestedSymbols(Document doc)
        {
            string s = _("C4597DD8-1B25-438A-871B-164180B2C567");
            PerformanceAdviserRuleId? UnsedFamilyPAId = null;
            foreach (PerformanceAdviserRuleId performanceAdviserRuleId in PerformanceAdviser.GetPerformanceAdviser().GetAllRuleIds())
            {
                if (performanceAdviserRuleId.Guid == new Guid(s))
                {
                    UnsedFamilyPAId = performanceAdviserRuleId;
                    break;
                }
            }
            if (UnsedFamilyPAId != null)
            {
                List<PerformanceAdviserRuleId> PAIds = new List<PerformanceAdviserRuleId>() { UnsedFamilyPAId };
                IList<FailureMessage> failures = PerformanceAdviser.GetPerformanceAdviser().ExecuteRules(doc, PAIds);
                if (failures.Count > 0)
                {
                    return failures[0].GetFailingElements();
                }
            }
            return new List<ElementId>();
        }

        static private void UnusedMaterialsPurge(Document doc)
        {
            // Refills the four used-id lists that the filters below read; they must be current for
            // this document before anything is deleted.
            GetUnusedMaterials(doc);
            List<ElementId> eidM = new();
            using (FilteredElementCollector fMAll = new FilteredElementCollector(doc).OfClass(typeof(Material)))
            {
                foreach (Material material in fMAll.Cast<Material>())
                {
                    if (!usedMaterialIds.Contains((int)material.Id.Value)) eidM.Add(material.Id);
                }
            }

            List<ElementId> eidA = new();
            using (FilteredElementCollector fPAll = new FilteredElementCollector(doc)
                .OfClass(typeof(AppearanceAssetElement)))
            {
                foreach (Autodesk.Revit.DB.Element appearance in fPAll)
                {
                    if (!usedAppearanceIds.Contains((int)appearance.Id.Value)) eidA.Add(appearance.Id);
                }
            }

            List<ElementId> eidP = new();
            using (FilteredElementCollector fPAll = new FilteredElementCollector(doc)
                .OfClass(typeof(PropertySetElement)))
            {
                foreach (Autodesk.Revit.DB.Element property in fPAll)
                {
                    // A property set element is kept if it appears in either the structural or the
                    // thermal list.
                    int i = (int)property.Id.Value;
                    if (!usedStructuralIds.Contains(i) && !usedThermalIds.Contains(i)) eidP.Add(property.Id);
                }
            }

            // One transaction per pass; DeleteElements skips ids that no longer resolve, such as
            // an element already removed along with an earlier deletion.
            using (Transaction t = new(doc, _("Purge unused Materials")))
            {
                t.Start();
                DeleteElements(doc, eidM);
                DeleteElements(doc, eidA);
                DeleteElements(doc, eidP);
                t.Commit();
            }
        }

        /// <summary>
        /// Rebuilds the four used-id lists from the materials of every non-type element, counting
        /// both paint and non-paint materials, of every family type and of every object style.
        /// </summary>
        static private void GetUnusedMaterials(Document doc)
        {
            // The lists are static, so they are cleared first; otherwise ids from an earlier
            // document would remain.
            usedMaterialIds.Clear();
            usedAppearanceIds.Clear();
            usedStructuralIds.Clear();
            usedThermalIds.Clear();

            using (FilteredElementCollector fEAll = new FilteredElementCollector(doc).WhereElementIsNotElementType())
            {
                foreach (Autodesk.Revit.DB.Element element in fEAll)
                {
                    if (element == null || element.IsValidObject == false) { continue; }
                    // Each element is asked twice, once for paint materials and once for the
                    // others, because GetMaterialIds returns only one kind per call.
                    foreach (bool onlyPaintMaterial in new List<bool>() { true, false })
                    {
                        foreach (ElementId materialId in element.GetMaterialIds(onlyPaintMaterial))
                        {
                            usedMaterialIds.Add((int)materialId.Value);

                            Autodesk.Revit.DB.Element el = doc.GetElement(materialId);
                            if (el is Autodesk.Revit.DB.Material material)
                            {
                                if (material.AppearanceAssetId != null) usedAppearanceIds.Add((int)material.AppearanceAssetId.Value);
                                if (material.StructuralAssetId != null) usedStructuralIds.Add((int)material.StructuralAssetId.Value);
                                if (material.ThermalAssetId != null) usedThermalIds.Add((int)material.ThermalAssetId.Value);
                            }
                        }
                    }
                }
            }

            // The material values of every family type, and the materials of the object styles,
            // are in use too, with their assets.
            List<ElementId> otherMaterialIds = new();
            foreach (FamilyType familyType in doc.FamilyManager.Types)
            {
                foreach (FamilyParameter fp in doc.FamilyManager.Parameters)
                {
                    // AsElementId gives the material that each family type assigns to a
                    // material-typed parameter.
                    if (fp.Definition.GetDataType() == SpecTypeId.Reference.Material) otherMaterialIds.Add(familyType.AsElementId(fp));
                }
            }
            foreach (Category category in doc.Settings.Categories)
            {
                // A category with no material adds null, which the Where filter below drops.
                otherMaterialIds.Add(category.Material?.Id);
                foreach (Category subCategory in category.SubCategories) otherMaterialIds.Add(subCategory.Material?.Id);
            }
            foreach (ElementId materialId in otherMaterialIds.Where(id => id != null))
            {
                if (doc.GetElement(materialId) is Autodesk.Revit.DB.Material material)
                {
                    usedMaterialIds.Add((int)materialId.Value);
                    if (material.AppearanceAssetId != null) usedAppearanceIds.Add((int)material.AppearanceAssetId.Value);
                    if (material.StructuralAssetId != null) usedStructuralIds.Add((int)material.StructuralAssetId.Value);
                    if (material.ThermalAssetId != null) usedThermalIds.Add((int)material.ThermalAssetId.Value);
                }
            }

            // Duplicates are removed only here; the lists are read only through Contains, so this
            // just makes them shorter.
            usedMaterialIds = usedMaterialIds.Distinct().ToList();
            usedAppearanceIds = usedAppearanceIds.Distinct().ToList();
            usedStructuralIds = usedStructuralIds.Distinct().ToList();
            usedThermalIds = usedThermalIds.Distinct().ToList();
            return;
        }

        /// <summary>
        /// Material and asset ids stored as ints, shared between GetUnusedMaterials, which fills
        /// them, and UnusedMaterialsPurge, which reads them.
        /// </summary>
        static private List<int> usedMaterialIds { get; set; } = new();
        static private List<int> usedAppearanceIds { get; set; } = new();
        static private List<int> usedStructuralIds { get; set; } = new();
        static private List<int> usedThermalIds { get; set; } = new();

        /// <summary>
        /// Deletes the ids that still resolve to elements, with duplicates removed, and returns
        /// every id Revit removed, dependents included; if Delete throws, an empty array comes
        /// back. It needs an open transaction, which every caller in this class starts.
        /// </summary>
        static public ElementId[] DeleteElements(Document doc, List<ElementId> eids)
        {
            ICollection<ElementId> valids = eids
                .Where(id =>
                {
                    Autodesk.Revit.DB.Element elem = doc.GetElement(id);
                    return elem != null;
                })
                .ToHashSet();
            try
            {
                return doc.Delete(valids).ToArray();
            }
            catch (Exception)
            {
                return Array.Empty<ElementId>();
            }
        }

        /// <summary>
        /// Splits the file name on "." and returns true when the last non-blank piece holds a
        /// digit, as in Revit's backups; for "Door.0001", the pieces are "Door" and "0001", so the
        /// result is true.
        /// </summary>
        static public bool HasVersionSuffix(this string fullName)
        {
            // For example, "Door.0001.rfa" becomes "Door.0001" here; a name without a dot returns
            // false.
            string FFilename = Path.GetFileNameWithoutExtension(fullName);
            if (FFilename.Contains(_(".")))
            {
                List<string> names = FFilename
                    .Split(_(".").ToCharArray())
                    .ToList();

                List<string> namesCleaned = names
                    .Where(name => !string.IsNullOrWhiteSpace(name))
                    .ToList();

                if (namesCleaned.Count > 1)
                {
                    string secondPart = namesCleaned[namesCleaned.Count - 1];
                    // The pattern matches a digit anywhere in the last piece, so "Door.v2" also
                    // returns true.
                    if (Regex.Match(secondPart, _(@"\d+")).Success)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Every character not allowed in file names or paths; the two sets overlap, and a repeated
        /// character just gets replaced again with nothing left to change.
        /// </summary>
        static private readonly string invalidPath = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
        /// <summary>
        /// Replaces each such character with a comma; for example, "A/B:C" becomes "A,B,C".
        /// </summary>
        static public string ReplaceInvalidFileNameChars(this string path)
        {
            foreach (char c in invalidPath)
            {
                path = path.Replace(c.ToString(), ",");
            }
            return path;
        }

        /// <summary>
        /// Returns the number of USER objects the current Revit process holds; the Process object
        /// is disposed right after its handle is read.
        /// </summary>
        public static int GetHandleCount()
        {
            using (Process process = Process.GetCurrentProcess())
                return GetGuiResources(process.Handle, 1);
        }

        /// <summary>
        /// Closes the document without saving and returns what Close returns. Revit won't close the
        /// active document, so when this document's path matches the active one, a throwaway
        /// project is opened and activated first.
        /// </summary>
        public static bool CloseDocument(this Document currentFamilyDocument)
        {
            string activePathName = RvFamilyPurge.App.Core.UiApplication?.ActiveUIDocument?.Document?.PathName;
            if (currentFamilyDocument.PathName != activePathName)
                return currentFamilyDocument.Close(false);
            else
            {
                string dummyDocumentPath = GetDummyDocumentPath();
                // The throwaway project is created and saved in the temp folder only when the file
                // is missing; later calls reuse it.
                if (!File.Exists(dummyDocumentPath))
                {
                    Document dummyDocument = RvFamilyPurge.App.Core.RevitApplication.NewProjectDocument(UnitSystem.Imperial);
                    dummyDocument.SaveAs(dummyDocumentPath, new SaveAsOptions { MaximumBackups = 1 });
                    dummyDocument.Close(false);
                }
                RvFamilyPurge.App.Core.UiApplication.OpenAndActivateDocument(dummyDocumentPath);

                return currentFamilyDocument.Close(false);
            }
        }

        private static string dummyDocumentExtension = _(".rvt");
        /// <summary>
        /// Builds the dummy project path in the user's temp folder from AppName, a fixed suffix and
        /// .rvt, so every call gets the same file.
        /// </summary>
        private static string GetDummyDocumentPath()
        {
            string path = Path.GetTempPath();
            string dummyDocumentPath = Path.Combine(path, $"{RvFamilyPurge.App.Core.AppName}{_("_RvFmlPrg")}{dummyDocumentExtension}");
            return dummyDocumentPath;
        }
    }
}
