/*
 * Backs the PDO settings page: it exposes one of eight PDO settings (four transmit, four receive)
 * for editing and compares each value with a second set read from ConfigHelperSync, so that
 * changed fields and PDO tabs get the modified brush. Navigating to the page with an "ID"
 * parameter looks up the online controller, loads both settings sets, selects TPDO1 and registers
 * the toolbar's after-read and after-write callbacks. Navigating away writes the edits back and
 * drops every reference. Selecting a PDO rebuilds the list of objects the register list allows for
 * that direction, plus a fixed-length grid of mapped objects padded with empty placeholders. Edits
 * in that grid flow back into the PDO's mapped list and used byte count through a
 * collection-changed handler, which is muted while the grid is refilled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using Telerik.Windows.Controls;
using MCLIB_NET;
using MCLocalization;
using MCLocalization.Resources;
using MCManager;
using MCManager.Models;
using Enums = MCManager.Models.Enums;
using ResourceNames = MCManager.ResourceNames;
namespace MCSettings.ViewModels
{
    /// <summary>
    /// Also a Prism region member whose view is dropped on deactivation, because KeepAlive returns
    /// false. Most properties read _currentPDO and _currentPDOSync without null checks, so bindings
    /// should only be evaluated after GetParameters has selected a PDO.
    /// </summary>
    public class PDOSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        #region Definitions
        
        /// <summary>
        /// Positions of the three event modes exposed through CurrentPDOEventModeIndex; the getter
        /// derives one of them from EventTime and InhibitTime, and the setter accepts the same
        /// positions.
        /// </summary>
        const int EVENT_MODE_VALUE_CHANGED_INDEX = 0;
        const int EVENT_MODE_TIMER_INDEX = 1;
        const int EVENT_MODE_BOTH_INDEX = 2;
        /// <summary>
        /// An EventTime equal to this value is read as "value changed only", with no event timer.
        /// </summary>
        const UInt16 DISABLED_TIMER = 0;

        /// <summary>
        /// The numeric values double as positions in SettingPDOCollection for both the edited set
        /// and the synced set, so this order (TPDO1 to TPDO4, then RPDO1 to RPDO4) must match the
        /// order of those collections.
        /// </summary>
        public enum AvailablePDOs
        {
            TPDO1 = 0,
            TPDO2,
            TPDO3,
            TPDO4,
            RPDO1,
            RPDO2,
            RPDO3,
            RPDO4
        };

       

        #endregion

        private readonly IRegionManager _regionManager;
        /// <summary>
        /// Online controller chosen by OnNavigatedTo. It supplies the register list, both config
        /// helpers and the units converter, and stays null until the first navigation with an ID.
        /// </summary>
        private MotionController _myMC;

        /// <summary>
        /// Objects that may be mapped into the current PDO. Rebuilt in place by
        /// UpdateMappableObjectList, so the instance bound to the view stays the same.
        /// </summary>
        private ObservableCollection<MCObject> _mappableObjects = null;

        /// <summary>
        /// Grid rows for the current PDO: real mapped objects first, then empty placeholders. Its
        /// CollectionChanged handler is wired once in the constructor, so replacing this instance
        /// through the setter would detach that handler.
        /// </summary>
        private ObservableCollection<MCObject> _mappedObjects = null;

        public Visibility AreSectionLinksAvailable
        {
            get
            {
                return DocumentationLinks.AreSectionLinksAvailable ? Visibility.Visible : Visibility.Collapsed;//Are section links available?
            }
        }
        public string SettingTitle
        {
            get
            {
                return ResourceTexts.PDOSettingsTitleText.ToUpperInvariant();
            }
        }
        public string HeaderImage
        {
            get
            {
                // Resolves the header icon file name through the shared image converter; only the
                // parameter argument is used here.
                return (string)ResourceNames.ImageConverter.Convert(null, null, "pdo_48.png", null);
            }
        }

        public string InfoImage
        {
            get
            {
                return (string)ResourceNames.ImageConverter.Convert(null, null, "info_32.png", null);
            }
        }

        public ObservableCollection<MCObject> MappableObjects
        {
            get
            {
                return _mappableObjects;
            }
            set
            {
                _mappableObjects = value;
                OnPropertyChanged(()=>MappableObjects);
            }
        }

        public ObservableCollection<MCObject> MappedObjects
        {
            get
            {
                return _mappedObjects;
            }
            set
            {
                _mappedObjects = value;
                OnPropertyChanged(()=>MappedObjects);
                // The tab brushes depend on the mapped objects, so they are re-raised whenever the
                // collection is replaced.
                UpdatePDOColor();
            }
        }


        /// <summary>
        /// Editable PDO settings taken from ConfigHelper; _settings_PropertyChanged listens to it
        /// between GetParameters and ResetLocalModelSettingsVariables.
        /// </summary>
        private SettingsPDOs _pdos = null;
        /// <summary>
        /// Reference set from ConfigHelperSync; each colour getter compares the edited value
        /// against the matching entry here.
        /// </summary>
        private SettingsPDOs _pdosSync = null;
        
       
        private SettingsPDO _currentPDO = null;

        public SettingsPDO CurrentPDO
        {
            get
            {
                return _currentPDO;
            }
            set
            {
                // The sync counterpart must be looked up before anything else, because the colour
                // getters raised below dereference _currentPDOSync.
                _currentPDO = value;
                
                //Get the associated Synchronized Setting
                _currentPDOSync = GetAssociatedSyncSetting(_currentPDO);

                //Update the Collections
                UpdateMappableObjectList();
                // Refilling the grid also recomputes UsedMappingCapacity for the new PDO, so this
                // must come after the mappable list and before the values are re-raised.
                UpdateMappedObjectList();

                //Update the Parameter Values
                UpdateParameterValues();
                UpdateVisibilities();
                UpdateParameterColors();
            }
        }

        /// <summary>
        /// Entry at the same collection position as _currentPDO in the synced set; set only by the
        /// CurrentPDO setter and cleared on reset.
        /// </summary>
        SettingsPDO _currentPDOSync = null;

        #region PDO General
        /// <summary>
        /// Each editable property in this region follows one pattern: write through to the model,
        /// raise the property and its colour, then refresh every tab brush, since any field can
        /// change the current tab's state.
        /// </summary>
        public bool IsPDOActive
        {
            get
            {
                return _currentPDO.IsActive;
            }
            set
            {
                _currentPDO.IsActive = value;
                OnPropertyChanged(()=>IsPDOActive);
                OnPropertyChanged(()=>PDOActiveColor);

                UpdatePDOColor();
            }
        }
        public UInt16 CurrentPDOCOB_ID
        {
            get
            {
                return _currentPDO.COB_ID;
            }
            set
            {
                _currentPDO.COB_ID = value;
                OnPropertyChanged(()=>CurrentPDOCOB_ID);
                OnPropertyChanged(()=>COBIdColor);

                UpdatePDOColor();
            }
        }

        public Byte CurrentPDONumberOfSYNCToSendPDO
        {
            get
            {
                return _currentPDO.NumberOfSYNCToSendPDO;
            }
            set
            {
                _currentPDO.NumberOfSYNCToSendPDO = value;
                OnPropertyChanged(()=>CurrentPDONumberOfSYNCToSendPDO);
                OnPropertyChanged(()=>NumberOfSYNCToSendPDOColor);

                UpdatePDOColor();
            }
        }

        public UInt16 CurrentPDOInhibitTime
        {
            get
            {
                return _currentPDO.InhibitTime;
            }
            set
            {
                _currentPDO.InhibitTime = value;
                OnPropertyChanged(()=>CurrentPDOInhibitTime);
                OnPropertyChanged(()=>InhibitTimeColor);

                UpdatePDOColor();

            }
        }

        public UInt16 CurrentPDOEventTime
        {
            get
            {
                return _currentPDO.EventTime;
            }
            set
            {
                _currentPDO.EventTime = value;
                OnPropertyChanged(()=>CurrentPDOEventTime);
                OnPropertyChanged(()=>EventTimeColor);

                UpdatePDOColor();
            }
        }
        /// <summary>
        /// Read-only here. UpdateMappedObjectList uses it to decide how many placeholders each real
        /// mapped object replaces.
        /// </summary>
        public int CurrentPDOMaximumMappingCapacity
        {
            get
            {
                return _currentPDO.MaximumMappingCapacity;
            }
        }
        /// <summary>
        /// Unlike the other setters this raises no colour or tab update, because used capacity is
        /// not part of the modified-state comparison.
        /// </summary>
        public byte CurrentPDOUsedMappingCapacity
        {
            get
            {
                return _currentPDO.UsedMappingCapacity;
            }
            set
            {
                _currentPDO.UsedMappingCapacity = value;
                OnPropertyChanged(()=>CurrentPDOUsedMappingCapacity);
            }
        }
        #endregion
        #region Transmission Type
        /// <summary>
        /// Only one of the two transmission type selectors is visible, depending on whether the
        /// current PDO transmits or receives.
        /// </summary>
        public Visibility TPDOTransmissionTypesVisibility
        {
            get
            {
                return _currentPDO.PDOType == PDOType.TPDO ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        public Visibility RPDOTransmissionTypesVisibility
        {
            get
            {
                return _currentPDO.PDOType == PDOType.RPDO ? Visibility.Visible : Visibility.Collapsed;
            }
        }


        /// <summary>
        /// The selector position is cast straight to and from PDOTransmissionType, so the order of
        /// the view's items must follow the enum's numeric values.
        /// </summary>
        public int CurrentPDOTransmissionTypeIndex
        {
            get
            {
                return (int)_currentPDO.TransmissionType;
            }
            set
            {

                _currentPDO.TransmissionType = (PDOTransmissionType)value;
                OnPropertyChanged(()=>CurrentPDOTransmissionTypeIndex);
                OnPropertyChanged(()=>TransmissionTypeColor);

                UpdatePDOColor();
            }
        }
        /// <summary>
        /// Event mode is not stored; it is inferred from the two timers. For example, EventTime 0
        /// gives index 0, EventTime 100 with InhibitTime 100 gives index 1, and EventTime 100 with
        /// InhibitTime 20 gives index 2.
        /// </summary>
        public int CurrentPDOEventModeIndex
        {
            get
            {
                if(_currentPDO.EventTime == DISABLED_TIMER)
                {
                    return EVENT_MODE_VALUE_CHANGED_INDEX; //Event Mode = Value Changed
                }
                else if (_currentPDO.EventTime == _currentPDO.InhibitTime)
                {
                    return EVENT_MODE_TIMER_INDEX; //Value Event Timer
                }
                else
                {
                    return EVENT_MODE_BOTH_INDEX; // Value Changed + Event Timer
                }
            }
            // Writing a mode changes a timer so that the getter yields that mode afterwards. Index
            // 0 clears EventTime, index 1 copies EventTime into InhibitTime, and index 2 leaves
            // both unchanged. If EventTime is 0, choosing index 1 sets InhibitTime to 0 and the
            // getter still reports index 0, because the disabled check comes first.
            set
            {
                switch (value)
                {
                    case EVENT_MODE_VALUE_CHANGED_INDEX:
                        _currentPDO.EventTime = 0;
                        break;
                    case EVENT_MODE_TIMER_INDEX:
                        _currentPDO.InhibitTime = _currentPDO.EventTime;
                        break;
                    case EVENT_MODE_BOTH_INDEX:
                        break;
                    default:
                        break;
                }
                // Both timer colours are raised because mode 0 changes EventTime and mode 1
                // changes InhibitTime.
                OnPropertyChanged(()=>CurrentPDOEventModeIndex);
                OnPropertyChanged(()=>EventTimeColor);
                OnPropertyChanged(()=>InhibitTimeColor);

                UpdatePDOColor();
            }
        }
        #endregion
        #region Parameter Colors
        /// <summary>
        /// Each brush in this region compares one field of the current PDO with its synced
        /// counterpart and returns the modified brush when they differ.
        /// </summary>
        public Brush PDOActiveColor
        {
            get
            {
                return (_currentPDO.IsActive != _currentPDOSync.IsActive) ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush;
            }
        }
        public Brush COBIdColor
        {
            get
            {
                return (_currentPDO.COB_ID != _currentPDOSync.COB_ID) ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush;
            }
        }
        public Brush TransmissionTypeColor
        {
            get
            {
                return (_currentPDO.TransmissionType != _currentPDOSync.TransmissionType) ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush;
            }
        }

        public Brush  NumberOfSYNCToSendPDOColor
        {
            get
            {
                return (_currentPDO.NumberOfSYNCToSendPDO != _currentPDOSync.NumberOfSYNCToSendPDO) ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush;
            }
        }
        public Brush EventTimeColor
        {
            get
            {
                return (_currentPDO.EventTime != _currentPDOSync.EventTime) ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush;
            }
        }
        public Brush InhibitTimeColor
        {
            get
            {
                return (_currentPDO.InhibitTime != _currentPDOSync.InhibitTime) ? LayoutValues.ModifiedBrush : LayoutValues.BaseBrush;
            }
        }
        #endregion
        #region Tab Colors
        /// <summary>
        /// The current tab is marked modified when any of the six scalar fields differs from the
        /// synced copy, or when the mapped object lists differ in length, index or subindex. It
        /// returns the base brush when no PDO is selected.
        /// </summary>
        public Brush CurrentPDOColor
        {
            get
            {
                if(_currentPDO != null)
                {
                    if ((_currentPDO.IsActive != _currentPDOSync.IsActive) ||
                    (_currentPDO.COB_ID != _currentPDOSync.COB_ID) ||
                    (_currentPDO.TransmissionType != _currentPDOSync.TransmissionType) ||
                    (_currentPDO.NumberOfSYNCToSendPDO != _currentPDOSync.NumberOfSYNCToSendPDO) ||
                    (_currentPDO.EventTime != _currentPDOSync.EventTime) ||
                    (_currentPDO.InhibitTime != _currentPDOSync.InhibitTime) ||
                    (IsNotMappedParametersSynched(_currentPDO)))
                    {
                        return LayoutValues.ModifiedBrush;
                    }
                    else
                    {
                        return LayoutValues.BaseBrush;
                    }
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }
        /// <summary>
        /// The eight tab brushes below repeat the CurrentPDOColor test for a fixed position in the
        /// collections. Only _pdos is null-checked; _pdosSync is assumed to be loaded whenever
        /// _pdos is, as GetParameters and ResetLocalModelSettingsVariables set and clear them
        /// together.
        /// </summary>
        public Brush TPDO1Color
        {
            get
            {
                if (_pdos != null)
                {
                    if ((_pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO1].IsActive != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.TPDO1].IsActive) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO1].COB_ID != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.TPDO1].COB_ID) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO1].TransmissionType != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.TPDO1].TransmissionType) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO1].NumberOfSYNCToSendPDO != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.TPDO1].NumberOfSYNCToSendPDO) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO1].EventTime != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.TPDO1].EventTime) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO1].InhibitTime != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.TPDO1].InhibitTime) ||
                   (IsNotMappedParametersSynched(_pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO1])))
                    {
                        return LayoutValues.ModifiedBrush;
                    }
                    else
                    {
                        return LayoutValues.BaseBrush;
                    }
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }
        public Brush TPDO2Color
        {
            get
            {
                if (_pdos != null)
                {
                    if ((_pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO2].IsActive != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.TPDO2].IsActive) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO2].COB_ID != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.TPDO2].COB_ID) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO2].TransmissionType != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.TPDO2].TransmissionType) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO2].NumberOfSYNCToSendPDO != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.TPDO2].NumberOfSYNCToSendPDO) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO2].EventTime != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.TPDO2].EventTime) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO2].InhibitTime != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.TPDO2].InhibitTime) ||
                   (IsNotMappedParametersSynched(_pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO2])))
                    {
                        return LayoutValues.ModifiedBrush;
                    }
                    else
                    {
                        return LayoutValues.BaseBrush;
                    }
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }
        public Brush TPDO3Color
        {
            get
            {
                if (_pdos != null)
                {
                    if ((_pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO3].IsActive != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.TPDO3].IsActive) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO3].COB_ID != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.TPDO3].COB_ID) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO3].TransmissionType != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.TPDO3].TransmissionType) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO3].NumberOfSYNCToSendPDO != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.TPDO3].NumberOfSYNCToSendPDO) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO3].EventTime != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.TPDO3].EventTime) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO3].InhibitTime != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.TPDO3].InhibitTime) ||
                   (IsNotMappedParametersSynched(_pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO3])))
                    {
                        return LayoutValues.ModifiedBrush;
                    }
                    else
                    {
                        return LayoutValues.BaseBrush;
                    }
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }
        public Brush TPDO4Color
        {
            get
            {
                if (_pdos != null)
                {
                    if ((_pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO4].IsActive != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.TPDO4].IsActive) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO4].COB_ID != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.TPDO4].COB_ID) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO4].TransmissionType != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.TPDO4].TransmissionType) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO4].NumberOfSYNCToSendPDO != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.TPDO4].NumberOfSYNCToSendPDO) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO4].EventTime != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.TPDO4].EventTime) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO4].InhibitTime != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.TPDO4].InhibitTime) ||
                   (IsNotMappedParametersSynched(_pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO4])))
                    {
                        return LayoutValues.ModifiedBrush;
                    }
                    else
                    {
                        return LayoutValues.BaseBrush;
                    }
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }
        public Brush RPDO1Color
        {
            get
            {
                if (_pdos != null)
                {
                    if ((_pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO1].IsActive != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.RPDO1].IsActive) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO1].COB_ID != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.RPDO1].COB_ID) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO1].TransmissionType != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.RPDO1].TransmissionType) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO1].NumberOfSYNCToSendPDO != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.RPDO1].NumberOfSYNCToSendPDO) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO1].EventTime != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.RPDO1].EventTime) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO1].InhibitTime != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.RPDO1].InhibitTime) ||
                   (IsNotMappedParametersSynched(_pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO1])))
                    {
                        return LayoutValues.ModifiedBrush;
                    }
                    else
                    {
                        return LayoutValues.BaseBrush;
                    }
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }
        public Brush RPDO2Color
        {
            get
            {
                if (_pdos != null)
                {
                    if ((_pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO2].IsActive != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.RPDO2].IsActive) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO2].COB_ID != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.RPDO2].COB_ID) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO2].TransmissionType != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.RPDO2].TransmissionType) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO2].NumberOfSYNCToSendPDO != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.RPDO2].NumberOfSYNCToSendPDO) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO2].EventTime != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.RPDO2].EventTime) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO2].InhibitTime != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.RPDO2].InhibitTime) ||
                   (IsNotMappedParametersSynched(_pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO2])))
                    {
                        return LayoutValues.ModifiedBrush;
                    }
                    else
                    {
                        return LayoutValues.BaseBrush;
                    }
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }
        public Brush RPDO3Color
        {
            get
            {
                if (_pdos != null)
                {
                    if ((_pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO3].IsActive != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.RPDO3].IsActive) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO3].COB_ID != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.RPDO3].COB_ID) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO3].TransmissionType != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.RPDO3].TransmissionType) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO3].NumberOfSYNCToSendPDO != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.RPDO3].NumberOfSYNCToSendPDO) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO3].EventTime != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.RPDO3].EventTime) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO3].InhibitTime != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.RPDO3].InhibitTime) ||
                   (IsNotMappedParametersSynched(_pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO3])))
                    {
                        return LayoutValues.ModifiedBrush;
                    }
                    else
                    {
                        return LayoutValues.BaseBrush;
                    }
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }
        public Brush RPDO4Color
        {
            get
            {
                if (_pdos != null)
                {
                    if ((_pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO4].IsActive != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.RPDO4].IsActive) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO4].COB_ID != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.RPDO4].COB_ID) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO4].TransmissionType != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.RPDO4].TransmissionType) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO4].NumberOfSYNCToSendPDO != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.RPDO4].NumberOfSYNCToSendPDO) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO4].EventTime != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.RPDO4].EventTime) ||
                   (_pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO4].InhibitTime != _pdosSync.SettingPDOCollection[(int)AvailablePDOs.RPDO4].InhibitTime) ||
                   (IsNotMappedParametersSynched(_pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO4])))
                    {
                        return LayoutValues.ModifiedBrush;
                    }
                    else
                    {
                        return LayoutValues.BaseBrush;
                    }
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }

        #endregion
        /// <summary>
        /// The region manager comes from the service locator. The grid is pre-filled with
        /// placeholders before any PDO exists, and the handler ignores those additions because
        /// _currentPDO is still null.
        /// </summary>
        public PDOSettingsViewModel() 
        {
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();

            ResetLocalModelSettingsVariables();

            _isInitializingMappedObjectList = false;

            _mappableObjects = new ObservableCollection<MCObject>();
            _mappedObjects = new ObservableCollection<MCObject>();

            _mappedObjects.CollectionChanged += new NotifyCollectionChangedEventHandler(_mappedObjects_CollectionChanged);
            InitializeMappedObjectList();
        }
  
        #region INavigationAware interface implementation
        /// <summary>
        /// Any navigation request may reuse this instance.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) 
        {
            return true; 
        }

        /// <summary>
        /// Does nothing unless the navigation carries an "ID", which names the online controller to
        /// edit and is also written into the current drive info.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext.Parameters["ID"] != null)
            {
                var id = (string)navigationContext.Parameters["ID"];

                MCManagerClass.Instance.CurrentDriveInfo.Name = id;

                _myMC = MCManagerClass.Instance.getOnlineMCByName(id);
                // Removing before adding keeps a repeated navigation from subscribing the same
                // handler twice.
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
                _myMC.UnitsConverter.PropertyChanged += UnitsConverter_PropertyChanged;

                // Loads both settings sets and selects TPDO1. If it fails, only an error is shown,
                // and the steps below still run with whatever state was set.
                GetParameters();

                // The toolbar calls back after a parameter read or write so that lists, values and
                // colours reflect the reloaded model.
                Toolbar.Instance.AfterReadParametersDelegate = AfterReadWriteParameters;
                Toolbar.Instance.AfterWriteParametersDelegate = AfterReadWriteParameters;

                //Update the view
                CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.PDO, _myMC);
                AfterReadWriteParameters();
            }
        }

        

        /// <summary>
        /// Writes the PDO edits back into the controller's parameter dictionary and refreshes the
        /// tree node's out-of-sync marker, but only while the connection is up. The units handler
        /// and toolbar callbacks are detached in every case.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            if (_myMC != null)
            {
                if (!_myMC.ConnectionLost)
                {
                    CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.PDO, _myMC);
                    Tree.Instance.UpdateNodeNotSyncImageVisibility(CategoryHelper.GetNodeCategoryPath(Category.PDO, _myMC), _myMC);
                }
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
            }

            Toolbar.Instance.AfterReadParametersDelegate = null;
            Toolbar.Instance.AfterWriteParametersDelegate = null;

            // Drops the settings references and unsubscribes from their change events, so a later
            // navigation starts from GetParameters again.
            ResetLocalModelSettingsVariables();
        }

        public bool KeepAlive { get { return false; } }
        #endregion

        /// <summary>
        /// Selects the PDO at the enum's position in the edited collection, so the CurrentPDO
        /// setter performs the full refresh. Requires GetParameters to have loaded _pdos.
        /// </summary>
        public void ChangeCurrentPDO(AvailablePDOs newPDO)
        {
            switch (newPDO)
            {
                case AvailablePDOs.TPDO1:
                    CurrentPDO = _pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO1];
                    break;
                case AvailablePDOs.TPDO2:
                    CurrentPDO = _pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO2];
                    break;
                case AvailablePDOs.TPDO3:
                    CurrentPDO = _pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO3];
                    break;
                case AvailablePDOs.TPDO4:
                    CurrentPDO = _pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO4];
                    break;
                case AvailablePDOs.RPDO1:
                    CurrentPDO = _pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO1];
                    break;
                case AvailablePDOs.RPDO2:
                    CurrentPDO = _pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO2];
                    break;
                case AvailablePDOs.RPDO3:
                    CurrentPDO = _pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO3];
                    break;
                case AvailablePDOs.RPDO4:
                    CurrentPDO = _pdos.SettingPDOCollection[(int)AvailablePDOs.RPDO4];
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Full refresh in a fixed order: rebuild both lists, which may change UsedMappingCapacity,
        /// then raise values, visibilities and colours.
        /// </summary>
        private void AfterReadWriteParameters()
        {
            UpdateMappableObjectList();
            UpdateMappedObjectList();

            UpdateParameterValues();
            UpdateVisibilities();
            UpdateParameterColors();
        }

        #region Private Methods

        /// <summary>
        /// Listens to both settings sets. It first re-raises the model's own property name and that
        /// name with "Color" appended, then maps the model names to the view-model properties that
        /// wrap them.
        /// </summary>
        void _settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
            OnPropertyChanged(e.PropertyName + "Color");

            if (e.PropertyName == "IsActive")
            {
                OnPropertyChanged(() => IsPDOActive);
                OnPropertyChanged(()=>PDOActiveColor);
                UpdatePDOColor();
            }
            if (e.PropertyName == "COB_ID")
            {
                OnPropertyChanged(() => CurrentPDOCOB_ID);
                OnPropertyChanged(()=>COBIdColor);
                UpdatePDOColor();
            }
            if (e.PropertyName == "NumberOfSYNCToSendPDO")
            {
                OnPropertyChanged(() => CurrentPDONumberOfSYNCToSendPDO);
                OnPropertyChanged(()=>NumberOfSYNCToSendPDOColor);
                UpdatePDOColor();
            }
            // A change to either timer can change the derived event mode, so both timers, their
            // colours and the mode index are raised together.
            if (e.PropertyName == "EventTime" || e.PropertyName == "InhibitTime")
            {
                OnPropertyChanged(() => CurrentPDOEventModeIndex);
                OnPropertyChanged(()=>CurrentPDOEventTime);
                OnPropertyChanged(()=>CurrentPDOInhibitTime);
                OnPropertyChanged(()=>EventTimeColor);
                OnPropertyChanged(()=>InhibitTimeColor);
                UpdatePDOColor();
            }
            if (e.PropertyName == "UsedMappingCapacity")
            {
                OnPropertyChanged(() => CurrentPDOUsedMappingCapacity);
            }
            if (e.PropertyName == "TransmissionType")
            {
                OnPropertyChanged(() => CurrentPDOTransmissionTypeIndex);
                OnPropertyChanged(()=>TransmissionTypeColor);
                UpdatePDOColor();
            }
            
        }

        void UnitsConverter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_myMC != null)
            {
                if (!_myMC.ConnectionLost)
                {
                }
            }
        }

        /// <summary>
        /// Both containers are unsubscribed before being cleared; otherwise the old settings
        /// objects would keep calling into this instance.
        /// </summary>
        private void ResetLocalModelSettingsVariables()
        {
            if (_pdos != null)
            {
                _pdos.PropertyChanged -= _settings_PropertyChanged;
            }

            if (_pdosSync != null)
            {
                _pdosSync.PropertyChanged -= _settings_PropertyChanged;
            }

            _pdos = null;
            _pdosSync = null;

            _currentPDO = null;
            _currentPDOSync = null;
        }

        /// <summary>
        /// CurrentPDO is raised last, after every wrapped value.
        /// </summary>
        private void UpdateParameterValues()
        {
            OnPropertyChanged(() => IsPDOActive);
            OnPropertyChanged(() => CurrentPDOCOB_ID);
            OnPropertyChanged(() => CurrentPDONumberOfSYNCToSendPDO);
            OnPropertyChanged(() => CurrentPDOInhibitTime);
            OnPropertyChanged(() => CurrentPDOEventTime);
            OnPropertyChanged(() => CurrentPDOTransmissionTypeIndex);
            OnPropertyChanged(() => CurrentPDOEventModeIndex);
            OnPropertyChanged(() => CurrentPDOMaximumMappingCapacity);
            OnPropertyChanged(() => CurrentPDOUsedMappingCapacity);

            OnPropertyChanged(() => CurrentPDO);
        }
        private void UpdateVisibilities()
        {
            OnPropertyChanged(() => TPDOTransmissionTypesVisibility);
            OnPropertyChanged(() => RPDOTransmissionTypesVisibility);
        }
        
        /// <summary>
        /// Raises the six field brushes, then all tab brushes through UpdatePDOColor.
        /// </summary>
        private void UpdateParameterColors()
        {
            OnPropertyChanged(()=> PDOActiveColor);
            OnPropertyChanged(()=> COBIdColor);
            OnPropertyChanged(()=> TransmissionTypeColor);
            OnPropertyChanged(()=> NumberOfSYNCToSendPDOColor);
            OnPropertyChanged(()=> EventTimeColor);
            OnPropertyChanged(()=> InhibitTimeColor);
            UpdatePDOColor();
        }

        /// <summary>
        /// All eight tabs are raised, not only the current one, because every tab brush compares
        /// live settings and any of them could have changed after a read or write.
        /// </summary>
        private void UpdatePDOColor()
        {
            OnPropertyChanged(()=> CurrentPDOColor);
            OnPropertyChanged(()=> TPDO1Color);
            OnPropertyChanged(()=> TPDO2Color);
            OnPropertyChanged(()=> TPDO3Color);
            OnPropertyChanged(()=> TPDO4Color);
            OnPropertyChanged(()=> RPDO1Color);
            OnPropertyChanged(()=> RPDO2Color);
            OnPropertyChanged(()=> RPDO3Color);
            OnPropertyChanged(()=> RPDO4Color);
        }


        /// <summary>
        /// Subscribes to both the edited and the synced settings so that a change on either side
        /// refreshes values and colours. Setting CurrentPDO to TPDO1 already refreshes the view;
        /// AfterReadWriteParameters repeats that refresh.
        /// </summary>
        private void GetParameters()
        {
            try
            {
                _pdos = _myMC.ConfigHelper.PDOsSettings;
                _pdos.PropertyChanged += _settings_PropertyChanged;

                _pdosSync = _myMC.ConfigHelperSync.PDOsSettings;
                _pdosSync.PropertyChanged += _settings_PropertyChanged;

                CurrentPDO = _pdos.SettingPDOCollection[(int)AvailablePDOs.TPDO1];
                AfterReadWriteParameters();
            }
            catch (Exception e)
            {
                MCManagerClass.ShowError(e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Returns true when the PDO's mapped objects differ from the synced copy. A differing
        /// count is enough; otherwise each position is compared by numeric index and subindex. For
        /// example, the lists [A,B] and [A,C] differ at position 1 and give true. Once result is
        /// true it stays true, because of the OR.
        /// </summary>
        private bool IsNotMappedParametersSynched(SettingsPDO pdo)
        {
            SettingsPDO sync = GetAssociatedSyncSetting(pdo);

            bool result = pdo.MappedObjects.Count != sync.MappedObjects.Count;

            if (!result)
            {
                for (int i = 0; i < pdo.MappedObjects.Count; i++)
                {
                    result= result || ((DataConverter.getNumericValueU32(pdo.MappedObjects[i].Index) != DataConverter.getNumericValueU32(sync.MappedObjects[i].Index)) ||
                                (DataConverter.getNumericValueU32(pdo.MappedObjects[i].SubIndex) != DataConverter.getNumericValueU8(sync.MappedObjects[i].SubIndex)));
                }
            }

            return result;
        }

        /// <summary>
        /// Rebuilds the mappable list for the current PDO's direction from the controller's
        /// register list; the list stays empty when there is no controller or register list.
        /// </summary>
        private void UpdateMappableObjectList()
        {

            //First clear all the collections
            _mappableObjects.Clear();

            if (_myMC != null && _myMC.RegisterList != null)
            {
                //Iterate through the Master PDOList
                foreach (var masterObject in _myMC.RegisterList)
                {
                    //Evaluate only mappable objects and sub objects
                    if (masterObject.IsPDOMappable != Enums.PDOmapping.PDOMappable_NoMappable)
                    {
                        // Needs _currentPDO to be set whenever the register list is present; the
                        // TPDO or RPDO rules below decide the direction.
                        if (((_currentPDO.PDOType == PDOType.TPDO) && IsTPDOMappable(masterObject)) ||
                            ((_currentPDO.PDOType == PDOType.RPDO) && IsRPDOMappable(masterObject)))
                        {
                            _mappableObjects.Add(new MCObject(masterObject));
                        }
                    }

                    // Sub-objects are checked on their own, whether or not their parent object
                    // qualified.
                    if (masterObject.SubNumber > 0)
                    {
                        foreach (var subObject in masterObject.SubObjects)
                        {
                            //Evaluate only mappable objects and sub objects
                            if (subObject.IsPDOMappable != Enums.PDOmapping.PDOMappable_NoMappable)
                            {
                                if (((_currentPDO.PDOType == PDOType.TPDO) && IsTPDOMappable(subObject)) ||
                                    ((_currentPDO.PDOType == PDOType.RPDO) && IsRPDOMappable(subObject)))
                                {
                                    // Sub-objects are labelled with the parent's name in brackets
                                    // on a first line and their own name on a second, so that
                                    // same-named sub-entries can be told apart.
                                    _mappableObjects.Add(new MCObject(subObject) { Name = "[" + masterObject.Name + "]" + Environment.NewLine + subObject.Name });
                                }
                            }
                        }
                    }
                }
            }

            OnPropertyChanged(() => MappableObjects);
        }

        /// <summary>
        /// Puts the current PDO's mapped objects at the front of the placeholder grid. The grid
        /// stays eight rows long while the objects fit within MaximumMappingCapacity.
        /// </summary>
        private void UpdateMappedObjectList()
        {
            //First clear the grid view
            InitializeMappedObjectList();

            int i = 0;
            foreach (var item in _currentPDO.MappedObjects)
            {
                // Each insert pushes one placeholder toward the end, and the RemoveAt below drops
                // the last row. With 8 placeholders, capacity 8 and 2 mapped objects, the grid
                // goes 9 to 8, then 9 to 8, giving 2 objects and 6 placeholders. Objects beyond
                // the capacity are inserted without any removal, so the grid grows. The
                // initializing flag is off here, so each insert and removal also fires the
                // collection-changed handler.
                _mappedObjects.Insert(i++, new MCObject(item));

                //Get only the max number of Mapped Objects
                if (i <= _currentPDO.MaximumMappingCapacity)
                {
                    //Remove the space for the new one
                    _mappedObjects.RemoveAt(_mappedObjects.Count - 1);
                }
            }

            // Recomputed from every row, including placeholders, using the byte sizes in
            // GetCollectionByteSize.
            _currentPDO.UsedMappingCapacity = GetCollectionByteSize(_mappedObjects);
            OnPropertyChanged(() => CurrentPDOUsedMappingCapacity);

            OnPropertyChanged(() => MappedObjects);
        }

        /// <summary>
        /// True only while InitializeMappedObjectList fills the grid, so that the
        /// collection-changed handler leaves the PDO's mapped list alone.
        /// </summary>
        private bool _isInitializingMappedObjectList = false;

        /// <summary>
        /// Empties the grid and refills it with eight placeholder rows that IsDummyObject
        /// recognises by their empty Index, SubIndex and Name.
        /// </summary>
        private void InitializeMappedObjectList()
        {
            _isInitializingMappedObjectList = true;

            _mappedObjects.Clear();

            //Don't find a better way to do this, the items wont be addeda because there's something similar in the ObservableCollection
            MCObject Dummy = new MCObject { Index = "", SubIndex = "", Name = "", DataType = DataTypeValue.INTEGER32 };

            //FOR SE 8 MAPPABLE OBJECTS
            _mappedObjects.Add(Dummy);
            // The remaining rows are built with the MCObject copy constructor from the first
            // placeholder, so each row is its own instance.
            _mappedObjects.Add(new MCObject(Dummy));
            _mappedObjects.Add(new MCObject(Dummy));
            _mappedObjects.Add(new MCObject(Dummy));
            _mappedObjects.Add(new MCObject(Dummy));
            _mappedObjects.Add(new MCObject(Dummy));
            _mappedObjects.Add(new MCObject(Dummy));
            _mappedObjects.Add(new MCObject(Dummy));

            // Cleared only after the last row is added; any later change to the grid is treated as
            // a user edit.
            _isInitializingMappedObjectList = false;
        }

        private bool IsTPDOMappable(MCObject mcobject)
        {
            // An object is TPDO-mappable if it is marked TPDO or both ways directly, or if it has
            // an inverted marking and is read-only on the device.
            return ((mcobject.IsPDOMappable == Enums.PDOmapping.TPDOMappable) || (mcobject.IsPDOMappable == Enums.PDOmapping.Both) ||
                    ((mcobject.IsPDOMappable == Enums.PDOmapping.InvertedTPDOMappable) && (mcobject.AccessType == AccessTypeValue.ReadOnly)) ||
                    ((mcobject.IsPDOMappable == Enums.PDOmapping.Inverted) && (mcobject.AccessType == AccessTypeValue.ReadOnly)));
        }
        /// <summary>
        /// Receive direction: marked RPDO-mappable directly, or carrying an inverted marking with a
        /// writable access type. Objects marked Both are not accepted here, so they appear only in
        /// transmit lists.
        /// </summary>
        private bool IsRPDOMappable(MCObject mcobject)
        {
            return ((mcobject.IsPDOMappable == Enums.PDOmapping.RPDOMappable) ||
                    ((mcobject.IsPDOMappable == Enums.PDOmapping.InvertedTPDOMappable) && (mcobject.AccessType == AccessTypeValue.ReadWrite)) ||
                    ((mcobject.IsPDOMappable == Enums.PDOmapping.Inverted) && (mcobject.AccessType == AccessTypeValue.WriteOnly)));
        }

        /// <summary>
        /// Matches an edited PDO setting to its synced counterpart by position, so both collections
        /// must list the PDOs in the same order. IndexOf gives -1 for a setting that is not in the
        /// edited collection.
        /// </summary>
        private SettingsPDO GetAssociatedSyncSetting(SettingsPDO nonSyncPDOSetting)
        {
            //Get the associated Synchronized Setting
            int pdoIndex = _myMC.ConfigHelper.PDOsSettings.SettingPDOCollection.IndexOf(nonSyncPDOSetting);
            return _myMC.ConfigHelperSync.PDOsSettings.SettingPDOCollection[pdoIndex];
        }

        /// <summary>
        /// Copies grid edits back into the current PDO. It ignores changes made while no PDO is
        /// selected or while placeholders are being loaded.
        /// </summary>
        private void _mappedObjects_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_currentPDO != null)
            {
                if (!_isInitializingMappedObjectList)
                {
                    //Update the Used Mapping Capacity
                    _currentPDO.UsedMappingCapacity = GetCollectionByteSize(_mappedObjects);

                    //Get only the objects that are not Dummy
                    List<MCObject> newList = new List<MCObject>(
                                                     from mcObject in _mappedObjects
                                                     where !IsDummyObject(mcObject)
                                                     select mcObject);
                    //Update the Mapped Objects List
                    _currentPDO.MappedObjects = new List<MCObject>();
                    foreach (var item in newList)
                    {
                        _currentPDO.MappedObjects.Add(new MCObject(item));
                    }

                    OnPropertyChanged(() => CurrentPDOUsedMappingCapacity);
                    OnPropertyChanged(() => CurrentPDO);

                    // Mapped objects take part in the modified-state test, so the tab brushes are
                    // re-raised after each grid change.
                    UpdatePDOColor();
                }
            }
        }

        /// <summary>
        /// A row counts as a placeholder only when Index, SubIndex and Name are all empty strings,
        /// as set up in InitializeMappedObjectList.
        /// </summary>
        public bool IsDummyObject(MCObject mcObject)
        {
            return (mcObject.Index == "") && (mcObject.SubIndex == "") && (mcObject.Name == "");
        }

        /// <summary>
        /// Adds up each object's DataByteSize string parsed as a byte. Entries that do not parse,
        /// or that exceed 255, are skipped. For example, sizes "4", "2" and "" give 6. The sum is
        /// held in a byte, so a total above 255 wraps around in an unchecked context.
        /// </summary>
        private byte GetCollectionByteSize(System.Collections.IList collection)
        {
            byte result = 0;

            foreach (MCObject mcobject in collection)
            {
                byte aux = 0;
                if(Byte.TryParse(mcobject.DataByteSize, out aux))
                {
                    result += aux;
                }
            }
            return result;
        }

    }
}
