/*
 * Describes a template by id, name and description, raising PropertyChanged for a property only
 * when its value actually changes. Clone copies the three values into a new instance that has no
 * event subscribers, so edits to a copy leave the original and its listeners untouched.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Act.Outlook.API.Services.Templates
{
    public class TemplateDescription : ICloneable, INotifyPropertyChanged
    {
        private string _id;
        private string _name;
        private string _description;

        public string Id
        {
            get => _id;
            set => SetField(ref _id, value);
        }

        public string Name
        {
            get => _name;
            set => SetField(ref _name, value);
        }

        public string Description
        {
            get => _description;
            set => SetField(ref _description, value);
        }

        public object Clone()
        {
            return new TemplateDescription
                   {
                       Id          = this.Id,
                       Name        = this.Name,
                       Description = this.Description
                   };
        }

        #region notify property changed
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Equal values return false and raise nothing. Otherwise the field is set before the
            // event, so handlers read the new value. CallerMemberName supplies the property name,
            // such as "Name" from the Name setter.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
        #endregion
    }
}
