using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    /// <summary>
    /// Does what Revit does with the add-in and no more, on the Revit stand-in: it reads the
    /// manifest, starts the application class it names, then runs the command of the button that
    /// OnStartup added on a small project. It needs Windows: OnStartup and the windows use WPF.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            XElement addIn = XDocument.Load(Path.Combine(folder, "RvFamilyPurge.addin")).Root.Element("AddIn");
            Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, (string)addIn.Element("Assembly")));
            Type appType = assembly.GetType((string)addIn.Element("FullClassName"));
            IExternalApplication addInApp = (IExternalApplication)Activator.CreateInstance(appType, true);
            UIControlledApplication controlled = new UIControlledApplication();
            Console.WriteLine("OnStartup: " + addInApp.OnStartup(controlled));

            PushButton button = controlled.GetRibbonPanels().SelectMany(p => p.Items).OfType<PushButton>().First();
            IExternalCommand command = (IExternalCommand)Activator.CreateInstance(assembly.GetType(button.ClassName));
            Application app = new Application();
            UIApplication uiApp = new UIApplication(app) { ActiveUIDocument = new UIDocument(BuildProject(app)) };
            string message = null;
            Console.WriteLine("Execute: " + command.Execute(new ExternalCommandData { Application = uiApp }, ref message, new ElementSet()));

            Console.WriteLine("OnShutdown: " + addInApp.OnShutdown(controlled));
        }

        /// <summary>
        /// A project with a few editable families, each with a document of its own that holds a
        /// family type that nothing uses.
        /// </summary>
        private static Document BuildProject(Application app)
        {
            Document project = new Document(app, "Project", false);
            foreach (string name in new[] { "Door", "Window", "Chair" })
            {
                Document family = new Document(app, name + ".rfa", true);
                Category category = family.Add(new Category { Name = name + "s", CategoryType = CategoryType.Model });
                family.OwnerFamily = new Family { Name = name, FamilyCategory = category };
                family.Add(new FamilySymbol { Name = name + " type" });
                project.Add(new Family { Name = name, FamilyCategory = project.Add(new Category { Name = name + "s" }), FamilyDocument = family });
            }
            return project;
        }
    }
}
