using System;
using System.Diagnostics;
using Autodesk.Revit.UI;

namespace RevitCore
{
    /// <summary>
    /// Reports an error that a command or event caught.
    /// </summary>
    public class ErrorReporter
    {
        private readonly RevitUtilities _core;

        public ErrorReporter(RevitUtilities core)
        {
            _core = core;
        }

        /// <summary>
        /// With show, the user sees the message and the add-in's version; the error is traced
        /// either way.
        /// </summary>
        public void Report(Exception exception, string version, bool show)
        {
            Trace.WriteLine(exception);
            if (show) TaskDialog.Show(_core.AppName, exception.Message + Environment.NewLine + version);
        }
    }
}
