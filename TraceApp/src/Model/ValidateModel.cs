/*
 * A form value paired with check functions. Setting Model only raises PropertyChanged; IsValidate
 * is worked out again only when RaiseValidation is called, and ResetValidation clears it, so a
 * screen decides when the flag changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TraceApp.Model
{
    /// <summary>
    /// A form value with its rules. IsValidate changes only when RaiseValidation runs: true when the
    /// value is set and every rule accepts it.
    /// </summary>
    public class ValidateModel<T> : BindableBase
    {
        private readonly List<Func<T, bool>> _rules = new List<Func<T, bool>>();

        public ValidateModel() : this(default(T))
        {
        }

        public ValidateModel(T model, IEnumerable<Func<T, bool>> rules = null)
        {
            _model = model;
            if (rules != null)
            {
                _rules.AddRange(rules);
            }
        }

        private T _model;
        public T Model
        {
            get => _model;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_model, value))
                    return;

                _model = value;
                OnPropertyChanged();
            }
        }

        private bool _isValidate;
        public bool IsValidate
        {
            get => _isValidate;
            private set
            {
                if (_isValidate == value)
                    return;

                _isValidate = value;
                OnPropertyChanged();
            }
        }

        public void AddRule(Func<T, bool> rule)
        {
            _rules.Add(rule);
        }

        public bool RaiseValidation()
        {
            // A null Model fails at once. With no rules, All gives true, so any non-null value
            // passes. Example: with the rule s => s.Length >= 3 and Model "ab", the result is
            // false. For a non-nullable value type the null test is always true.
            IsValidate = Model != null && _rules.All(rule => rule(Model));
            return IsValidate;
        }

        public void ResetValidation()
        {
            IsValidate = false;
        }
    }
}
