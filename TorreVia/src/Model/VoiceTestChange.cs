/*
 * Describes one change from a voice test: the site and zone it targets, the row type, and a new
 * site name or new predefined zone to apply. The identity and row type setters raise
 * PropertyChanged themselves, while the two new-value properties go through SetProperty after an
 * equality check.
 */
using System;
using MobileControls.Common.Validation;
using TorreVia.Common.Constants;
using Microsoft.AppCenter.Analytics;

namespace TorreVia.Model
{
    public class VoiceTestChange : ValidatableBase
    {
        private Guid siteId;
        private Guid zoneId;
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

        private PredefinedZone _newPredefinedZone;

        public PredefinedZone NewPredefinedZone
        {
            get { return _newPredefinedZone; }
            set
            {
                // object.Equals defers to PredefinedZone's own Equals and counts two nulls as
                // equal, so clearing a value that is already empty does nothing.
                if (Equals(_newPredefinedZone, value)) return;
                SetProperty(ref _newPredefinedZone, value);
            }
        }

        public EVoiceTestRowType TestRowType
        {
            get => testRowType;
            set
            {
                // Enum equality is by value, so setting the same row type again raises nothing.
                if (testRowType == value) return;
                testRowType = value;
                OnPropertyChanged(nameof (TestRowType));
            }
        }
    }
}
