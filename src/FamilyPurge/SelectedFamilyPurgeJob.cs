/*
 * Purges families already loaded in the open project, one for each checked FamInfo in the family
 * model. ExecuteSelected sets up a log, failure and dialog handlers and a progress dialog in the
 * same way as the folder job. PurgeSelectedFamilies opens each family for editing, purges it and
 * loads it back into the project. Each family is recorded in CleanedFamItems or in the failed list
 * that feeds the result window. After the loop, RefreshFamilyIds matches the model's stored ids to
 * the project's families by name. Afterwards family documents are closed and the families are
 * rescanned.
 */
using App.Strings;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using ResultDialogs;
using RvFamilyPurge;
using RvFamilyPurge.DataModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace FamilyPurge
{
	internal class SelectedFamilyPurgeJob
	{
		public static void ExecuteSelected(Autodesk.Revit.DB.Document doc, Autodesk.Revit.ApplicationServices.Application app, UIApplication uiApp)
		{
			if (FamilyPurgeHelper.CloseUnviewedFamilyDocuments(doc, app))
			{
				MessageBox.Show(LocalizedStrings.GetString85(), LocalizedStrings.GetString12(), MessageBoxButton.OK, MessageBoxImage.Information);
			}
			else
			{
				List<FamInfo> list = new List<FamInfo>();
				FamilyPurgeHelper.FailuresHandled = false;
				string text = DateTime.Now.ToString(LocalizedStrings.GetString86());
				string folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
				FamilyPurgeHelper.LogFilePath = System.IO.Path.Combine(folderPath, LocalizedStrings.GetString87() + text + LocalizedStrings.GetString100());
				File.WriteAllText(FamilyPurgeHelper.LogFilePath, FamilyPurgeHelper.GetLogPrefix() + LocalizedStrings.GetString89());
				app.FailuresProcessing += FamilyPurgeHelper.OnFailuresProcessing;
				RvFamilyPurge.App.Core.UiControlledApplication.DialogBoxShowing += FamilyPurgeHelper.OnDialogBoxShowing;
				PurgeViews.ProgressDialog notificationWindow = RevitCore.RevitUtilities.GetProgressDialog();
				// The progress total is the number of checked families when the run starts.
				notificationWindow.Start(RvFamilyPurge.App.Core, LocalizedStrings.GetString90(), RvFamilyPurge.App.Data.FamModel.AllChecked.Count, LocalizedStrings.GetString12(), null, null);
				RvFamilyPurge.App.Core.WorkflowState = PurgeTypes.WorkflowState.Processing;
				// A false result means the user cancelled or AllChecked was null; both cases are
				// recorded as a cancelled run.
				if (PurgeSelectedFamilies(doc, list))
				{
					RvFamilyPurge.App.Data.Executed = true;
					RvFamilyPurge.App.Pending = PurgeTypes.PendingAction.Completed;
					FamilyPurgeHelper.AppendLog(LocalizedStrings.GetString91(), null);
				}
				else
				{
					RvFamilyPurge.App.Pending = PurgeTypes.PendingAction.Cancelled;
					RvFamilyPurge.App.Core.WorkflowState = PurgeTypes.WorkflowState.Cancelled;
					FamilyPurgeHelper.AppendLog(LocalizedStrings.GetString92(), null);
				}
				notificationWindow.CloseIfOpen();
				app.FailuresProcessing -= FamilyPurgeHelper.OnFailuresProcessing;
				RvFamilyPurge.App.Core.UiControlledApplication.DialogBoxShowing -= FamilyPurgeHelper.OnDialogBoxShowing;
				if (list.Any())
				{
					RvFamilyPurge.App.Core.ShowWindow(new ResultWindow(list), false);
				}
				foreach (Autodesk.Revit.DB.Document document in app.Documents)
				{
					if (document.IsFamilyDocument)
					{
						FamilyPurgeHelper.CloseDocument(document);
					}
				}
				RvFamilyPurge.App.ScanFamilies(RvFamilyPurge.App.Core.UiApplication);
				if (RvFamilyPurge.App.OpenWindow != null)
				{
					RvFamilyPurge.App.ScanFamilies(RvFamilyPurge.App.Core.UiApplication);
				}
			}
		}

		/// <summary>
		/// Walks AllChecked by index, skipping null entries without advancing the progress. An id
		/// that cannot be resolved or points to a missing element counts as already cleaned, so a
		/// family deleted since the last scan is still recorded as cleaned and unchecked.
		/// </summary>
		private static bool PurgeSelectedFamilies(Autodesk.Revit.DB.Document doc, List<FamInfo> failed)
		{
			PurgeViews.ProgressDialog notificationWindow = RevitCore.RevitUtilities.GetProgressDialog();
			ObservableCollection<FamInfo> allChecked = RvFamilyPurge.App.Data?.FamModel?.AllChecked;
			bool result;
			if (allChecked == null)
			{
				notificationWindow.CloseIfOpen();
				result = false;
			}
			else
			{
				IFamilyLoadOptions familyLoadOptions = new PurgeTypes.FamilyLoadOptions();
				for (int i = 0; i < allChecked.Count; i++)
				{
					// Past the handle limit the remaining families are skipped; the confirm window
					// below says so, and the ids are still refreshed.
					if (FamilyPurgeHelper.GetHandleCount() > FamilyPurgeHelper.MaxHandleCount)
					{
						break;
					}
					if (notificationWindow.IsCancelled())
					{
						notificationWindow.CloseIfOpen();
						return false;
					}
					FamInfo fam = allChecked[i];
					if (fam != null)
					{
						if (notificationWindow.Advance(LocalizedStrings.GetString98() + fam.Name) == PurgeTypes.ProgressStatus.Cancelled)
						{
							notificationWindow.CloseIfOpen();
							return false;
						}
						Element element = null;
						try
						{
							element = doc.GetElement(new ElementId((long)fam.IdInt));
						}
						catch (Exception)
						{
							fam.Cleaned = true;
							fam.IsChecked = false;
							AddCleanedItem(fam);
							continue;
						}
						if (element == null || !element.IsValidObject)
						{
							fam.Cleaned = true;
							fam.IsChecked = false;
							AddCleanedItem(fam);
						}
						else
						{
							// An element that is not a Family gets no record and stays checked.
							Family family = element as Family;
							if (family != null)
							{
								try
								{
									Autodesk.Revit.DB.Document document = doc.EditFamily(family);
									if (document == null || !document.IsValidObject)
									{
										// When EditFamily gives back no usable document, the
										// family is skipped with no cleaned or failed record.
										continue;
									}
									using (document)
									{
										FamilyPurgeHelper.AppendLog(LocalizedStrings.GetString97() + document.Title, null);
										FamilyPurgeHelper.PurgeFamilies(document, familyLoadOptions, null);
										if (document != null && document.IsValidObject)
										{
											try
											{
												// Purged content reaches the project only through
												// this reload. A reload failure closes the family
												// document and lists the family as failed below.
												document.LoadFamily(doc, familyLoadOptions);
											}
											catch (Exception)
											{
												document.Close(false);
												throw;
											}
											document.Close(false);
										}
									}
								}
								catch (Exception)
								{
									// Any exception from EditFamily, the purge or the reload lands
									// here; the family is listed as failed and stays checked.
									failed.Add(fam);
									continue;
								}
								fam.Cleaned = true;
								fam.IsChecked = false;
								AddCleanedItem(fam);
							}
						}
					}
				}
				if (FamilyPurgeHelper.GetHandleCount() > FamilyPurgeHelper.MaxHandleCount)
				{
					RvFamilyPurge.App.Core.ShowWindow(new ConfirmWindow(), true);
				}
				// Runs only when the loop finishes or stops at the handle limit; a cancel returns
				// before the ids are refreshed.
				RefreshFamilyIds(doc);
				notificationWindow.CloseIfOpen();
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Builds a map from family name to current element id, and when two families share a name
		/// the last one wins. Each FamInfo whose name is in the map takes that id, and others keep
		/// their old one. For example, a FamInfo "Door" with IdInt 100 and a project family "Door"
		/// with id 250 ends with IdInt 250. Does nothing for a null or invalid document.
		/// </summary>
		public static void RefreshFamilyIds(Autodesk.Revit.DB.Document doc)
		{
			if (doc != null && doc.IsValidObject)
			{
				Dictionary<string, int> dictionary = new Dictionary<string, int>();
				foreach (Autodesk.Revit.DB.Family family in new FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.Family)))
				{
					dictionary[family.Name] = RevitConversions.ElementIdConverter.GetId(family.Id);
				}
				foreach (FamInfo famInfo in RvFamilyPurge.App.Data.FamModel.FamCollection)
				{
					int idInt;
					if (dictionary.TryGetValue(famInfo.Name, out idInt))
					{
						famInfo.IdInt = idInt;
					}
				}
			}
		}

		/// <summary>
		/// LegalName is the family name passed through ReplaceInvalidFileNameChars, and DocKey is
		/// copied as it is.
		/// </summary>
		private static void AddCleanedItem(FamInfo fam)
		{
			RvFamilyPurge.App.Data.CleanedFamItems.Add(new CleanedFamItem
			{
				DocKey = fam.DocKey,
				LegalName = FamilyPurgeHelper.ReplaceInvalidFileNameChars(fam.Name)
			});
		}
	}
}
