using System;
using Telerik.Windows.Controls;

namespace MCManager.ViewModels
{
    /// <summary>
    /// A busy message shown by a LoadingWindow while a long operation runs; OnClose closes the
    /// window.
    /// </summary>
    public class LoadingViewModel : ViewModelBase
    {
        private bool _bIsBusy;
        private String _sMessage;

        public bool IsBusy
        {
            get { return _bIsBusy; }
            set { _bIsBusy = value; OnPropertyChanged("IsBusy"); }
        }

        public String Message
        {
            get { return _sMessage; }
            set { _sMessage = value; OnPropertyChanged("Message"); }
        }

        /// <summary>
        /// Set by the window showing this model.
        /// </summary>
        internal Action CloseWindow { get; set; }

        public void OnClose(object arg)
        {
            if (CloseWindow != null)
            {
                CloseWindow();
            }
        }
    }
}
