/*
 * Purges family files found on disk in the folders listed in the main model, saving each one back
 * compacted. Execute collects the files and stops with a message if there are none or if
 * CloseUnviewedFamilyDocuments returns true. Otherwise it starts a new log file, attaches failure
 * and dialog handlers, and starts the progress dialog. It then calls PurgeFiles, which reads the
 * static fields that Execute has just assigned, so Execute must run first. The outcome sets the
 * app's pending action and workflow state, files that fail to open go to a result window, open
 * family documents are closed and families are rescanned.
 */
using App.Strings;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using ResultDialogs;
using RvFamilyPurge;
using RvFamilyPurge.DataModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace FamilyPurge
{
	internal class FilePurgeJob
	{
		/// <summary>
		/// Host document whose PathName becomes the DocKey of entries for files that fail to open;
		/// assigned by Execute before PurgeFiles reads it.
		/// </summary>
		private static Autodesk.Revit.DB.Document _document;

		/// <summary>
		/// PurgeFiles opens every family file through this application, so it must be assigned
		/// first.
		/// </summary>
		private static Autodesk.Revit.ApplicationServices.Application _application;

		private static UIApplication _uiApplication;

		public static void Execute(Autodesk.Revit.DB.Document doc, Autodesk.Revit.ApplicationServices.Application app, UIApplication uiApp)
		{
			_document = doc;
			_application = app;
			_uiApplication = uiApp;
			List<string> list = CollectFamilyFiles();
			if (!list.Any())
			{
				MessageBox.Show(LocalizedStrings.GetString84(), LocalizedStrings.GetString12(), MessageBoxButton.OK, MessageBoxImage.Information);
			}
			else
			{
				if (FamilyPurgeHelper.CloseUnviewedFamilyDocuments(_document, app))
				{
					MessageBox.Show(LocalizedStrings.GetString85(), LocalizedStrings.GetString12(), MessageBoxButton.OK, MessageBoxImage.Information);
				}
				else
				{
					// Cleared so a flag left by an earlier run does not carry into this batch.
					FamilyPurgeHelper.FailuresHandled = false;
					List<FamInfo> list2 = new List<FamInfo>();
					string folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
					string text = DateTime.Now.ToString(LocalizedStrings.GetString86());
					// The log name joins a localized prefix, the current time in a localized
					// format and a suffix, and it lives in My Documents; WriteAllText replaces any
					// file with the same name.
					FamilyPurgeHelper.LogFilePath = System.IO.Path.Combine(folderPath, LocalizedStrings.GetString87() + text + LocalizedStrings.GetString88());
					File.WriteAllText(FamilyPurgeHelper.LogFilePath, FamilyPurgeHelper.GetLogPrefix() + LocalizedStrings.GetString89());
					// These handlers are attached only for the length of the batch and detached
					// again once PurgeFiles returns or throws.
					app.FailuresProcessing += FamilyPurgeHelper.OnFailuresProcessing;
					RvFamilyPurge.App.Core.UiControlledApplication.DialogBoxShowing += FamilyPurgeHelper.OnDialogBoxShowing;
					PurgeViews.ProgressDialog notificationWindow = RevitCore.RevitUtilities.GetProgressDialog();
					// The progress total is the number of collected files; PurgeFiles gets the
					// dialog again through the same call in order to advance it.
					notificationWindow.Start(RvFamilyPurge.App.Core, LocalizedStrings.GetString90(), list.Count, LocalizedStrings.GetString12(), null, null);
					RvFamilyPurge.App.Core.WorkflowState = PurgeTypes.WorkflowState.Processing;
					// If PurgeFiles throws, the finally block still detaches the handlers, but the
					// exception leaves Execute before any state update, logging or cleanup below.
					bool completed;
					try
					{
						completed = PurgeFiles(list, list2);
					}
					finally
					{
						app.FailuresProcessing -= FamilyPurgeHelper.OnFailuresProcessing;
						RvFamilyPurge.App.Core.UiControlledApplication.DialogBoxShowing -= FamilyPurgeHelper.OnDialogBoxShowing;
					}
					// Also true when PurgeFiles stopped early at the handle limit, so that run is
					// recorded as completed.
					if (completed)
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
					// The list fills only when opening a file throws, so the result window appears
					// only in that case.
					if (list2.Any())
					{
						RvFamilyPurge.App.Core.ShowWindow(new ResultWindow(list2), false);
					}
					// Closes every family document open in the application, not only the ones this
					// batch opened.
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
		}

		/// <summary>
		/// Returns false only when the user cancels. For each file it checks, in order, the handle
		/// limit, cancellation, existence, the read-only flag, whether the header can be read and
		/// the saved version. Any file that fails a check only advances the progress with a
		/// message.
		/// </summary>
		private static bool PurgeFiles(List<string> files, List<FamInfo> failed)
		{
			PurgeViews.ProgressDialog notificationWindow = RevitCore.RevitUtilities.GetProgressDialog();
			SaveOptions saveOptions = new SaveOptions
			{
				Compact = true
			};
			IFamilyLoadOptions familyLoadOptions = new PurgeTypes.FamilyLoadOptions();
			foreach (string text in files)
			{
				// Past the handle limit the remaining files are skipped, and the confirm window
				// below says so. The result is still true, so the run is recorded as completed
				// rather than cancelled.
				if (FamilyPurgeHelper.GetHandleCount() > FamilyPurgeHelper.MaxHandleCount)
				{
					break;
				}
				if (notificationWindow.IsCancelled())
				{
					notificationWindow.CloseIfOpen();
					return false;
				}
				FileInfo fileInfo = new FileInfo(text);
				string fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(text);
				if (!fileInfo.Exists)
				{
					notificationWindow.Advance(LocalizedStrings.GetString93() + fileNameWithoutExtension);
				}
				else
				{
					if (fileInfo.IsReadOnly)
					{
						notificationWindow.Advance(LocalizedStrings.GetString94() + fileNameWithoutExtension);
					}
					else
					{
						bool savedInCurrentVersion;
						try
						{
							// A file whose header BasicFileInfo cannot read is reported and
							// skipped without being opened.
							savedInCurrentVersion = BasicFileInfo.Extract(text).IsSavedInCurrentVersion;
						}
						catch
						{
							notificationWindow.Advance(LocalizedStrings.GetString96() + fileNameWithoutExtension);
							continue;
						}
						// Files saved in another version are never opened, so they are not
						// upgraded or rewritten.
						if (!savedInCurrentVersion)
						{
							notificationWindow.Advance(LocalizedStrings.GetString95() + fileNameWithoutExtension);
						}
						else
						{
							Autodesk.Revit.DB.Document document = null;
							try
							{
								// A null result skips the file without advancing the progress or
								// logging it.
								document = _application.OpenDocumentFile(text);
								if (document == null)
								{
									continue;
								}
							}
							catch (Exception)
							{
								FamInfo item = new FamInfo
								{
									Name = fileNameWithoutExtension,
									Cleaned = false,
									DocKey = _document.PathName,
									CatName = document?.OwnerFamily?.Category?.Name
								};
								failed.Add(item);
							}
							FamilyPurgeHelper.AppendLog(LocalizedStrings.GetString97() + fileNameWithoutExtension, null);
							if (notificationWindow.Advance(LocalizedStrings.GetString98() + fileNameWithoutExtension) == PurgeTypes.ProgressStatus.Cancelled)
							{
								notificationWindow.CloseIfOpen();
								return false;
							}
							if (document != null)
							{
								FamilyPurgeHelper.PurgeFamilies(document, familyLoadOptions, null);
								// Purging can leave the document invalid, and in that case it is
								// neither saved nor closed here.
								if (document.IsValidObject)
								{
									string pathName = document.PathName;
									if (!string.IsNullOrEmpty(pathName))
									{
										// A file that became read-only since the earlier check is
										// closed without saving.
										if (new FileInfo(pathName).IsReadOnly)
										{
											FamilyPurgeHelper.CloseDocument(document);
											continue;
										}
									}
									try
									{
										document.Save(saveOptions);
									}
									catch (Autodesk.Revit.Exceptions.FileAccessException)
									{
									}
									FamilyPurgeHelper.CloseDocument(document);
								}
							}
						}
					}
				}
			}
			if (FamilyPurgeHelper.GetHandleCount() > FamilyPurgeHelper.MaxHandleCount)
			{
				RvFamilyPurge.App.Core.ShowWindow(new ConfirmWindow(), true);
			}
			notificationWindow.CloseIfOpen();
			return true;
		}

		/// <summary>
		/// Returns each folder's matches in folder order; Directory.GetFiles throws for a missing
		/// folder, and that exception leaves Execute before any setup. With SkipBackups set, files
		/// that HasVersionSuffix flags are removed.
		/// </summary>
		private static List<string> CollectFamilyFiles()
		{
			List<string> list = new List<string>();
			foreach (string path in RvFamilyPurge.App.Data.MainModel.FoldersToPurge)
			{
				List<string> list2 = new List<string>();
				if (RvFamilyPurge.App.Data.MainModel.PurgeSubfolders)
				{
					list2 = Directory.GetFiles(path, LocalizedStrings.GetString99(), System.IO.SearchOption.AllDirectories).ToList();
				}
				else
				{
					list2 = Directory.GetFiles(path, LocalizedStrings.GetString99()).ToList();
				}
				if (RvFamilyPurge.App.Data.MainModel.SkipBackups)
				{
					list2 = list2.Where(file => !FamilyPurgeHelper.HasVersionSuffix(file)).ToList();
				}
				list.AddRange(list2);
			}
			return list;
		}
	}
}
