/*
 * Event data naming a changed setting and its new value, boxed as object so any setting type fits.
 */
using System;

namespace ObroRia.Services.Events
{
    public class SettingChangedEventArgs : EventArgs
    {
        public string PropertyName { get; }

        public object Value { get; }

        public SettingChangedEventArgs(string propertyName, object value)
        {
            PropertyName = propertyName;
            Value = value;
        }
    }
}
