/*
 * Exposes ten image paths, one for each of six inputs and four outputs, for a view to bind to.
 * Each property setter stores the path in its backing field. It then raises PropertyChanged
 * through the lambda overload of the Telerik ViewModelBase, so a bound image reloads on every
 * assignment. The constructor starts every channel on the digital image, writing the fields
 * directly so no notification is raised while the object is built. The five constants are the
 * paths callers can assign to switch a channel's picture.
 */
using MCManager.Models;
using Telerik.Windows.Controls;
using System.Runtime.InteropServices;


namespace IxvaVex.ViewModels
{
    public class IOConfigurationViewModel : ViewModelBase
    {

        #region Properties

        /// <summary>
        /// Path of the image bound for input 1. The setter does not compare it with the old value,
        /// so assigning the same path again still raises a notification. Inputs 2 to 6 follow the
        /// same pattern.
        /// </summary>
        public string IN1ImageSource
        {
            get
            {
                return this._IN1ImageSource;
            }
            set
            {
                // The field is written before notifying, so a handler that reads the property
                // during PropertyChanged already sees the new path.
                this._IN1ImageSource = value;
                //update the ui
                OnPropertyChanged(() => IN1ImageSource);
            }
        }


        public string IN2ImageSource
        {
            get
            {
                return this._IN2ImageSource;
            }
            set
            {
                this._IN2ImageSource = value;
                //update the ui
                OnPropertyChanged(() => IN2ImageSource);
            }
        }


        public string IN3ImageSource
        {
            get
            {
                return this._IN3ImageSource;
            }
            set
            {
                this._IN3ImageSource = value;
                //update the ui
                OnPropertyChanged(() => IN3ImageSource);
            }
        }

        public string IN4ImageSource
        {
            get
            {
                return this._IN4ImageSource;
            }
            set
            {
                this._IN4ImageSource = value;
                //update the ui
                OnPropertyChanged(() => IN4ImageSource);
            }
        }

        public string IN5ImageSource
        {
            get
            {
                return this._IN5ImageSource;
            }
            set
            {
                this._IN5ImageSource = value;
                //Update the UI
                OnPropertyChanged(() => IN5ImageSource);
            }
        }

        public string IN6ImageSource
        {
            get
            {
                return this._IN6ImageSource;
            }
            set
            {
                this._IN6ImageSource = value;
                OnPropertyChanged(() => IN6ImageSource);
            }
        }

       
        /// <summary>
        /// Outputs 1 to 4 use the same store-then-notify pattern as the inputs. The notification
        /// names the property through a lambda, so renaming a property keeps the event name in step
        /// with it.
        /// </summary>
        public string OUT1ImageSource
        {
            get
            {
                return this._OUT1ImageSource;
            }
            set
            {
                this._OUT1ImageSource = value;
                OnPropertyChanged(() => OUT1ImageSource);
            }
        }

        public string OUT2ImageSource
        {
            get
            {
                return this._OUT2ImageSource;
            }
            set
            {
                this._OUT2ImageSource = value;
                OnPropertyChanged(() => OUT2ImageSource);
            }
        }

        public string OUT3ImageSource
        {
            get
            {
                return this._OUT3ImageSource;
            }
            set
            {
                this._OUT3ImageSource = value;
                OnPropertyChanged(() => OUT3ImageSource);
            }
        }
       
        public string OUT4ImageSource
        {
            get
            {
                return this._OUT4ImageSource;
            }
            set
            {
                this._OUT4ImageSource = value;
                OnPropertyChanged(() => OUT4ImageSource);
            }
        }

        #endregion

        #region Image Sources
        /// <summary>
        /// These paths use the WPF component resource form. Each image must be built as a resource
        /// in the IxvaVex assembly, and renaming that assembly or moving the files breaks these
        /// strings.
        /// </summary>
        public const string DIGITAL_IMAGE_SOURCE = @"/IxvaVex;component/Resources/Images/IOConfiguration/digital.png";
        public const string PULSE_IMAGE_SOURCE = @"/IxvaVex;component/Resources/Images/IOConfiguration/pulse.png";
        public const string PWM_IMAGE_SOURCE = @"/IxvaVex;component/Resources/Images/IOConfiguration/pwm.png";
        public const string ANALOG_IMAGE_SOURCE = @"/IxvaVex;component/Resources/Images/IOConfiguration/analog.png";
        public const string FREQ_IMAGE_SOURCE = @"/IxvaVex;component/Resources/Images/IOConfiguration/freq.png";
        #endregion

        private MotionController _motionController;


        #region In Ouput Images properties

        /// <summary>
        /// Backing fields for the image properties. Writing them directly, as the constructor does,
        /// skips the change notification.
        /// </summary>
        private string _IN1ImageSource;
        
        private string _IN2ImageSource;

        private string _IN3ImageSource;

        private string _IN4ImageSource;

        private string _IN5ImageSource;

        private string _IN6ImageSource;

        private string _OUT1ImageSource;

        private string _OUT2ImageSource;

        private string _OUT3ImageSource;

        private string _OUT4ImageSource;

        #endregion

        /// <summary>
        /// Write-only: replaces the stored controller without raising any change notification.
        /// </summary>
        public MotionController MotionController
        {
            set
            {
                this._motionController = value;
            }
        }


        /// <summary>
        /// All ten backing fields are filled here, so no image property returns null to the view
        /// before a caller assigns a mode.
        /// </summary>
        public IOConfigurationViewModel(MotionController motionController)
        {
            
             //Initialize images sources to digital
            this._IN1ImageSource = IOConfigurationViewModel.DIGITAL_IMAGE_SOURCE;
            this._IN2ImageSource = IOConfigurationViewModel.DIGITAL_IMAGE_SOURCE;
            this._IN3ImageSource = IOConfigurationViewModel.DIGITAL_IMAGE_SOURCE;
            this._IN4ImageSource = IOConfigurationViewModel.DIGITAL_IMAGE_SOURCE;
            this._IN5ImageSource = IOConfigurationViewModel.DIGITAL_IMAGE_SOURCE;
            this._IN6ImageSource = IOConfigurationViewModel.DIGITAL_IMAGE_SOURCE;
            this._OUT4ImageSource = IOConfigurationViewModel.DIGITAL_IMAGE_SOURCE;
            this._OUT1ImageSource = IOConfigurationViewModel.DIGITAL_IMAGE_SOURCE;
            this._OUT2ImageSource = IOConfigurationViewModel.DIGITAL_IMAGE_SOURCE;
            this._OUT3ImageSource = IOConfigurationViewModel.DIGITAL_IMAGE_SOURCE;
        }
    }
}
