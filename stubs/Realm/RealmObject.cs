// Stands in for Realm's Realms.RealmObject, the base of every stored model. The stand-in keeps
// each value in the object itself (IsManaged stays false, so woven properties use their fields);
// Realm is set once the object is added to or read from a database file.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Realms
{
    public class RealmObject : IRealmObject, INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        protected RealmObject()
        {
            // The weaver supplied the list behind each get-only list property; so does the stand-in.
            foreach (var field in RealmStore.ListFields(GetType()))
            {
                field.SetValue(this, Activator.CreateInstance(typeof(List<>).MakeGenericType(field.FieldType.GetGenericArguments())));
            }
        }

        public bool IsManaged => false;

        public Realm Realm { get; internal set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private T GetValue<T>(string propertyName)
        {
            return _values.TryGetValue(propertyName, out var value) ? (T)value : default(T);
        }

        private void SetValue(string propertyName, object value)
        {
            _values[propertyName] = value;
            RaisePropertyChanged(propertyName);
        }

        protected string GetStringValue(string propertyName) => GetValue<string>(propertyName);

        protected void SetStringValue(string propertyName, string value) => SetValue(propertyName, value);

        protected void SetStringValueUnique(string propertyName, string value) => SetValue(propertyName, value);

        protected bool GetBooleanValue(string propertyName) => GetValue<bool>(propertyName);

        protected void SetBooleanValue(string propertyName, bool value) => SetValue(propertyName, value);

        protected double GetDoubleValue(string propertyName) => GetValue<double>(propertyName);

        protected void SetDoubleValue(string propertyName, double value) => SetValue(propertyName, value);

        protected DateTimeOffset GetDateTimeOffsetValue(string propertyName) => GetValue<DateTimeOffset>(propertyName);

        protected void SetDateTimeOffsetValue(string propertyName, DateTimeOffset value) => SetValue(propertyName, value);

        protected T GetRealmIntegerValue<T>(string propertyName) where T : struct => GetValue<T>(propertyName);

        protected void SetRealmIntegerValue<T>(string propertyName, T value) where T : struct => SetValue(propertyName, value);
    }
}
