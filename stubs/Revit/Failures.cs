// A stand-in for Revit's API (failure handling in Autodesk.Revit.DB and its events), not Revit:
// it records what the add-in does with the failures that whoever builds them hands in.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// In this stub failure messages are built from plain values, and calls on the accessor are
    /// only recorded in lists that tests can read back.
    /// </summary>
    public enum FailureSeverity { None, Warning, Error, DocumentCorruption }
    public enum FailureProcessingResult { Continue, ProceedWithCommit, ProceedWithRollBack, WaitForUserInput }

    public interface IFailuresProcessor
    {
        void Dismiss(Document document);
        FailureProcessingResult ProcessFailures(FailuresAccessor failuresAccessor);
    }

    public class FailureMessageAccessor
    {
        private readonly FailureSeverity _severity;
        private readonly string _description;
        private readonly ICollection<ElementId> _failingElementIds;
        private readonly string _resolutionCaption;

        /// <summary>A null resolution caption means the failure has no resolution.</summary>
        public FailureMessageAccessor(FailureSeverity severity, string description, ICollection<ElementId> failingElementIds, string resolutionCaption)
        {
            _severity = severity;
            _description = description;
            _failingElementIds = failingElementIds;
            _resolutionCaption = resolutionCaption;
        }

        public FailureSeverity GetSeverity() => _severity;
        public string GetDescriptionText() => _description;
        public ICollection<ElementId> GetFailingElementIds() => _failingElementIds;
        public bool HasResolutions() => _resolutionCaption != null;
        public string GetDefaultResolutionCaption() => _resolutionCaption;
    }

    public class FailuresAccessor
    {
        private readonly string _transactionName;
        private readonly IList<FailureMessageAccessor> _messages;

        public FailuresAccessor(string transactionName, IList<FailureMessageAccessor> messages)
        {
            _transactionName = transactionName;
            _messages = messages;
        }

        public List<FailureMessageAccessor> DeletedWarnings { get; } = new List<FailureMessageAccessor>();
        public List<FailureMessageAccessor> ResolvedFailures { get; } = new List<FailureMessageAccessor>();
        public IList<FailureMessageAccessor> GetFailureMessages() => _messages;
        public string GetTransactionName() => _transactionName;
        /// <summary>
        /// This stub only adds the warning to DeletedWarnings, and GetFailureMessages still returns
        /// it, whereas Revit removes the warning from the failures being processed.
        /// </summary>
        public void DeleteWarning(FailureMessageAccessor message) => DeletedWarnings.Add(message);
        public void ResolveFailure(FailureMessageAccessor message) => ResolvedFailures.Add(message);
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class FailuresProcessingEventArgs : EventArgs
    {
        private readonly FailuresAccessor _accessor;
        private FailureProcessingResult _result;
        public FailuresProcessingEventArgs(FailuresAccessor accessor) { _accessor = accessor; }
        public FailuresAccessor GetFailuresAccessor() => _accessor;
        public void SetProcessingResult(FailureProcessingResult result) => _result = result;
        public FailureProcessingResult GetProcessingResult() => _result;
    }
}
