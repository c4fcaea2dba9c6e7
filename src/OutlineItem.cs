/*
 * Holds one node of a title tree: a title, a start index and length, display styling (font weight
 * and foreground brush), an active flag, and a list of child nodes. Every settable property except
 * Length goes through Set, which stores the value and raises PropertyChanged only when it differs
 * from the current one. The constructor reads a brush from the running WPF application's
 * resources.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;

namespace talnelor
{
    public class OutlineItem : INotifyPropertyChanged
    {
        private string title;
        private int startIndex;
        private System.Windows.FontWeight fontWeight;
        private System.Windows.Media.Brush foreground;

        /// <summary>
        /// Created once in the constructor; SubTitles exposes this same instance and has no setter.
        /// </summary>
        public AsyncObservableCollection<OutlineItem> subTitles;



        public event PropertyChangedEventHandler PropertyChanged;



        private bool isActive;

        public string Title
        {
            get { return title; }
            set { Set(ref title, value, nameof(Title)); }
        }


        public System.Windows.FontWeight FontWeight
        {
            get { return fontWeight; }
            set { Set(ref fontWeight, value, nameof(FontWeight)); }
        }

        public System.Windows.Media.Brush Foreground
        {
            get { return foreground; }
            set { Set(ref foreground, value, nameof(Foreground)); }
        }

        public int StartIndex
        {
            get { return startIndex; }
            set { Set(ref startIndex,value, nameof(StartIndex)); }
        }

        public bool IsActive
        {
            get { return isActive; }
            set { Set(ref isActive, value, nameof(IsActive)); }
        }

        /// <summary>
        /// A plain auto-property, so changing it raises no PropertyChanged, unlike the other
        /// properties.
        /// </summary>
        public int Length { get; set; }

        public AsyncObservableCollection<OutlineItem> SubTitles
        {
            get { return subTitles; }
        }

        public OutlineItem()
        {
            subTitles = new AsyncObservableCollection<OutlineItem>();
            fontWeight = System.Windows.FontWeights.Normal;
            // Needs Application.Current to exist, and the resource must be a SolidColorBrush or
            // absent, or the cast throws.
            this.foreground = (System.Windows.Media.SolidColorBrush)System.Windows.Application.Current.Resources["LibraryFileItemDateText"];
        }

        void Set<T>(ref T property, T value, string propertyName)
        {
            // Equal values return early, so setting StartIndex from 5 to 5 raises no event.
            if (EqualityComparer<T>.Default.Equals(property, value))
                return;

            property = value;

            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

        }

    }
}
