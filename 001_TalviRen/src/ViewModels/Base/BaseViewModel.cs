using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TalviRen.ViewModels
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged when SetProperty stores a new value.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
