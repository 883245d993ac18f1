/*
 * Backs a dialog that moves or copies the functions of one macro to another macro in a
 * ComposerFile. The constructor fixes the source macro number and proposes a target, and the bound
 * MacroNumberTo and IsCutOperation properties then edit the same config value. OK passes that
 * config to MoveMacroFunctions and then stores it as the MainRegion context. Both commands close
 * the window held in Window, so Window has to be set before either command runs.
 */
using System;
using Microsoft.Practices.Prism.Commands;
using MCComposer.Models;
using MCComposer.Views;
using CommonServiceLocator;
using Microsoft.Practices.Prism.Regions;
using Telerik.Windows.Controls;

namespace MCComposer.ViewModels
{
    public class MacroCopyWindowViewModel : ViewModelBase
    {
        private readonly IRegionManager _regionManager;
        private RadWindow _window;
        private ComposerFile _composerFile;
        private MacroCopyWindowConfig _config;


        public MacroCopyWindowViewModel(ComposerFile composerFile, ushort u16MacroOrigin)
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            _composerFile = composerFile;

            _config._u16MacroNumberFrom = u16MacroOrigin;

            // The proposed target always differs from the source: origin 0 proposes macro 1, and
            // any other origin, for example 5, proposes macro 0.
            if (_config._u16MacroNumberFrom != 0)
            {
                _config._u16MacroNumberTo = 0;
            }
            else
            {
                _config._u16MacroNumberTo = 1;
            }

            // Cut is the preselected operation, and the user can change it through IsCutOperation.
            _config._bIsCutOperation = true;
            
            CancelCommand = new DelegateCommand<object>(OnCancel);
            OkCommand = new DelegateCommand<object>(OnOk);
        }

        public RadWindow Window
        {
            get { return _window; }
            set
            {
                _window = value;
                OnPropertyChanged("Window");
            }
        }

        public string WarningImage
        {
            // Resolves the warning icon through the shared image converter, passing only the file
            // name as the parameter and null for the value, target type and culture.
            get { return (string)MCManager.ResourceNames.ImageConverter.Convert(null, null, @"warning_48.png", null); }
        }

        public ushort MacroNumberTo
        {
            get
            {
                return _config._u16MacroNumberTo;
            }
            set
            {
                _config._u16MacroNumberTo = value;
                OnPropertyChanged("MacroNumberTo");
            }
        }

        public bool IsCutOperation
        {
            get
            {
                return _config._bIsCutOperation;
            }
            set
            {
                _config._bIsCutOperation = value;
                OnPropertyChanged("IsCutOperation");
            }
        }

        public System.Windows.Input.ICommand CancelCommand { get; private set; }
        public void OnCancel(object arg)
        {
            _window.Close();
        }

        public System.Windows.Input.ICommand OkCommand { get; private set; }
        public void OnOk(object arg)
        {
            try
            {
                _composerFile.MoveMacroFunctions(_config._u16MacroNumberFrom, _config._u16MacroNumberTo, _config._bIsCutOperation);

                // Setting the config as the region context makes the source, the target and the
                // cut flag available to code that observes MainRegion.
                _regionManager.Regions["MainRegion"].Context = _config;
                _window.Close();
            }
            catch (Exception ex)
            {
                // If the move throws, the dialog still closes and the region context is not
                // updated.
                _window.Close();
            }
        }
    }
}
