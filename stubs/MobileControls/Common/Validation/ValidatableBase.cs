// Stand-in for the maker's MobileControls library, written from TorreVia's calls: the base of the
// app's models. Change notification, and validation by the models' DataAnnotations attributes
// into Errors[propertyName], which the views bind (as a colour, or as a bool "has errors").
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace MobileControls.Common.Validation
{
    public abstract class ValidatableBase : INotifyPropertyChanged
    {
        [JsonIgnore]
        public ValidationErrors Errors { get; } = new ValidationErrors();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Stores the value; when it changed, notifies and validates the property again.</summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            OnPropertyChanged(propertyName);
            ValidateProperty(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Checks the property's validation attributes against its current value and refreshes
        /// Errors[propertyName]. True when it is valid (also for a name with no such property).
        /// </summary>
        public bool ValidateProperty(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName)) return true;
            PropertyInfo property = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => p.Name == propertyName && p.CanRead && p.GetIndexParameters().Length == 0);
            if (property == null) return true;

            var results = new List<ValidationResult>();
            var context = new ValidationContext(this) { MemberName = propertyName };
            Validator.TryValidateProperty(property.GetValue(this), context, results);
            Errors.Set(propertyName, results.Select(r => r.ErrorMessage).ToList());
            return results.Count == 0;
        }
    }

    /// <summary>The messages of the failed validations, per property name.</summary>
    public class ValidationErrors : INotifyPropertyChanged
    {
        private readonly Dictionary<string, PropertyErrors> _errors = new Dictionary<string, PropertyErrors>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The property's messages; empty (never null) when it is valid or not yet validated.</summary>
        public PropertyErrors this[string propertyName] =>
            propertyName != null && _errors.TryGetValue(propertyName, out var errors) ? errors : PropertyErrors.None;

        internal void Set(string propertyName, IList<string> messages)
        {
            var old = this[propertyName];
            if (old.SequenceEqual(messages)) return;
            _errors[propertyName] = messages.Count == 0 ? PropertyErrors.None : new PropertyErrors(messages);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[" + propertyName + "]"));
        }
    }

    /// <summary>A property's error messages; converts to true when there is at least one.</summary>
    public class PropertyErrors : ReadOnlyCollection<string>
    {
        internal static readonly PropertyErrors None = new PropertyErrors(new string[0]);

        internal PropertyErrors(IList<string> messages) : base(messages)
        {
        }

        public static implicit operator bool(PropertyErrors errors) => errors != null && errors.Count > 0;

        public override string ToString() => this.FirstOrDefault() ?? string.Empty;
    }
}
