/*
 * Represents one row of a voice test result, either a site row or another row type, with the site
 * and zone details, error flags and new name or zone values. Three read-only flags are computed
 * from stored fields: IsSite from TestRowType, SiteHasNoZones from NumberOfZonesInSite, and
 * SiteIsErrorOrHasAtLeast1Error from IsError and SiteHasAtLeast1Error. Each source setter raises
 * the computed flag's notification as well as its own, so bound views refresh both. A new flag
 * built on a stored field needs the same extra call in that field's setter.
 */
using System;
using System.ComponentModel.DataAnnotations;
using MobileControls.Common.Validation;
using TorreVia.Common.Constants;
using Microsoft.AppCenter.Analytics;

namespace TorreVia.Model
{
    public class VoiceTestResult : ValidatableBase
    {
        private Guid siteId;
        private string siteName;
        private int numberOfZonesInSite;
        private Guid zoneId;
        private string zoneName;
        private PredefinedZone predefinedZone;
        private bool isError;
        private bool isFirst;
        private EVoiceTestRowType testRowType;

        public Guid SiteId
        {
            get => siteId;
            set
            {
                if (siteId == value) return;
                siteId = value;
                OnPropertyChanged(nameof (SiteId));
            }
        }

        public string SiteName
        {
            get => siteName;
            set
            {
                if (string.Equals(siteName, value, StringComparison.Ordinal)) return;
                siteName = value;
                OnPropertyChanged(nameof (SiteName));
            }
        }

        public int NumberOfZonesInSite
        {
            get => numberOfZonesInSite;
            set
            {
                if (numberOfZonesInSite == value) return;
                numberOfZonesInSite = value;
                // SiteHasNoZones is raised before the count itself, and both are raised only when
                // the count really changes.
                OnPropertyChanged(nameof (SiteHasNoZones));
                OnPropertyChanged(nameof (NumberOfZonesInSite));
            }
        }

        private string _newSiteName;

        public string NewSiteName
        {
            get { return _newSiteName; }
            set
            {
                if (string.Equals(_newSiteName, value, StringComparison.Ordinal)) return;
                SetProperty(ref _newSiteName, value);
            }
        }

        public Guid ZoneId
        {
            get => zoneId;
            set
            {
                if (zoneId == value) return;
                zoneId = value;
                OnPropertyChanged(nameof (ZoneId));
            }
        }

        public string ZoneName
        {
            get => zoneName;
            set
            {
                if (string.Equals(zoneName, value, StringComparison.Ordinal)) return;
                zoneName = value;
                OnPropertyChanged(nameof (ZoneName));
            }
        }

        public PredefinedZone PredefinedZone
        {
            get => predefinedZone;
            set
            {
                if (Equals(predefinedZone, value)) return;
                predefinedZone = value;
                OnPropertyChanged(nameof (PredefinedZone));
            }
        }

        private PredefinedZone _newPredefinedZone;

        public PredefinedZone NewPredefinedZone
        {
            get { return _newPredefinedZone; }
            set
            {
                if (Equals(_newPredefinedZone, value)) return;
                SetProperty(ref _newPredefinedZone, value);
            }
        }

        public bool IsError
        {
            get => isError;
            set
            {
                if (isError == value) return;
                isError = value;
                // The combined error flag reads IsError, so it is refreshed here as well.
                OnPropertyChanged(nameof (SiteIsErrorOrHasAtLeast1Error));
                OnPropertyChanged(nameof (IsError));
            }
        }

        public bool IsFirst
        {
            get => isFirst;
            set
            {
                if (isFirst == value) return;
                isFirst = value;
                OnPropertyChanged(nameof (IsFirst));
            }
        }

        /// <summary>
        /// Backing field for SiteHasAtLeast1Error, which is set separately from the row's own
        /// IsError.
        /// </summary>
        private bool _siteHasAtLeast1Error;

        public EVoiceTestRowType TestRowType
        {
            get => testRowType;
            set
            {
                if (testRowType == value) return;
                testRowType = value;
                // IsSite reads TestRowType, so it has to be announced whenever the row type
                // changes.
                OnPropertyChanged(nameof (IsSite));
                OnPropertyChanged(nameof (TestRowType));
            }
        }

        public bool IsSite => TestRowType == EVoiceTestRowType.Site;

        /// <summary>
        /// True for a count of zero or any negative count: 0 gives true and 1 gives false.
        /// </summary>
        public bool SiteHasNoZones => NumberOfZonesInSite < 1;

        public bool SiteIsErrorOrHasAtLeast1Error
        {
            get
            {
                // True when either flag is set, so IsError false with SiteHasAtLeast1Error true
                // gives true, and only both false gives false.
                if (SiteHasAtLeast1Error || IsError)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool SiteHasAtLeast1Error
        {
            get { return _siteHasAtLeast1Error; }
            set
            {
                if (_siteHasAtLeast1Error == value) return;
                SetProperty(ref _siteHasAtLeast1Error, value);
                // SetProperty stores the value, and then the combined flag is raised because it
                // reads this one.
                OnPropertyChanged(nameof(SiteIsErrorOrHasAtLeast1Error));
            }
        }
    }
}
