using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using TormeLia.Recording;

namespace TormeLia.Scripting
{
    /// <summary>
    /// Lists the events the simulator reports while event collection is on, one row per event key
    /// with a counter and the latest value. While action recording is active each event is also
    /// handed to the recorder.
    /// </summary>
    public partial class EventObserver : Window
    {
        private ObservableCollection<EventCounter> eventList = new ObservableCollection<EventCounter>();

        public EventObserver()
        {
            InitializeComponent();
            lbEvents.ItemsSource = eventList;
            Loaded += EventObserver_Loaded;
            Closing += EventObserver_Closing;
        }

        private void EventObserver_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = Properties.Settings.Default.EventObserverWindowLocationLeft;
                Top = Properties.Settings.Default.EventObserverWindowLocationTop;
            }
            catch
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
        }

        private void EventObserver_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                Properties.Settings.Default.EventObserverWindowLocationLeft = Left;
                Properties.Settings.Default.EventObserverWindowLocationTop = Top;
                Properties.Settings.Default.Save();
            }
            catch
            { }
        }

        /// <summary>
        /// A simulator event as "id,key,value"; a string without commas is taken as the key.
        /// </summary>
        public void AddEventString(string eventStr)
        {
            string[] parts = (eventStr ?? "").Split(new char[] { ',' }, 3);
            if (parts.Length == 3)
            {
                AddEvent(new EventCounter(parts[0].Trim(), parts[1].Trim(), parts[2].Trim()), parts[2].Trim());
            }
            else
            {
                AddEvent(new EventCounter("", (eventStr ?? "").Trim(), ""), "");
            }
        }

        public void AddInputEventString(string inputEvent, double value)
        {
            string val = value.ToString(CultureInfo.InvariantCulture);
            AddEvent(new EventCounter(inputEvent, val), val);
        }

        /// <summary>
        /// A key already listed counts up and takes the new value instead of adding a row.
        /// </summary>
        private void AddEvent(EventCounter evt, string value)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                int idx = eventList.IndexOf(evt);
                if (idx >= 0)
                {
                    EventCounter existing = eventList[idx];
                    existing.Count(value);
                    // The row shows ToString, so it is put back to be drawn again.
                    eventList[idx] = existing;
                }
                else
                {
                    eventList.Add(evt);
                }
                if (Definitions.Instance.RecordingActive)
                {
                    ActionRecorder._EventQueue.Enqueue(evt);
                }
            }));
        }

        private void BClear_Click(object sender, RoutedEventArgs e)
        {
            eventList.Clear();
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
