/*
 * Keeps at most one tracked Telerik RadWindow per window kind and controller name. It opens that
 * window on the first request and restores and raises it on later ones. A single shared instance
 * holds a dictionary whose key is the kind string joined directly to the controller name. For most
 * tracked kinds, opening a window also registers two callbacks on the controller: one moves the
 * entry to a new key when the controller is renamed, the other drops the entry when the window
 * closes. The Options, Parameters and Custom App 2 kinds are shown modally and never stored, and
 * errors while opening are shown to the user rather than thrown.
 */
using MCComposer.Views;
using MCManager.Models;
using MCManager.Views;
using MCTools.Views;
using System;
using System.Collections.Generic;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Navigation;

namespace NavigationManager.Models
{
    /// <summary>
    /// Only one instance can exist, because the constructor is private and callers reach the
    /// manager through Instance.
    /// </summary>
    public class WindowsManager
    {
        /// <summary>
        /// Maps kind plus controller name (for example "MOTIONDrive1") to the open window;
        /// createWindow, removeWindow and the rename and close callbacks all update this map.
        /// </summary>
        private Dictionary<string, RadWindow> _windows;
        /// <summary>
        /// Created on first access to Instance and kept for the life of the process.
        /// </summary>
        private static WindowsManager instance = null;

        private WindowsManager()
        {
            _windows = new Dictionary<string, RadWindow>();
        }

        /// <summary>
        /// Creates the manager the first time it is read and returns that same object on every
        /// later read.
        /// </summary>
        public static WindowsManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new WindowsManager();
                }
                return instance;
            }
        }


        /// <summary>
        /// The type picks the window kind and name is the controller; if the key is untracked and
        /// the type matches no case, nothing is opened and no error is shown.
        /// </summary>
        public void createWindow(string type, string name)
        {
            // There is no separator, so "SCOPE" with "Drive1" gives "SCOPEDrive1", and the same
            // rule must be used wherever a key is rebuilt.
            string key=type+name;
            // The keys "CUSTOMAPP1N/A" and "GUIDEDTUNINGN/A" (opened with no drive, so no drive
            // removes them on close) always go into the switch even when tracked, so their
            // branches can test IsOpen themselves and open a new window if the tracked one was
            // closed.
            if (!_windows.ContainsKey(key) || key == "CUSTOMAPP1N/A" || key == "GUIDEDTUNINGN/A")
            {
                switch (type)
                {
                    case "SCOPE":
                        try
                        {
                            // A missing controller makes the next call throw, and the catch below
                            // reports it, so no window is opened or stored.
                            MotionController drv = MCManagerClass.Instance.getOnlineMCByName(name);
                            // These registrations let a rename or close on the controller call
                            // back into this manager, keeping the key in step with the controller
                            // name.
                            drv.addNameDelegate(onDriveNameChanged);
                            drv.addWindowClosedDelegate(onWindowClosed);
                            ScopeWindow window = new ScopeWindow();
                            RadWindowInteropHelper.SetShowInTaskbar(window, true);
                            // The title is the configured application name followed by "-Scope".
                            RadWindowInteropHelper.SetTitle(window, (string)(ConfigParametersManager.Instance.GetValue("app_name_text")) + "-" + "Scope");
                            window.Show();
                            window.BringToFront();
                            // The window is stored only after Show succeeds, so a failure earlier
                            // in the block leaves no entry behind.
                            _windows[key] = window;
                        }
                        catch (Exception err)
                        {
                            MCManagerClass.ShowError("Unable to open Scope window: " + err.Message);
                        }
                        break;

                    case "MOTION":
                        try
                        {
                            MotionController drv = MCManagerClass.Instance.getOnlineMCByName(name);
                            drv.addNameDelegate(onDriveNameChanged);
                            drv.addWindowClosedDelegate(onWindowClosed);
                            MotionWindow window = new MotionWindow();
                            RadWindowInteropHelper.SetShowInTaskbar(window, true);
                            RadWindowInteropHelper.SetTitle(window, (string)(ConfigParametersManager.Instance.GetValue("app_name_text")) + "-" + "Motion");
                            window.Show();
                            window.BringToFront();
                            _windows[key] = window;
                        }
                        catch (Exception err)
                        {
                            MCManagerClass.ShowError("Unable to open Motion window: " + err.Message);
                        }
                        break;
                    case "UNITSCONVERTER":
                        try
                        {
                            MotionController drv = MCManagerClass.Instance.getOnlineMCByName(name);
                            drv.addNameDelegate(onDriveNameChanged);
                            drv.addWindowClosedDelegate(onWindowClosed);
                            UnitsConverterView window = new UnitsConverterView();
                            // Unlike Scope and Motion, this window is centred on the screen.
                            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            RadWindowInteropHelper.SetShowInTaskbar(window, true);
                            RadWindowInteropHelper.SetTitle(window, (string)(ConfigParametersManager.Instance.GetValue("app_name_text")) + "-" + "Units");
                            window.Show();
                            window.BringToFront();
                            _windows[key] = window;
                        }
                        catch (Exception err)
                        {
                            MCManagerClass.ShowError("Unable to open Units Converter window: " + err.Message);
                        }
                        break;
                    case "GUIDEDTUNING":
                        try
                        {
                            MotionController drv = MCManagerClass.Instance.getOnlineMCByName(name);
                            // Unlike Scope and Motion, a missing controller is allowed here; the
                            // window still opens, but without rename or close callbacks.
                            if (drv != null)
                            {
                                drv.addNameDelegate(onDriveNameChanged);
                                drv.addWindowClosedDelegate(onWindowClosed);
                            }
                            // Opens a new window when none is tracked or when the tracked one has
                            // already been closed, replacing the stale entry.
                            if (!_windows.ContainsKey(key) || _windows[key].IsOpen == false)
                            {
                                string appKey = "guided_tuning";
                                GuidedTuningWindow window = new GuidedTuningWindow();
                                RadWindowInteropHelper.SetShowInTaskbar(window, true);
                                // The title suffix comes from CustomAppsLoader for the fixed
                                // "guided_tuning" key, with no "-" added between the two parts.
                                RadWindowInteropHelper.SetTitle(window, (string)(ConfigParametersManager.Instance.GetValue("app_name_text")) + CustomAppsLoader.GetWindowTitleFromKey(appKey));
                                window.Show();
                                window.BringToFront();
                                _windows[key] = window;
                            }
                        }
                        catch (Exception err)
                        {
                            MCManagerClass.ShowError("Unable to open Guided Tuning window: " + err.Message);
                        }
                        break;
                    case "COMPOSER":
                        try
                        {
                            MotionController drv = MCManagerClass.Instance.getOnlineMCByName(name);
                            // When no online controller has this name, the offline one with the
                            // same name is used instead.
                            if (drv == null)
                            {
                                drv = MCManagerClass.Instance.getOfflineMCByName(name);
                            }
                            drv.addNameDelegate(onDriveNameChanged);
                            drv.addWindowClosedDelegate(onWindowClosed);
                            // The controller name is passed to the view, which the other tracked
                            // kinds do not receive.
                            ComposerView window = new ComposerView(name);
                            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            RadWindowInteropHelper.SetShowInTaskbar(window, true);
                            RadWindowInteropHelper.SetTitle(window, (string)(ConfigParametersManager.Instance.GetValue("app_name_text")) + "-" + "Composer");
                            // Fixed starting size of 1158 by 768.
                            window.Width = 1158; window.Height =768;
                            window.Show();
                            window.BringToFront();
                            _windows[key] = window;
                        }
                        catch (Exception err)
                        {
                            MCManagerClass.ShowError("Unable to open Composer window: " + err.Message);
                        }
                        break;
                    case "OPTIONS":
                        try
                        {
                            // Options needs no controller and is never stored, so every request
                            // opens a new dialog.
                            OptionsWindow window = new OptionsWindow();
                            window.Owner = Application.Current.MainWindow;
                            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            RadWindowInteropHelper.SetShowInTaskbar(window, true);
                            RadWindowInteropHelper.SetTitle(window, (string)(ConfigParametersManager.Instance.GetValue("app_name_text")) + "-" + "Options");
                            // ShowDialog blocks until the user closes the dialog, and only then
                            // does the next line run.
                            window.ShowDialog();
                            window.BringToFront();
                        }
                        catch (Exception err)
                        {
                            MCManagerClass.ShowError("Unable to open Options window: " + err.Message);
                        }
                        break;
                    case "PARAMETERS":
                        try
                        {
                            // Uses the same online-then-offline lookup as Composer, but registers
                            // no callbacks.
                            MotionController drv = MCManagerClass.Instance.getOnlineMCByName(name);
                            if (drv == null)
                            {
                                drv = MCManagerClass.Instance.getOfflineMCByName(name);
                            }
                            ParametersWindow window = new ParametersWindow();
                            // The controller is handed to the window directly instead of being
                            // looked up by it.
                            window.SetMotionController(drv);
                            window.Owner = Application.Current.MainWindow;
                            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            RadWindowInteropHelper.SetShowInTaskbar(window, true);
                            RadWindowInteropHelper.SetTitle(window, (string)(ConfigParametersManager.Instance.GetValue("app_name_text")) + "-" + "Parameters");
                            // The minimum size of 300 by 200 keeps the window usable when resized
                            // down from its 1100 by 600 start.
                            window.MinWidth = 300;
                            window.MinHeight = 200;
                            window.Width = 1100;
                            window.Height = 600;
                            window.ShowDialog();
                            window.BringToFront();
                        }
                        catch (Exception err)
                        {
                            MCManagerClass.ShowError("Unable to open Parameters window: " + err.Message);
                        }
                        break;
                    case "CUSTOMAPP1":
                        try
                        {
                            // As with Guided Tuning, a missing controller only skips the
                            // callbacks.
                            MotionController drv = MCManagerClass.Instance.getOnlineMCByName(name);
                            if (drv != null)
                            {
                                drv.addNameDelegate(onDriveNameChanged);
                                drv.addWindowClosedDelegate(onWindowClosed);
                            }
                            //Custom App 1
                            if (!_windows.ContainsKey(key) || _windows[key].IsOpen == false)
                            {
                                // The configured "custom_app_1" value is used as the key that
                                // CustomAppsLoader turns into the title suffix.
                                string appKey = (string)(ConfigParametersManager.Instance.GetValue("custom_app_1"));
                                CustomApp1Window window = new CustomApp1Window();
                                RadWindowInteropHelper.SetShowInTaskbar(window, true);
                                RadWindowInteropHelper.SetTitle(window, (string)(ConfigParametersManager.Instance.GetValue("app_name_text")) + CustomAppsLoader.GetWindowTitleFromKey(appKey));
                                window.Show();
                                window.BringToFront();
                                _windows[key] = window;
                            }
                        }
                        catch (Exception err)
                        {
                            MCManagerClass.ShowError("Unable to open Custom App window 1: " + err.Message);
                        }
                        break;
                    case "CUSTOMAPP2":
                        try
                        {
                            // Custom App 2 is modal and never stored, and its title suffix comes
                            // from the "custom_app_2" setting.
                            string appKey = (string)(ConfigParametersManager.Instance.GetValue("custom_app_2"));
                            CustomApp2Window window = new CustomApp2Window();
                            RadWindowInteropHelper.SetShowInTaskbar(window, true);
                            RadWindowInteropHelper.SetTitle(window, (string)(ConfigParametersManager.Instance.GetValue("app_name_text")) + CustomAppsLoader.GetWindowTitleFromKey(appKey));
                            window.ShowDialog();
                            window.BringToFront();
                        }
                        catch (Exception err)
                        {
                            // Here the error text goes through ErrorManager before it is shown,
                            // unlike the other cases.
                            MCManagerClass.ShowError("Unable to open Custom App window 2: " + ErrorManager.GetFormattedErrorMessage(err.Message));
                        }
                        break;
                }
            }
            else
            {
                // The key is already tracked, so the existing window is restored if minimized and
                // raised, and no new window is created.
                if (_windows[key].WindowState == WindowState.Minimized)
                {
                    _windows[key].WindowState = WindowState.Normal;
                }
                _windows[key].BringToFront();
            }
        }

        /// <summary>
        /// Removes only the dictionary entry and does not close the window; an unknown key does
        /// nothing.
        /// </summary>
        public void removeWindow(string type, string name)
        {
            string key = type + name;
            if (_windows.ContainsKey(key))
            {
                _windows.Remove(key);
            }
        }

        /// <summary>
        /// Forwards a command to the tracked Scope window for that controller and does nothing when
        /// there is none.
        /// </summary>
        public void SendScopeCommand(string command, string name)
        {
            string key = "SCOPE" + name;
            if (_windows.ContainsKey(key))
            {
                ((ScopeWindow)_windows[key]).SendCommand(command);
            }
        }

        /// <summary>
        /// Moves every tracked window of the renamed controller to its new key, for example
        /// "MOTIONDrive1" to "MOTIONDrive2".
        /// </summary>
        private void onDriveNameChanged(string current_name, string future_name)
        {
            string key;
            // Each kind is checked in turn, and only keys that exist are moved, so
            // changeWindowName never receives a missing key.
            key = "MOTION" + current_name;
            if (_windows.ContainsKey(key))
            {
                changeWindowName("MOTION", current_name, future_name);
            }
            key = "SCOPE" + current_name;
            if (_windows.ContainsKey(key))
            {
                changeWindowName("SCOPE", current_name, future_name);
            }
            key = "COMPOSER" + current_name;
            if (_windows.ContainsKey(key))
            {
                changeWindowName("COMPOSER", current_name, future_name);
            }
            key = "UNITSCONVERTER" + current_name;
            if (_windows.ContainsKey(key))
            {
                changeWindowName("UNITSCONVERTER", current_name, future_name);
            }
            key = "OPTIONS" + current_name;
            if (_windows.ContainsKey(key))
            {
                changeWindowName("OPTIONS", current_name, future_name);
            }
            key = "CUSTOMAPP1" + current_name;
            if (_windows.ContainsKey(key))
            {
                changeWindowName("CUSTOMAPP1", current_name, future_name);
            }
            key = "CUSTOMAPP2" + current_name;
            if (_windows.ContainsKey(key))
            {
                changeWindowName("CUSTOMAPP2", current_name, future_name);
            }
            key = "GUIDEDTUNING" + current_name;
            if (_windows.ContainsKey(key))
            {
                changeWindowName("GUIDEDTUNING", current_name, future_name);
            }
        }
        /// <summary>
        /// The caller must make sure current_key exists; an entry already under future_key is
        /// overwritten. For example, MOTION from Drive1 to Drive2 moves "MOTIONDrive1" to
        /// "MOTIONDrive2".
        /// </summary>
        private void changeWindowName(string type, string current_name, string future_name)
        {
            string current_key = type + current_name;
            string future_key = type + future_name;
            // The window is copied to the new key before the old key is removed, so the entry is
            // never missing from the map.
            _windows[future_key] = _windows[current_key];
            _windows.Remove(current_key);
        }
        /// <summary>
        /// Registered on controllers in createWindow; it rebuilds the same kind-plus-name key and
        /// drops that entry through removeWindow.
        /// </summary>
        private void onWindowClosed(string type, string name)
        {
            removeWindow(type, name);
        }
    }
}
