/*
 * Builds CanExecuteInfo values by turning a resource id into display text that is prefixed with a
 * shared header string, both loaded through the injected resource loader.
 */
namespace JalviBex.SwupUI.Helpers
{
    internal class CanExecuteInfoProvider
    {
        private readonly IResourceLoader _resourceLoader;

        public CanExecuteInfoProvider(IResourceLoader resourceLoader)
        {
            _resourceLoader = resourceLoader;
        }

        public CanExecuteInfo GetCanExecuteInfo(bool canExecute, string reasonStringId)
        {
            return new CanExecuteInfo(canExecute, BuildReasonText(reasonStringId));
        }

        private string BuildReasonText(string reasonStringId)
        {
            // A null id means no reason at all, so an available command carries a null Reason
            // rather than a lone header.
            if (reasonStringId == null)
            {
                return null;
            }

            var reasonHeader = _resourceLoader.LoadString("SwupUI.UnavailableOperation");
            var reasonText = _resourceLoader.LoadString(reasonStringId);
            // Header and reason are joined with one space; a missing resource still yields text,
            // because LoadString falls back to a marker string.
            return $"{reasonHeader} {reasonText}";
        }
    }
}
