/*
 * Lists the services a request can target and keeps the shared Data's selection in step with the
 * user's ticks. Whenever the model's services or custom endpoints change, the list is rebuilt.
 * Each rebuild clears the stored selection and moves the change handlers onto the new wrappers. A
 * selection changed in the model is pushed back into the wrappers. Moving on needs either a
 * selection or at least one listed service, and the page is never skipped.
 */
using JalviBex.Tools.OneClient.ConnectionChecker.Model;

using System;
using System.Collections.Generic;
using System.Linq;

namespace JalviBex.Tools.OneClient.ConnectionChecker.ViewModel {
    internal class RequestViewModel : NotifyPropertyChangedBase, IWizardPage {
        readonly Data _data;

        public RequestViewModel( Data data ) {
            _data = data;
            UpdateServices();
            _data.ServicesChanged += ( sender, eventArgs ) => UpdateServices();
            _data.CustomEndPointsChanged += ( sender, eventArgs ) => UpdateServices();
            // Applies a selection made elsewhere to the current wrappers, keeping the ticks
            // consistent with the model.
            _data.SelectedServicesChanged += ( sender, eventArgs ) => SelectableViewModel<Service>.Select( Services, _data.SelectedServices );
        }

        SelectableViewModel<Service>[] _services;
        public SelectableViewModel<Service>[] Services {
            get => _services;
            set => Set( ref _services, value );
        }

        void UpdateServices( ) {
            // Handlers are removed from the old wrappers so their changes can no longer overwrite
            // the model's selection after a rebuild.
            if( Services != null ) {
                foreach( var s in Services )
                    s.IsSelectedChanged -= OnSelectionChanged;
            }
            // Each custom endpoint becomes a single-endpoint service named by its full URI and
            // listed first, ahead of the model's services sorted by name.
            Services = _data.CustomEndPoints.Select( ep => new Service( ep.Uri.FullString(), new[] { ep } ) )
                                            .Concat( _data.Services.OrderBy( s => s.Name ) )
                                            .Select( s => new SelectableViewModel<Service>( s ) )
                                            .ToArray( );
            // The previous selection refers to wrappers that were just replaced, so it is cleared.
            _data.SelectedServices = null;
            foreach( var s in Services )
                s.IsSelectedChanged += OnSelectionChanged;
        }

        void OnSelectionChanged( object sender, EventArgs eventArgs ) {
            // Rebuilds the whole selection from every ticked wrapper on each change, rather than
            // adding or removing a single item.
            _data.SelectedServices = Services.Where( s => s.IsSelected )
                                                .Select( s => s.Value );
        }

        public bool CanGoNext => _data.SelectedServices.Any( ) ||
                                 Services.Any( );
        public bool CanSkip => false;
        public IEnumerable<NamedCommand> Commands => null;
    }
}
