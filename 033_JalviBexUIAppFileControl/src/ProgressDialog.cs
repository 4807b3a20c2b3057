/*
 * Runs an IAsyncBatch behind a modal progress window owned by the given window and reports whether
 * it ran without errors.
 */
using System.Windows;
using JalviBex.UI.AppFileControl.Helpers;
using JalviBex.UI.AppFileControl.Model;
using JalviBex.UI.AppFileControl.View;
using JalviBex.UI.AppFileControl.ViewModel;

namespace JalviBex.UI.AppFileControl
{
    internal class ProgressDialog : IProgressDialog
    {
        private readonly IUiActionExecutor _uiActionExecutor;
        private readonly IResourceLoader _resourceLoader;
        private readonly Window _parentWindow;

        public ProgressDialog(IUiActionExecutor uiActionExecutor, IResourceLoader resourceLoader, Window 
parentWindow)
        {
            _uiActionExecutor = uiActionExecutor;
            _resourceLoader = resourceLoader;
            _parentWindow = parentWindow;
        }
        
        public bool RunAsyncBatch(IAsyncBatch batch)
        {
            var view = new ProgressDialogView
            { 
                Owner = _parentWindow,
                DataContext = new ProgressDialogViewModel(batch, _uiActionExecutor, _resourceLoader)
            };

            // Handlers are attached before ShowDialog because that call blocks. A completion that
            // was not canceled sets DialogResult to true through the UI action executor, which
            // closes the window; a canceled completion does nothing here.
            batch.Completed += (canceled) =>
            {
                if (!canceled)
                {
                    _uiActionExecutor.ExecuteAsync(() =>
                    {
                        view.DialogResult = true;
                    });
                }                
            };
            
            // Starts true and turns false on the first progress report that carries an error, and
            // never turns back. One error makes the whole run return false even after it
            // completes.
            var result = true;
            batch.Progress += (error) =>
            {
                if (error)
                {
                    result = false;
                }
            };

            // Show the dialog; if canceled, ensure to cancel the batch
            if (!view.ShowDialog().GetValueOrDefault())
            {
                // A false or null dialog result, such as the user closing the window, cancels the
                // batch; the returned value still reflects only the errors seen.
                batch.Cancel();
            }

            return result;
        }
    }
}
