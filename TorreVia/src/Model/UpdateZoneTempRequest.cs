/*
 * Carries the site, zone and new temperature for a zone temperature change; each setter compares
 * first and raises PropertyChanged only for a real change.
 */
using System;
using MobileControls.Common.Validation;

namespace TorreVia.Model
{
    public class UpdateZoneTempRequest : ValidatableBase
    {
        private Guid siteId;
        private Guid zoneId;
        private short newTemperature;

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

        public short NewTemperature
        {
            get => newTemperature;
            set
            {
                // Short equality means that setting the current temperature again, for example 21
                // to 21, sends no notification.
                if (newTemperature == value) return;
                newTemperature = value;
                OnPropertyChanged(nameof (NewTemperature));
            }
        }
    }
}
