/*
 * Revit failure processor that walks every failure message raised in a transaction and deletes the
 * warnings or resolves the errors, depending on two flags on the shared App.Data.MainModel that
 * the main window sets before a purge. Failures of any other severity are left alone.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace RvFamilyPurge
{
    public class FailureProcessor : IFailuresProcessor
    {
        public void Dismiss(Document doc)
        {
        }

        /// <summary>
        /// Deletes warnings and resolves errors raised during Transactions or TransactionGroups, as chosen by the user.
        /// </summary>
        public FailureProcessingResult ProcessFailures(FailuresAccessor failuresAccessor)
        {
            IList<FailureMessageAccessor> messages = failuresAccessor.GetFailureMessages();
            // With no messages, Continue lets Revit finish normally. Once any message exists,
            // ProceedWithCommit is returned even if both flags are off.
            if (messages.Count == 0) return FailureProcessingResult.Continue;

            foreach (FailureMessageAccessor fma in messages)
            {
                FailureSeverity failSeverity = fma.GetSeverity();
                if (failSeverity == FailureSeverity.Warning)
                {
                    if (App.Data.MainModel.DismissWarnings) failuresAccessor.DeleteWarning(fma);
                }
                else if (failSeverity == FailureSeverity.Error)
                {
                    if (App.Data.MainModel.DismissErrors) failuresAccessor.ResolveFailure(fma);
                }
            }

            return FailureProcessingResult.ProceedWithCommit;

        }
    }
}
