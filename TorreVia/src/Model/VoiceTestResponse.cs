/*
 * Holds a voice test outcome as a site count and the list of per-row results, and both raise
 * change notifications.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using MobileControls.Common.Validation;
using Microsoft.AppCenter.Analytics;

namespace TorreVia.Model
{
    public class VoiceTestResponse : ValidatableBase
    {
        private int numberOfSites;
        private List<VoiceTestResult> voiceTestResults;

        public int NumberOfSites
        {
            get => numberOfSites;
            set
            {
                if (numberOfSites == value) return;
                numberOfSites = value;
                OnPropertyChanged(nameof (NumberOfSites));
            }
        }

        public List<VoiceTestResult> VoiceTestResults
        {
            get => voiceTestResults;
            set
            {
                // Equals on a list compares references, so only assigning a different list
                // instance notifies; adding or removing items in the current list raises nothing
                // here.
                if (Equals(VoiceTestResults, value)) return;
                voiceTestResults = value;
                OnPropertyChanged(nameof (VoiceTestResults));
            }
        }
    }
}
