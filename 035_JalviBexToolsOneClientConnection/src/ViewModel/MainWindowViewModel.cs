/*
 * Drives a step-by-step wizard over seven page view models that share one Model.Data instance.
 * Moving between pages goes through SelectedTabIndex. Its setter detaches from the old page's
 * background worker, then attaches to the new page's worker and starts it. It also rebuilds the
 * Commands list that the window shows. Back and Next move past pages that report CanSkip. Cancel
 * and the disposal of finished workers run through ExecuteAsync, which turns IsEnabled off until
 * every pending call completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Shell;

using static JalviBex.Tools.OneClient.ConnectionChecker.LocalizationHelper;

namespace JalviBex.Tools.OneClient.ConnectionChecker.ViewModel {
    internal class MainWindowViewModel : NotifyPropertyChangedBase {
        readonly Action _closeAction;
        /// <summary>
        /// Holds the commands for the current page: the page's own commands, then Cancel for worker
        /// pages, then Back, then Close on the last page or Next on any other.
        /// </summary>
        IEnumerable<NamedCommand> _commands;
        /// <summary>
        /// Counts ExecuteAsync calls still awaiting their task; Close stays unavailable on a worker
        /// page while this is above zero.
        /// </summary>
        int _asyncTaskCount;

        public MainWindowViewModel( Model.Data data,
                                    Action closeAction,
                                    Task serviceInstallationTask ) {
            _closeAction = closeAction;
            
            BackCommand = new NamedCommand( localizationId: "ConnectionChecker.Window.BackButton",
                                            canExecute: CanGoBack,
                                            execute: GoBack );

            NextCommand = new NamedCommand( localizationId: "ConnectionChecker.Window.NextButton",
                                            canExecute: CanGoNext,
                                            execute: GoNext );

            CloseCommand = new NamedCommand(localizationId: "ConnectionChecker.Window.CloseButton",
                                            canExecute: CanClose,
                                            execute: Close );
            
            CancelCommand = new NamedCommand(localizationId: "ConnectionChecker.Window.CancelButton",
                                            canExecute: CanCancel,
                                            execute: Cancel );

            Pages = new IWizardPage[] {
                new ProductsViewModel( data ),
                new EnvironmentsViewModel( data ),
                new CustomProxiesViewModel( data ),
                new CustomEndPointsViewModel( data ),
                new UsersViewModel( data ),
                new RequestViewModel( data ),
                new ResponseViewModel( data, serviceInstallationTask ),
            };

            // Page 0 is selected first so its commands and worker are set up before any skip
            // decision is made.
            SelectedTabIndex = 0;
            // If the first page needs no input, the wizard goes straight on to the first page that
            // does.
            if( SelectedPage.CanSkip )
                GoNext();
        }

        public IEnumerable<NamedCommand> Commands {
            get => _commands;
            private set => Set( ref _commands, value );
        }

        public NamedCommand BackCommand { get; }

        private bool CanGoBack() {
            if( IsFirstPage )
                return false;
            if( SelectedPage is IBackgroundWorker bw && bw.IsWorking )
                return false;
            return true;
        }

        /// <summary>
        /// Each pass moves back one page and stops on the first page that can't be skipped;
        /// CanGoBack turns false at index 0, so the index never goes below 0.
        /// </summary>
        private void GoBack( ) {
            while( CanGoBack( ) && --SelectedTabIndex >= 0)
                if( !SelectedPage.CanSkip )
                    break;
        }

        public NamedCommand NextCommand { get; }

        private bool CanGoNext( ) {
            if( IsLastPage ||
                !SelectedPage.CanGoNext ||
                SelectedPage is IBackgroundWorker bw &&bw.IsWorking ) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Moves forward past skippable pages. The loop stops early on a skippable page whose
        /// CanGoNext is false. It can't run past the end because CanGoNext is false on the last
        /// page.
        /// </summary>
        private void GoNext( ) {
            while( CanGoNext( ) && ++SelectedTabIndex < Pages.Length)
                if( !SelectedPage.CanSkip )
                    break;
        }

        public NamedCommand CloseCommand { get; }

        private bool CanClose( ) {
            // A page without a worker can always be closed; a worker page needs its work and all
            // pending async calls to have finished.
            return !( SelectedPage is IBackgroundWorker bw ) ||
                   !bw.IsWorking && _asyncTaskCount == 0;
        }

        private void Close( ) {
            // Setting -1 first detaches the current page's worker events and resets the taskbar
            // progress before the window is closed.
            SelectedTabIndex = -1;
            _closeAction?.Invoke();
        }

        public NamedCommand CancelCommand { get; }

        public bool CanCancel( ) {
            return SelectedPage is IBackgroundWorker bw && bw.IsWorking;
        }

        public void Cancel( ) {
            if( CanCancel( ) ) {
                // Set before cancelling so progress reports arriving during the cancel show the
                // Paused state instead of Normal.
                Canceled = true;
                ExecuteAsync(
                    asyncFunc: (SelectedPage as IBackgroundWorker).CancelAsync
                );
            }
        }

        public bool Canceled { get; private set; }

        public IWizardPage[] Pages { get; }

        public bool IsFirstPage => SelectedTabIndex == 0;
        public bool IsLastPage => SelectedTabIndex == Pages.Length - 1;

        int _selectedTabIndex = -1;
        public int SelectedTabIndex {
            get => _selectedTabIndex;
            set {
                // The old page is read before the index changes, so its handlers are removed from
                // the page being left.
                if (SelectedTabIndex != -1 &&
                    SelectedPage is IBackgroundWorker bw ) {
                    bw.ProgressChanged -= OnBackgroundProgressChanged;
                    bw.WorkFinished -= OnBackgroundWorkFinished;
                    ProgressState = TaskbarItemProgressState.None;
                }

                Set( ref _selectedTabIndex, value );

                // Index -1 means no page; nothing is attached and Commands keeps its previous
                // value.
                if( _selectedTabIndex != -1) {
                    IEnumerable<NamedCommand> commands = SelectedPage.Commands ?? Enumerable.Empty<NamedCommand>();
                    if (SelectedPage is IBackgroundWorker bw2) {
                        ProgressState = TaskbarItemProgressState.Indeterminate;
                        bw2.ProgressChanged += OnBackgroundProgressChanged;
                        bw2.WorkFinished += OnBackgroundWorkFinished;
                        // Starting the work is not awaited; progress and completion arrive only
                        // through the two handlers attached above.
                        bw2.DoWorkAsync();
                        commands = commands.Append( CancelCommand );
                    }
                    Commands = commands.Append( BackCommand )
                                        .Append(IsLastPage ? CloseCommand : NextCommand);
                }
            }
        }

        private void OnBackgroundProgressChanged( object sender, EventArgs e ) {
            IBackgroundWorker backgroundWorker = (IBackgroundWorker)sender;
            // A null progress means indeterminate. A negative value marks an error, and its
            // magnitude is shown, so -0.4 gives ProgressValue 0.4 with the Error state.
            if( backgroundWorker.Progress.HasValue ) {
                if( backgroundWorker.Progress.Value >= 0.0 ) {
                    ProgressValue = backgroundWorker.Progress.Value;
                    ProgressState = Canceled ? TaskbarItemProgressState.Paused : TaskbarItemProgressState.Normal;
                } else {
                    ProgressValue = -backgroundWorker.Progress.Value;
                    ProgressState = TaskbarItemProgressState.Error;
                }
            } else {
                ProgressState = TaskbarItemProgressState.Indeterminate;
            }
        }

        /// <summary>
        /// The finished worker is disposed asynchronously, and Canceled is cleared so the next
        /// worker reports normal progress.
        /// </summary>
        private void OnBackgroundWorkFinished( object sender, EventArgs e ) {
            ExecuteAsync(
                asyncFunc: ((IBackgroundWorker)sender).DisposeAsync
            );
            Canceled = false;
        }

        IWizardPage SelectedPage => SelectedTabIndex == -1 ? null : Pages[SelectedTabIndex];

        bool _isEnabled = true;
        public bool IsEnabled {
            get => _isEnabled;
            set => Set( ref _isEnabled, value );
        }

        /// <summary>
        /// IsEnabled goes false on the first call and returns to true only when the last
        /// outstanding call finishes. Overlapping calls are counted, so with two pending the first
        /// to finish leaves the window disabled.
        /// </summary>
        async void ExecuteAsync( Func<Task> asyncFunc ) {
            IsEnabled = false;
            ++_asyncTaskCount;

            await asyncFunc();

            --_asyncTaskCount;
            if( _asyncTaskCount == 0) {
                IsEnabled = true;
                // The commands are told to re-query CanExecute, because worker and task state have
                // changed without any command being invoked.
                foreach( var namedCommand in Commands )
                    namedCommand.Command.RaiseCanExecuteChanged();
            }
        }

        TaskbarItemProgressState _progressState;
        public TaskbarItemProgressState ProgressState {
            get => _progressState;
            private set => Set( ref _progressState, value );
        }

        double _progressValue;
        public double ProgressValue {
            get => _progressValue;
            private set => Set( ref _progressValue, value );
        }
    }

    /// <summary>
    /// Pairs a localized display name with a RelayCommand, keeping the untranslated localization id
    /// as the automation id.
    /// </summary>
    internal class NamedCommand {
        public NamedCommand(string localizationId, Func<bool> canExecute, Action execute) {
            Name = GetLocalization( localizationId );
            AutomationId = localizationId;
            Command = new Wpf.Commands.RelayCommand(
                execute: _ => execute.Invoke(),
                canExecute: _ => canExecute.Invoke()
            );
        }

        public string Name { get; }

        public string AutomationId { get; }

        public Wpf.Commands.RelayCommand Command { get; }
    }
}
