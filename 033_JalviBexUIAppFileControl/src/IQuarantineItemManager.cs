using JalviBex.Api;

namespace JalviBex.UI.AppFileControl
{
    internal interface IQuarantineItemManager
    {
        SubmissionResult SubmitItem(int id, string email, string comments);
    }

    internal interface IQuarantineItemSubmitter
    {
        void SubmitItem(int itemId);
    }
}
