using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TraceApp.Model
{
    /// <summary>
    /// Base of the list and form items: raises PropertyChanged for a property.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
