/*
 * Base for classes that raise PropertyChanged. SetField stores the new value and raises the event,
 * named after the calling property, only when the value differs by the type's default equality. It
 * returns whether the value changed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Act.Outlook.API {
    public abstract class ObjectBase : INotifyPropertyChanged {
       
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null) {
            if (EqualityComparer<T>.Default.Equals(field, value)) {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

    }
}
