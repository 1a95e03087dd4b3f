/*
 * Bindable per-appliance outcome held inside a DirectApplianceCommandResponse: an appliance id, a
 * Result string and an IsException flag, each raising a change notification only on a real change.
 */
using MobileControls.Common.Validation;

namespace TorreVia.Model
{
    public class DirectApplianceCommandResult : ValidatableBase
    {
        private string _applianceId;
        private string _result;
        private bool _isException;

        public string ApplianceId
        {
            get => _applianceId;
            set
            {
                // Ordinal comparison, so a change only in letter case still counts as new and
                // notifies.
                if (string.Equals(_applianceId, value, System.StringComparison.Ordinal)) return;
                _applianceId = value;
                OnPropertyChanged(nameof(ApplianceId));
            }
        }

        public string Result
        {
            get => _result;
            set
            {
                // Result is stored exactly as given; IsException is a separate flag and is not
                // derived from this text.
                if (string.Equals(_result, value, System.StringComparison.Ordinal)) return;
                _result = value;
                OnPropertyChanged(nameof(Result));
            }
        }

        public bool IsException
        {
            get => _isException;
            set
            {
                if (_isException == value) return;
                _isException = value;
                OnPropertyChanged(nameof(IsException));
            }
        }
    }
}
