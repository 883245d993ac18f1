using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MCLocalization.Resources;
using MCManager.Views;
using Microsoft.Practices.Prism.Commands;

namespace MCManager.Models
{
    /// <summary>
    /// The main toolbar: the buttons of the tool windows (the toolbar's view opens the window of a
    /// button by its Name), the lower row a page fills with its own items, and the commands the
    /// pages and windows share. The buttons are made when the toolbar is first used, after the
    /// application parameters and user settings are read.
    /// </summary>
    public class Toolbar
    {
        public const String SCOPE_BUTTON = "ScopeButton";
        public const String MOTION_BUTTON = "MotionButton";
        public const String COMPOSER_BUTTON = "ComposerButton";
        public const String UNITS_BUTTON = "UnitsButton";
        public const String GUIDED_TUNING_BUTTON = "GuidedTuningButton";
        public const String OPTIONS_BUTTON = "OptionsButton";
        public const String PARAMETERS_BUTTON = "ParametersButton";
        public const String CUSTOM_APP_1_BUTTON = "CustomApp1Button";
        public const String CUSTOM_APP_2_BUTTON = "CustomApp2Button";
        public const String ABOUT_BUTTON = "AboutButton";

        private static readonly Lazy<Toolbar> _instance = new Lazy<Toolbar>(() => new Toolbar());
        private List<IToolbarElement> _backupLowerItems = new List<IToolbarElement>();
        private Action<ToolbarButton> _simulateToolbarItemClick;

        private Toolbar()
        {
            LowerItems = new ObservableCollection<IToolbarElement>();
            DocumentationCommand = new DelegateCommand<object>(OnDocumentation);
            Buttons = new ObservableCollection<ToolbarButton>
            {
                new ToolbarButton(SCOPE_BUTTON, "SCOPE", Image("chart_24.png"), "Open Scope for Current Drive", null),
                new ToolbarButton(MOTION_BUTTON, "MOTION", Image("motion_24.png"), "Open Motion for Current Drive", null),
                new ToolbarButton(COMPOSER_BUTTON, "COMPOSER", null, "Open Composer for Current Drive", null),
                new ToolbarButton(UNITS_BUTTON, "Units converter", null, "Convert values between different units", null),
                new ToolbarButton(PARAMETERS_BUTTON, "PARAMETERS", null, "Show all objects of the Current Drive", null)
            };
            if (true.Equals(ConfigurationManager.Instance.GetValue("GTUNING_ENABLED")))
            {
                Buttons.Add(new ToolbarButton(GUIDED_TUNING_BUTTON, "GUIDED TUNING", null, "Open Guided Tuning", null));
            }
            AddCustomAppButton(CUSTOM_APP_1_BUTTON, "custom_app_1");
            AddCustomAppButton(CUSTOM_APP_2_BUTTON, "custom_app_2");
            LoadFileCommand = new DelegateCommand<object>(OnLoadFile);
            SaveFileCommand = new DelegateCommand<object>(OnSaveFile);
            Buttons.Add(new ToolbarButton("ReadButton", "READ", null, "Read all parameters from the Current Drive", new DelegateCommand<object>(OnReadParameters)));
            Buttons.Add(new ToolbarButton("WriteButton", "WRITE", null, "Write the modified parameters to the Current Drive", new DelegateCommand<object>(OnWriteParameters)));
            Buttons.Add(new ToolbarButton("StoreButton", "STORE", null, "Store the parameters in the non-volatile memory of the Current Drive", new DelegateCommand<object>(OnStoreParameters)));
            Buttons.Add(new ToolbarButton("LoadFileButton", "LOAD", null, "Load a configuration file into the Current Drive", LoadFileCommand));
            Buttons.Add(new ToolbarButton("SaveFileButton", "SAVE", null, "Save the configuration of the Current Drive to a file", SaveFileCommand));
            Buttons.Add(new ToolbarButton(OPTIONS_BUTTON, "OPTIONS", null, "Application options", null));
            Buttons.Add(new ToolbarButton(ABOUT_BUTTON, "ABOUT", Image("info_32.png"), ResourceTexts.AboutWindowHeaderText, new DelegateCommand<object>(OnAbout)));
        }

        public static Toolbar Instance
        {
            get { return _instance.Value; }
        }

        #region Properties
        public ObservableCollection<ToolbarButton> Buttons { get; private set; }

        /// <summary>
        /// The row under the buttons, filled by the page shown (BackupLowerItems first,
        /// RestoreLowerItems when it leaves).
        /// </summary>
        public ObservableCollection<IToolbarElement> LowerItems { get; private set; }

        /// <summary>
        /// The drive the tool windows open for: the current drive.
        /// </summary>
        public String CurrentDrive
        {
            get { return MCManagerClass.Instance.CurrentDriveInfo.Name; }
        }

        /// <summary>
        /// Set by the page shown; called after all parameters are read from or written to the drive.
        /// </summary>
        public AfterReadParametersDelegate AfterReadParametersDelegate { get; set; }
        public AfterWriteParametersDelegate AfterWriteParametersDelegate { get; set; }

        public ICommand DocumentationCommand { get; private set; }

        /// <summary>
        /// Load and save the current drive's configuration file; the parameter is the file's name,
        /// or null to ask the user for one.
        /// </summary>
        public ICommand LoadFileCommand { get; private set; }
        public ICommand SaveFileCommand { get; private set; }
        #endregion

        #region Lower items
        public void BackupLowerItems()
        {
            _backupLowerItems = LowerItems.ToList();
            LowerItems.Clear();
        }

        public void RestoreLowerItems()
        {
            LowerItems.Clear();
            foreach (IToolbarElement element in _backupLowerItems)
            {
                LowerItems.Add(element);
            }
        }
        #endregion

        #region Simulated clicks (keyboard shortcuts)
        /// <summary>
        /// The toolbar's view gives the action of a click, so a shortcut does what the click does.
        /// </summary>
        public void SetSimulateToolbarItemClickCallback(Action<ToolbarButton> clickAction)
        {
            _simulateToolbarItemClick = clickAction;
        }

        public void SimulateScopeToolbarItemClick() { SimulateClick(SCOPE_BUTTON); }
        public void SimulateMotionToolbarItemClick() { SimulateClick(MOTION_BUTTON); }
        public void SimulateComposerToolbarItemClick() { SimulateClick(COMPOSER_BUTTON); }
        public void SimulateUnitsToolbarItemClick() { SimulateClick(UNITS_BUTTON); }
        public void SimulateOptionsToolbarItemClick() { SimulateClick(OPTIONS_BUTTON); }
        public void SimulateAboutToolbarItemClick() { SimulateClick(ABOUT_BUTTON); }

        private void SimulateClick(String sButtonName)
        {
            ToolbarButton button = Buttons.FirstOrDefault(b => b.Name == sButtonName);
            if (button != null && _simulateToolbarItemClick != null)
            {
                _simulateToolbarItemClick(button);
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// F1: the program's documentation, when it is installed.
        /// </summary>
        private void OnDocumentation(object arg)
        {
            if (MCManager.DocumentationLinks.AreSectionLinksAvailable)
            {
                Process.Start(MCManager.DocumentationLinks.sCGenericAppDocumentation);
            }
        }

        /// <summary>
        /// The current drive: the online one of that name, else (when bOnlineOnly is false) the one
        /// opened from a file; null when there is none.
        /// </summary>
        private MotionController GetCurrentMotionController(bool bOnlineOnly)
        {
            MotionController motionController = MCManagerClass.Instance.getOnlineMCByName(CurrentDrive);
            return motionController != null || bOnlineOnly ? motionController : MCManagerClass.Instance.getOfflineMCByName(CurrentDrive);
        }

        private void OnReadParameters(object arg)
        {
            MotionController motionController = GetCurrentMotionController(true);
            if (motionController != null)
            {
                CategoryHelper.ReadParametersOfAllCategories(motionController);
                AfterReadParametersDelegate?.Invoke();
            }
        }

        /// <summary>
        /// Puts the edited settings into the objects, as a category write does, shows every
        /// setting and object that differs from the drive's and writes them once the user accepts.
        /// </summary>
        private void OnWriteParameters(object arg)
        {
            MotionController motionController = GetCurrentMotionController(true);
            if (motionController == null)
            {
                return;
            }
            foreach (Category category in CategoryHelper.PageCategories)
            {
                CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(category, motionController);
            }
            ObservableCollection<ReviewParameterInfo> review = CategoryHelper.GetParametersInfo(motionController, CategoryHelper.PageCategories);
            String sChanges = String.Join(Environment.NewLine, review.SelectMany(c => c.ParametersInfoValues)
                .Select(p => p.Category + " - " + p.Name + ": " + p.OldValue + " -> " + p.NewValue));
            if (String.IsNullOrEmpty(sChanges))
            {
                MCManagerClass.ShowWarning("Write parameters", "No parameter differs from the drive's.");
            }
            else if (AskUser("Write parameters", "These parameters will be written to " + motionController.Name + ":" + Environment.NewLine + sChanges))
            {
                CategoryHelper.WriteParametersOfAllCategories(motionController, false, true, true, review);
                CategoryHelper.UpdateNodeNotSyncImageVisibilityFromAllCategories(motionController);
                AfterWriteParametersDelegate?.Invoke();
            }
        }

        private void OnStoreParameters(object arg)
        {
            MotionController motionController = GetCurrentMotionController(true);
            if (motionController != null && AskUser("Store parameters", "Store the parameters of " + motionController.Name + " in its non-volatile memory?"))
            {
                motionController.CommitParameters();
            }
        }

        private void OnLoadFile(object arg)
        {
            MotionController motionController = GetCurrentMotionController(false);
            String sFileName = arg as String;
            if (motionController != null && (sFileName != null || AskFileName(new Microsoft.Win32.OpenFileDialog(), out sFileName)))
            {
                motionController.LoadConfigurationFile(sFileName);
                CategoryHelper.UpdateNodeNotSyncImageVisibilityFromAllCategories(motionController);
                AfterReadParametersDelegate?.Invoke();
            }
        }

        /// <summary>
        /// A file named by the caller gets the drive's section added at its end; a file the user
        /// picks here is written anew.
        /// </summary>
        private void OnSaveFile(object arg)
        {
            MotionController motionController = GetCurrentMotionController(false);
            String sFileName = arg as String;
            if (motionController != null && (sFileName != null || AskFileName(new Microsoft.Win32.SaveFileDialog(), out sFileName)))
            {
                if (arg == null)
                {
                    System.IO.File.Delete(sFileName);
                }
                motionController.SaveConfigurationFile(sFileName);
            }
        }

        private static bool AskFileName(Microsoft.Win32.FileDialog dialog, out String sFileName)
        {
            dialog.DefaultExt = ".xml";
            dialog.Filter = "Extensible Markup Language (.xml)|*.xml";
            sFileName = dialog.ShowDialog() == true ? dialog.FileName : null;
            return sFileName != null;
        }

        private static bool AskUser(String sTitle, String sMessage)
        {
            bool bAccepted = false;
            UserInteractionWindow window = new UserInteractionWindow(UserWindowType.OkCancel, sTitle, sMessage, "", "");
            window.Owner = Application.Current.MainWindow;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.Closed += (sender, e) => bAccepted = e.DialogResult == true;
            window.ShowDialog();
            return bAccepted;
        }

        private void OnAbout(object arg)
        {
            String sAppName = (String)ConfigParametersManager.Instance.GetValue("app_name_text");
            UserInteractionWindow window = new UserInteractionWindow(UserWindowType.OkCancel, ResourceTexts.AboutWindowHeaderText + " " + sAppName,
                sAppName + Environment.NewLine + "Version " + CommonValues.sCSoftwareVersion, "", "");
            window.Owner = Application.Current.MainWindow;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();
        }
        #endregion

        /// <summary>
        /// A button for the plug-in the parameter names; none when it names no plug-in.
        /// </summary>
        private void AddCustomAppButton(String sButtonName, String sParameterKey)
        {
            String sAppKey = ConfigParametersManager.Instance.GetValue(sParameterKey) as String;
            if (!String.IsNullOrEmpty(sAppKey))
            {
                Buttons.Add(new ToolbarButton(sButtonName, sAppKey.ToUpperInvariant(), null, "Open " + sAppKey, null));
            }
        }

        private static String Image(String sFileName)
        {
            return (String)MCManager.ResourceNames.ImageConverter.Convert(null, null, sFileName, null);
        }
    }
}
