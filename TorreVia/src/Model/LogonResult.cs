/*
 * Bundles what a logon returns: the user, their sites and their feature toggle groups. Each one
 * raises a change notification only when it is replaced by a different value.
 */
using System.Collections.Generic;
using MobileControls.Common.Validation;

namespace TorreVia.Model
{
    public class LogonResult : ValidatableBase
    {
        private User _user;
        private List<DirectSite> _sites;
        private IEnumerable<FeatureToggleGroup> _featureToggles;

        public User User
        {
            get => _user;
            set
            {
                if (Equals(_user, value))
                    return;

                _user = value;
                OnPropertyChanged();
            }
        }

        public List<DirectSite> Sites
        {
            get => _sites;
            set
            {
                // Equals on a List compares references, so assigning a new list with the same
                // sites still notifies, while mutating the current list and reassigning it does
                // not.
                if (Equals(Sites, value))
                    return;

                _sites = value;
                OnPropertyChanged();
            }
        }

        public IEnumerable<FeatureToggleGroup> FeatureToggles
        {
            get => _featureToggles;
            set
            {
                // The same reference test applies here, so any fresh sequence counts as a change.
                if (Equals(FeatureToggles, value))
                    return;

                _featureToggles = value;
                OnPropertyChanged();
            }
        }
    }
}
