// Stand-in for the in-house GF_Ui library (not served here): PropertyChangedBase, the change-notifying
// base class TraceApp's models derive from (SetField with a property lambda, OnPropertyChanged).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace GF_Ui
{
    public abstract class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, Expression<Func<T>> property)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(((MemberExpression)property.Body).Member.Name);
            return true;
        }
    }
}
