/*
 * Holds a zone's ids, name, icon, predefined type, appliance list and setting as change-notifying
 * properties. Every setter skips unchanged values. Assigning a PredefinedZone with a name copies
 * that name into ZoneName through its own setter. Assigning a new appliance list re-raises the two
 * counts computed from it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using MobileControls.Common.Validation;

namespace TorreVia.Model
{
    /// <summary>
    /// A zone (a room) of a site with its appliances and its setting, as the server sends it.
    /// </summary>
    public class DirectZone : ValidatableBase
    {
        /// <summary>
        /// Backing fields; the appliance list and setting are held by reference as received.
        /// </summary>
        private bool _isSelected;
        private Guid _id;
        private Guid _siteId;
        private string _zoneName;
        private string _icon;
        private string _iconColor;
        private int? _predefinedZoneId;
        private PredefinedZone _predefinedZone;
        private List<DirectAppliance> _directAppliances;
        private DirectZoneSetting _directZoneSetting;
        private string _zoneSubText;

        /// <summary>
        /// Value comparison on Guid; an equal id does nothing.
        /// </summary>
        public Guid Id
        {
            get => _id;
            set
            {
                if (_id == value) return;
                SetProperty(ref _id, value);
            }
        }

        public Guid SiteId
        {
            get => _siteId;
            set
            {
                if (_siteId == value) return;
                SetProperty(ref _siteId, value);
            }
        }

        /// <summary>
        /// Also written by the PredefinedZone setter, so a name set earlier is replaced when a
        /// named predefined zone is assigned.
        /// </summary>
        public string ZoneName
        {
            get => _zoneName;
            set
            {
                if (string.Equals(_zoneName, value, StringComparison.Ordinal)) return;
                SetProperty(ref _zoneName, value);
            }
        }

        /// <summary>
        /// An icon file name, for example "zones_kitchen_24px".
        /// </summary>
        public string Icon
        {
            // Stored as given; this type does not check that the file exists.
            get => _icon;
            set
            {
                if (string.Equals(_icon, value, StringComparison.Ordinal)) return;
                SetProperty(ref _icon, value);
            }
        }

        public string IconColor
        {
            get => _iconColor;
            set
            {
                if (string.Equals(_iconColor, value, StringComparison.Ordinal)) return;
                SetProperty(ref _iconColor, value);
            }
        }

        /// <summary>
        /// Because the type is a nullable int, Required fails only when it is null; any number,
        /// including 0, passes.
        /// </summary>
        [Required]
        public int? PredefinedZoneId
        {
            get => _predefinedZoneId;
            set
            {
                if (Equals(_predefinedZoneId, value)) return;
                SetProperty(ref _predefinedZoneId, value);
            }
        }

        /// <summary>
        /// Equals here uses PredefinedZone's own equality, so an equal instance is ignored. This
        /// setter does not update PredefinedZoneId; the two are set separately.
        /// </summary>
        public PredefinedZone PredefinedZone
        {
            get => _predefinedZone;
            set
            {
                if (Equals(_predefinedZone, value)) return;
                SetProperty(ref _predefinedZone, value);
                // A zone named from the predefined list takes that name (AddZone compares it).
                if (value?.Name != null) ZoneName = value.Name;
            }
        }

        /// <summary>
        /// List equality is by reference: adding to the current list raises nothing, and only
        /// assigning a different list refreshes HasAppliances and NumberOfAppliances.
        /// </summary>
        public List<DirectAppliance> DirectAppliances
        {
            get => _directAppliances;
            set
            {
                if (Equals(_directAppliances, value)) return;
                SetProperty(ref _directAppliances, value);
                OnPropertyChanged(nameof(HasAppliances));
                OnPropertyChanged(nameof(NumberOfAppliances));
            }
        }

        public DirectZoneSetting DirectZoneSetting
        {
            get => _directZoneSetting;
            set
            {
                // Same reference rule: changes inside the current setting are not reported from
                // this property.
                if (Equals(_directZoneSetting, value)) return;
                SetProperty(ref _directZoneSetting, value);
            }
        }

        /// <summary>
        /// The line under the zone's name, for example "2 products".
        /// </summary>
        public string ZoneSubText
        {
            get => _zoneSubText;
            set
            {
                // Stored text only; it is not computed from the appliance count.
                if (string.Equals(_zoneSubText, value, StringComparison.Ordinal)) return;
                SetProperty(ref _zoneSubText, value);
            }
        }
        /// <summary>
        /// A display flag with no dependents.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                SetProperty(ref _isSelected, value);
            }
        }

        /// <summary>
        /// A null list gives a null Count, and null &gt; 0 is false, so this is false both with no
        /// list and with an empty one.
        /// </summary>
        public bool HasAppliances => DirectAppliances?.Count > 0;

        /// <summary>
        /// Null list gives 0; a list of two appliances gives 2.
        /// </summary>
        public int NumberOfAppliances => DirectAppliances?.Count ?? 0;
    }
}
