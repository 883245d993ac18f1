using System.IO;
using Telerik.Windows.Controls.GridView;

using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Controls;

using System.Windows;
using MCTools.Models.Scope.Enums;

namespace MCTools.ViewModels
{
    /// <summary>
    /// This interface hold all main view model methods and events to normalize the behavior of the view models 
    /// of Oscilloscope, Record, and GPM that all uses the motion window same instance.
    /// </summary>
    public interface IMotionViewModel
    {
        /// <summary>
        /// Called for each status-word notification with the object's index, subindex, size and raw
        /// data; isReadOperation tells a read reply from a write.
        /// </summary>
        void StatusWordNotificationReceived(byte u8ID, uint u32Index, byte u8SubIndex,
           uint dwObjSize, long i64Data, bool isReadOperation);

        void StopMotion();

        /// <summary>
        /// Restores settings from the reader that SaveConfiguration wrote to, so both must keep the
        /// same layout.
        /// </summary>
        void LoadConfiguration(StreamReader streamReader);

        void SaveConfiguration(StreamWriter streamWriter);

        void Load();
        void Unload();

        /// <summary>
        /// These events bracket a motion start and report its stop, so the views sharing one motion
        /// window can react in step.
        /// </summary>
        event BeforeMotionStartDelegate BeforeMotionStart ;
        event AfterMotionStartDelegate AfterMotionStart;
        event AfterMotionStopDelegate AfterMotionStop ;
        /// <summary>
        /// Lets the view model ask its host for the window to own the dialogs it opens.
        /// </summary>
        event GetOwnerWindowDelegate GetOwnerWindow;
    }

    public delegate void BeforeMotionStartDelegate();
    public delegate void AfterMotionStartDelegate();
    public delegate void AfterMotionStopDelegate();
    public delegate RadWindow GetOwnerWindowDelegate();
    /// <summary>
    /// Converts between the native and user units of a position value; each direction has its own
    /// delegate.
    /// </summary>
    public delegate double GetNativePositionValueDelegate(double userPostionValue);
    public delegate double GetUserPositionValueDelegate(double nativePostionValue);
}
