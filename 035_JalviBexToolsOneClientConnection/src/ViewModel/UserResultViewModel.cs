/*
 * Keeps one user's connection status and error text for a single proxy result. Error and
 * ErrorDetails feed ErrorString, the combined text a view shows, so each of their setters
 * announces a change to ErrorString.
 */
using System.Collections.Generic;
using JalviBex.Tools.OneClient.ConnectionChecker.Model;

namespace JalviBex.Tools.OneClient.ConnectionChecker.ViewModel
{
    internal class UserResultViewModel : NotifyPropertyChangedBase
    {
        public UserResultViewModel(UserType user)
        {
            User = user;
        }

        public UserType User { get; }

        /// <summary>
        /// Null means no status has been set yet; the report builder in ResponseViewModel skips
        /// such entries.
        /// </summary>
        public ConnectionStatus? Status
        {
            get => _status;
            set => Set(ref _status, value);
        }

        public string Error
        {
            get => _error;
            // Raises a change for ErrorString, the value derived from this one, so a view bound to
            // the combined text refreshes.
            set
            {
                _error = value;
                RaisePropertyChanged("ErrorString");
            }
        }

        public string[] ErrorDetails
        {
            get => _errorDetails;
            set
            {
                _errorDetails = value;
                RaisePropertyChanged("ErrorString");
            }
        }

        public string ErrorString
        {
            get
            {
                // Error comes first, then each detail line; for Error "Timeout" and details ["a",
                // "b"] the result is "Timeout\na\nb".
                var errorString = string.Join("\n", GetErrorLines());
                // With both parts null, or only an empty Error, the join is empty and null is
                // returned.
                return errorString.Length == 0 ? null : errorString;
            }
        }

        private IEnumerable<string> GetErrorLines()
        {
            if (Error != null)
                yield return Error;
            if (ErrorDetails != null)
                foreach (var line in ErrorDetails)
                    yield return line;
        }

        private ConnectionStatus? _status;
        private string _error;
        private string[] _errorDetails;
    }
}
