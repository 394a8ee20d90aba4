// A stand-in for Revit's API (Autodesk.Revit.UI and its events), not Revit: the user interface
// records what the add-in gives it and does no more.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// Ribbon panels, push buttons, task dialogs and external events only keep what the add-in
    /// hands them, so tests can read back Shown, Items, ContextualHelp and RaiseCount instead of
    /// seeing anything happen.
    /// </summary>
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }
    public enum TaskDialogResult { None, Ok, Cancel }
    public enum ContextualHelpType { None, Url }
    public enum ExternalEventRequest { Accepted, Denied }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }

    public class TaskDialog
    {
        /// <summary>Every dialog shown, as its title and text.</summary>
        public static List<(string Title, string Text)> Shown { get; } = new List<(string, string)>();

        /// <summary>
        /// Each call is added to Shown and returns Ok at once with no dialog, whereas Revit shows a
        /// modal dialog and returns the button the user picked.
        /// </summary>
        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            Shown.Add((title, mainInstruction));
            return TaskDialogResult.Ok;
        }
    }

    public class UIView { }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; }
        public Document Document { get; }
        public IList<UIView> GetOpenUIViews() => Document.OpenUIViews;
    }

    public class UIApplication
    {
        public UIApplication(Application application) { Application = application; }
        public Application Application { get; }
        public UIDocument ActiveUIDocument { get; set; }

        /// <summary>Opens the saved document in a view of its own and makes it the active one.</summary>
        public UIDocument OpenAndActivateDocument(string path)
        {
            Document document = Application.OpenDocumentFile(path);
            document.OpenUIViews.Add(new UIView());
            return ActiveUIDocument = new UIDocument(document);
        }
    }

    public class UIControlledApplication
    {
        private readonly List<RibbonPanel> _panels = new List<RibbonPanel>();
        public ControlledApplication ControlledApplication { get; } = new ControlledApplication();
#pragma warning disable CS0067 // raised by Revit, which this stand-in doesn't run
        public event EventHandler<Events.DialogBoxShowingEventArgs> DialogBoxShowing;
#pragma warning restore CS0067
        public List<RibbonPanel> GetRibbonPanels() => _panels.ToList();

        /// <summary>
        /// A second panel with a name already in use is simply added here, whereas Revit throws
        /// when the panel name already exists.
        /// </summary>
        public RibbonPanel CreateRibbonPanel(string panelName)
        {
            RibbonPanel panel = new RibbonPanel(panelName);
            _panels.Add(panel);
            return panel;
        }
    }

    public class RibbonPanel
    {
        internal RibbonPanel(string name) { Name = name; }
        public string Name { get; }
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            RibbonItem item = itemData is PushButtonData data ? new PushButton(data) : new RibbonItem();
            Items.Add(item);
            return item;
        }
    }

    public class RibbonItemData { }

    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className)
        {
            Name = name;
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string Name { get; }
        public string Text { get; }
        public string AssemblyName { get; }
        public string ClassName { get; }
    }

    public class RibbonItem
    {
        public string ToolTip { get; set; }
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(PushButtonData data) { AssemblyName = data.AssemblyName; ClassName = data.ClassName; }
        public string AssemblyName { get; }
        public string ClassName { get; }
        public ImageSource LargeImage { get; set; }
        public ImageSource Image { get; set; }
        public ContextualHelp ContextualHelp { get; private set; }
        public void SetContextualHelp(ContextualHelp contextualHelp) => ContextualHelp = contextualHelp;
    }

    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType helpType, string helpPath) { HelpType = helpType; HelpPath = helpPath; }
        public ContextualHelpType HelpType { get; }
        public string HelpPath { get; }
    }

    public class ExternalEvent
    {
        private ExternalEvent(IExternalEventHandler handler) { Handler = handler; }
        public IExternalEventHandler Handler { get; }
        /// <summary>How often the event was raised; Revit would call the handler's Execute later.</summary>
        public int RaiseCount { get; private set; }
        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        public ExternalEventRequest Raise()
        {
            RaiseCount++;
            return ExternalEventRequest.Accepted;
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class DialogBoxShowingEventArgs : EventArgs
    {
        /// <summary>The result the handler chose for the dialog, if any.</summary>
        public int? OverriddenResult { get; private set; }
        public void OverrideResult(int resultCode) => OverriddenResult = resultCode;
    }

    public class TaskDialogShowingEventArgs : DialogBoxShowingEventArgs
    {
        public TaskDialogShowingEventArgs(string message) { Message = message; }
        public string Message { get; }
    }
}
