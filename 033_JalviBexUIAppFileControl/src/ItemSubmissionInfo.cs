/*
 * Mutable record of one submission: the quarantine id, the user's email and comments, and the
 * outcome or error once known.
 */
using JalviBex.Api;

namespace JalviBex.UI.AppFileControl
{
    public class ItemSubmissionInfo
    {
        /// <summary>
        /// Email and comments start empty rather than null, so readers can use them without a null
        /// check.
        /// </summary>
        public string EmailAddress { get; set; } = string.Empty;

        public string Comments { get; set; } = string.Empty;

        public ItemSubmissionInfo(int quarantineId)
        {
            QuarantineId = quarantineId;
        }
        
        public int QuarantineId { get; set; }
        public SubmissionResult SubmissionResult { get; set; }
        public ScanApiError SubmissionError { get; set; }
    }
}
