namespace JalviBex.UI.AppFileControl.ViewModel
{
    internal enum ItemSubmissionPhase
    {
        CollectingInformation,
        SubmittingToCloud,
        PresentingResults
    }

    internal enum SubmitStatus
    {
        Failed,
        SuccessClean,
        SuccessInfected
    }
}
