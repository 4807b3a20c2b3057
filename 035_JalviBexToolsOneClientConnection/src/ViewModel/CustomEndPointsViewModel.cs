/*
 * Backs the wizard page where the user types endpoint addresses and adds or removes them in the
 * shared Data. The Address setter parses the text into EndPointUri, which drives the add command's
 * state and the validation indexer. Data raises CustomEndPointsChanged after adds and removes, and
 * the handler rebuilds the selectable list. Add and remove go through Data, and this page never
 * edits its own list directly.
 */
using JalviBex.Tools.OneClient.ConnectionChecker.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using static JalviBex.Tools.OneClient.ConnectionChecker.LocalizationHelper;

namespace JalviBex.Tools.OneClient.ConnectionChecker.ViewModel
{
    class CustomEndPointsViewModel : NotifyPropertyChangedBase, IWizardPage, IDataErrorInfo
    {
        readonly Data _data;
        Uri _endPointUri;
        string _address;
        bool _ignoreCertificateErrors;
        SelectableViewModel<EndPoint>[] _customEndPoints;

        public CustomEndPointsViewModel(Data data)
        {
            _data = data;
            // The list is built once before subscribing, so the page shows the current endpoints
            // even if Data never raises the event.
            UpdateCustomEndPoints();
            _data.CustomEndPointsChanged += (sender, eventArgs) => UpdateCustomEndPoints();
            AddEndPointCommand = new NamedCommand("ConnectionChecker.CustomEndPointsPage.AddEndPointButton", CanAddEndPoint, AddEndPoint);
            RemoveEndPointsCommand = new NamedCommand("ConnectionChecker.CustomEndPointsPage.RemoveSelectedEndPointsButton", CanRemoveEndPoints, RemoveEndPoints);
        }

        public NamedCommand AddEndPointCommand { get; }

        bool CanAddEndPoint()
        {
            // Adding is refused for an empty or unparsable address and for a URI already present;
            // Uri equality compares the URI values, not references.
            return EndPointUri != null && !_data.CustomEndPoints.Any(e => e.Uri == EndPointUri);
        }

        void AddEndPoint()
        {
            // The check is repeated because the command can be executed without a fresh CanExecute
            // query.
            if (CanAddEndPoint())
            {
                _data.AddCustomEndPoint(new EndPoint(EndPointUri, IgnoreCertificateErrors, false, null));
                // The form is cleared after a successful add; IgnoreCertificateErrors is left as
                // it was.
                EndPointUri = null;
                Address = null;
            }
        }

        public NamedCommand RemoveEndPointsCommand { get; }

        bool CanRemoveEndPoints()
        {
            return CustomEndPoints.Any(s => s.IsSelected);
        }

        void RemoveEndPoints()
        {
            // The selected values are copied to an array first, because each removal changes Data
            // and can rebuild CustomEndPoints while the loop runs.
            foreach (var endPoint in CustomEndPoints.Where(s => s.IsSelected).Select(s => s.Value).ToArray())
            {
                _data.RemoveCustomEndPoint(endPoint);
            }
            // Re-raising Address makes the binding query the indexer again, so an "already exists"
            // error clears once that endpoint is removed.
            RaisePropertyChanged(nameof(Address));
        }

        Uri EndPointUri
        {
            get => _endPointUri;
            set
            {
                _endPointUri = value;
                // Both commands depend on the current URI and list, so their CanExecute is
                // re-queried on every change.
                AddEndPointCommand.Command.RaiseCanExecuteChanged();
                RemoveEndPointsCommand.Command.RaiseCanExecuteChanged();
            }
        }

        public string Address
        {
            get => _address;
            set
            {
                // The URI is reset before parsing, so text that fails to parse leaves it null,
                // which the indexer reports as an invalid address.
                EndPointUri = null;
                if (value.TryCreateUri(out var u))
                {
                    EndPointUri = u;
                }

                Set(ref _address, value);
            }
        }

        public bool IgnoreCertificateErrors
        {
            get => _ignoreCertificateErrors;
            set => Set(ref _ignoreCertificateErrors, value);
        }

        public SelectableViewModel<EndPoint>[] CustomEndPoints
        {
            get => _customEndPoints;
            set => Set(ref _customEndPoints, value);
        }

        /// <summary>
        /// New wrappers are created on each rebuild, so any checkbox selection is lost whenever the
        /// endpoint list changes.
        /// </summary>
        void UpdateCustomEndPoints() => CustomEndPoints = _data.CustomEndPoints.Select(ep => new SelectableViewModel<EndPoint>(ep)).ToArray();

        #region IWizardPage Members

        public bool CanGoNext => true;
        public bool CanSkip => false;
        public IEnumerable<NamedCommand> Commands
        {
            get
            {
                yield return AddEndPointCommand;
                yield return RemoveEndPointsCommand;
            }
        }

        #endregion

        #region IDataErrorInfo Members

        public string Error => throw new NotImplementedException();

        /// <summary>
        /// Only Address is validated; a null result means no error, which is what WPF expects from
        /// IDataErrorInfo.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName == nameof(Address))
                {
                    if (EndPointUri == null && !string.IsNullOrEmpty(Address))
                    {
                        return GetLocalization("ConnectionChecker.CustomEndPointsPage.InvalidAddress");
                    }
                    if (EndPointUri != null && _data.CustomEndPoints.Any(e => e.Uri == EndPointUri))
                    {
                        return GetLocalization("ConnectionChecker.CustomEndPointsPage.EndPointAlreadyExists");
                    }
                }
                return null;
            }
        }

        #endregion
    }
}
