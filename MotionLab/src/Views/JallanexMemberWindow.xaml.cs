using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Timers;
using Telerik.Windows.Controls;

namespace MotionLab.Views
{
    public class JallanexMember
    {
        public JallanexMember(String name, String image)
        {
            this.Name = name;
            this.Image = image;
            this.RequiredIndex = 0;
        }

        public String Name { get; set; }

        /// <summary>
        /// Position in Name of the next key expected. Shell resets it to 0 on a wrong key or after
        /// a full match.
        /// </summary>
        public Int32 RequiredIndex { get; set; }

        public String Image { get; set; }
    }

    public static class JallanexMemberHelper
    {
        public static List<JallanexMember> JallanexMembers = new List<JallanexMember>()
        {
            new JallanexMember("jdoe", "../Resources/brake_schema.png"),
            new JallanexMember("asmith", "../Resources/brake_schema.png")
        };
    }

    /// <summary>
    /// Interaction logic for JallanexMemberWindow.xaml
    /// </summary>
    public partial class JallanexMemberWindow : RadWindow
    {
        private Timer timer;
        public JallanexMemberWindow(String sImagePath)
        {
            InitializeComponent();
            // The relative URI resolves against the application, using the path stored in
            // JallanexMember.Image.
            this.JallanexMemberImage.Source = new BitmapImage(new Uri(sImagePath, UriKind.Relative));

            StartTimer();
        }

        private void StartTimer()
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so Close must be
            // marshalled to the dispatcher.
            timer = new Timer();
            // Set the interval of the milliseconds that clock waits to call the Tick Event
            timer.Interval = 3000;
            // Link the Tick Event to the Clock
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
            // Start the Timer
            timer.Start();
        }

        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping first keeps Elapsed from firing again. With 3000 ms the window closes about
            // three seconds after opening.
            timer.Stop();
            Application.Current.Dispatcher.Invoke(new Action(() => 
            {
                this.Close();
            }));
        }
    }
}
