/*
 * Model class implementing INotifyPropertyChanged for data binding, though it declares no
 * properties of its own.
 */
using System;
using System.ComponentModel;

namespace WPFUserControls
{
    public class UntagImgModel : INotifyPropertyChanged
    {
        public UntagImgModel()
        {
        }

        /// <summary>
        /// Starts with an empty delegate, so raising the event needs no null check even when
        /// nothing has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler
            PropertyChanged = delegate { };

        private void NotifyPropertyChanged(String info)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
    }

}
