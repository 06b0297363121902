using System.ComponentModel;

namespace XF_Plugins_Charting.Models
{
    /// <summary>
    /// One bar of a BarChart: Range is the label under the bar and Value its height. Setting
    /// Value raises PropertyChanged, which a PropertyWatchingObservableCollection passes on as a
    /// Replace so the chart updates that bar.
    /// </summary>
    public class DataPoint : INotifyPropertyChanged
    {
        string _range;
        double _value;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Range
        {
            get { return _range; }
            set { _range = value; OnPropertyChanged(nameof(Range)); }
        }

        public double Value
        {
            get { return _value; }
            set { _value = value; OnPropertyChanged(nameof(Value)); }
        }

        void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
