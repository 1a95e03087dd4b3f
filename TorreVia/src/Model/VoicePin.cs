/*
 * Holds a voice PIN as four required parts for validation and binding. Each getter returns its
 * stored text upper-cased and trimmed, while the setters store the text exactly as entered.
 */
using System;
using MobileControls.Common.Validation;
using Prism.Ioc;
using Prism.Navigation;
using System.ComponentModel.DataAnnotations;

namespace TorreVia.Model
{
    public class VoicePin : ValidatableBase
    {
        private string _part1;
        private string _part2;
        private string _part3;
        private string _part4;

        [Required]
        public string Part1
        {
            // Normalising on read leaves the stored text unchanged: setting " ab " stores that
            // text, Part1 returns "AB", and null stays null.
            get => _part1?.ToUpper().Trim();
            set
            {
                // The check compares the raw stored text, so a change of only case or spacing
                // still runs SetProperty even though the getter returns the same result.
                if (string.Equals(_part1, value, StringComparison.Ordinal)) return;
                SetProperty(ref _part1, value);
            }
        }

        [Required]
        public string Part2
        {
            get => _part2?.ToUpper().Trim();
            set
            {
                if (string.Equals(_part2, value, StringComparison.Ordinal)) return;
                SetProperty(ref _part2, value);
            }
        }

        [Required]
        public string Part3
        {
            get => _part3?.ToUpper().Trim();
            set
            {
                if (string.Equals(_part3, value, StringComparison.Ordinal)) return;
                SetProperty(ref _part3, value);
            }
        }

        [Required]
        public string Part4
        {
            get => _part4?.ToUpper().Trim();
            set
            {
                if (string.Equals(_part4, value, StringComparison.Ordinal)) return;
                SetProperty(ref _part4, value);
            }
        }
    }
}
