using MCManager;
using MCManager.Models;
using MCManager.ViewModels.ViewHelpers;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using System;
using System.Linq;
using System.Text;
using ResourceNames = MCManager.ResourceNames;

namespace MCSettings.ViewModels
{
    /// <summary>
    /// Page view model for the profiler settings. It wraps the controller's working profiler
    /// settings and its synchronized copy. Values are shown in user units and stored in drive
    /// units, and a field is highlighted when the two copies differ. Both profiler references are
    /// null until navigation supplies an "ID", so a bound getter read before then would dereference
    /// null.
    /// </summary>
    public class ProfilerSettingsViewModel : Telerik.Windows.Controls.ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        /// <summary>
        /// Классы, которые предоставляют механизмы для работы с регионами. Он является местом для выполнения всех регистраций регионов.
        /// </summary>
        private readonly IRegionManager _regionManager;
        /// <summary>
        /// Выделенная ссылка на текущий контроллер
        /// </summary>
        private MotionController _myMC;
        /// <summary>
        /// Ссылка на объект с настройками профайлера оборотов с моделью обработки событий при изменениях значениях свойств
        /// </summary>
        private SettingsProfiler _profiler;

        /// <summary>
        /// Ссылка на объект с синхронными настройками профайлера оборотов с моделью обработки событий при изменениях значениях свойств
        /// </summary>
        private SettingsProfiler _profilerSynch;
        /// <summary>
        /// Конструктор
        /// </summary>
        public ProfilerSettingsViewModel()
        {
            // The region manager is resolved through the service locator rather than injected,
            // because the constructor takes no parameters.
            _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
            // Starts with both profiler references cleared and unsubscribed, the same state
            // OnNavigatedFrom leaves behind.
            ResetLocalModelSettingsVariables();
        }

        public System.Windows.Visibility AreSectionLinksAvailable
        {
            get
            {
                if (!DocumentationLinks.AreSectionLinksAvailable)
                {
                    return System.Windows.Visibility.Collapsed;
                }
                else
                {
                    return System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Изображение заголовка
        /// </summary>
        public string HeaderImage
        {
            get
            {
                return (string)ResourceNames.ImageConverter.Convert(null, null, "profiler_48.png", null);
            }
        }

        /// <summary>
        /// Изображения привязанного в MainView Info
        /// </summary>
        public string InfoImage
        {
            get
            {
                return (string)ResourceNames.ImageConverter.Convert(null, null, "info_32.png", null);
            }
        }


        /// <summary>
        /// Свойство, связывающее ProfileVelocity с MotionScope и View
        /// </summary>
        public double ProfileVelocity
        {
            get
            {
                // The model holds drive units. The converter owned by the current controller maps
                // them to the units shown, so the displayed number changes when that controller's
                // unit settings change.
                return _myMC.UnitsConverter.GetVelocityUserValue(_profiler.ProfileVelocity);
            }
            set
            {
                // Stores the drive-unit equivalent of the typed value. The model's PropertyChanged
                // then comes back through _settings_PropertyChanged and refreshes this value and
                // its color.
                _profiler.ProfileVelocity = _myMC.UnitsConverter.GetVelocityDriveValue(value);
            }
        }

        /// <summary>
        /// Свойство, определяющее выделен ли будет цветом элемент,  связанный с профилем скорости ProfileVelocity, отличным от цвета текста основного стиля
        /// </summary>
        public System.Windows.Media.Brush ProfileVelocityColor
        {
            get
            {
                // Compares drive-unit values of the working and synchronized copies. Because the
                // user-unit conversion is skipped, a changed unit setting alone does not highlight
                // the field.
                if (_profiler.ProfileVelocity != _profilerSynch.ProfileVelocity)
                {
                    return LayoutValues.ModifiedBrush;
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }

        /// <summary>
        /// Свойство, определяющее отображается ли графическое предупреждение, если есть замечания на состояние свойства ProfileVelocity
        /// </summary>
        public System.Windows.Visibility ProfileVelocityWarningVisibility
        {
            get
            {
                // The marker is shown when at least one warning of this kind exists in the
                // controller's configuration warnings, whatever their number.
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.MotionModeProfileVelocityIsOutsideOfLimits).Count() > 0)
                {
                    return System.Windows.Visibility.Visible;
                }
                else
                {
                    return System.Windows.Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Свойство, определяющее предупреждающее сообщение, если есть замечания на состояние свойства ProfileVelocity
        /// </summary>
        public string ProfileVelocityWarningMessage
        {
            get
            {
                return EnumExtender.GetLocalizedDescription(MessageContent.MotionModeProfileVelocityIsOutsideOfLimits);
            }
        }

        /// <summary>
        /// Свойство, определяющее уровень важности предупреждающего сообщения созданного в процессе замечаний на состояние свойства ProfileVelocity
        /// </summary>
        public string ProfileVelocityWarningImage
        {
            get
            {
                return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.MotionModeProfileVelocityIsOutsideOfLimits);
            }
        }

        /// <summary>
        /// Свойство, связывающее ProfileAcceleration с MotionScope и View
        /// </summary>
        public double ProfileAcceleration
        {
            get
            {
                return _myMC.UnitsConverter.GetAccelerationUserValue(_profiler.ProfileAcceleration);
            }
            set
            {
                _profiler.ProfileAcceleration = _myMC.UnitsConverter.GetAccelerationDriveValue(value);
            }
        }

        /// <summary>
        /// Свойство, определяющее отображается ли графическое предупреждение, если есть замечания на состояние свойства ProfileAcceleration
        /// </summary>
        public System.Windows.Visibility ProfileAccelerationWarningVisibility
        {
            get
            {
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.MotionModeProfileAccelerationOutsideLimits).Count() > 0)
                {
                    return System.Windows.Visibility.Visible;
                }
                else
                {
                    return System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Свойство, определяющее выделен ли будет цветом элемент,  связанный с профилем ускорения ProfileAcceleration, отличным от цвета текста основного стиля
        /// </summary>
        public System.Windows.Media.Brush ProfileAccelerationColor
        {
            get
            {
                if (_profiler.ProfileAcceleration != _profilerSynch.ProfileAcceleration)
                {
                    return LayoutValues.ModifiedBrush;
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }

        /// <summary>
        /// Свойство, определяющее предупреждающее сообщение, если есть замечания на состояние свойства ProfileAcceleration
        /// </summary>
        public string ProfileAccelerationWarningMessage
        {
            get
            {
                return EnumExtender.GetLocalizedDescription(MessageContent.MotionModeProfileAccelerationOutsideLimits);
            }
        }

        /// <summary>
        /// Свойство, определяющее уровень важности предупреждающего сообщения созданного в процессе замечаний на состояние свойства ProfileAcceleration
        /// </summary>
        public string ProfileAccelerationWarningImage
        {
            get
            {
                return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.MotionModeProfileAccelerationOutsideLimits);
            }
        }

        /// <summary>
        /// Свойство, связывающее ProfileDeceleration с MotionScope и View
        /// </summary>
        public double ProfileDeceleration
        {
            get
            {
                // Deceleration uses the acceleration unit conversion, the same as
                // ProfileAcceleration.
                return _myMC.UnitsConverter.GetAccelerationUserValue(_profiler.ProfileDeceleration);
            }
            set
            {
                _profiler.ProfileDeceleration = _myMC.UnitsConverter.GetAccelerationDriveValue(value);
            }
        }

        /// <summary>
        /// Свойство, определяющее отображается ли графическое предупреждение, если есть замечания на состояние свойства ProfileDeceleration
        /// </summary>
        public System.Windows.Visibility ProfileDecelerationWarningVisibility
        {
            get
            {
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.MotionModeProfileDecelerationOutsideLimits).Count() > 0)
                {
                    return System.Windows.Visibility.Visible;
                }
                else
                {
                    return System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Свойство, определяющее выделен ли будет цветом элемент,  связанный с профилем замедления ProfileDeceleration, отличным от цвета текста основного стиля
        /// </summary>
        public System.Windows.Media.Brush ProfileDecelerationColor
        {
            get
            {
                if (_profiler.ProfileDeceleration != _profilerSynch.ProfileDeceleration)
                {
                    return LayoutValues.ModifiedBrush;
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }

        /// <summary>
        /// Свойство, определяющее предупреждающее сообщение, если есть замечания на состояние свойства ProfileDeceleration
        /// </summary>
        public string ProfileDecelerationWarningMessage
        {
            get
            {
                return EnumExtender.GetLocalizedDescription(MessageContent.MotionModeProfileDecelerationOutsideLimits);
            }
        }

        /// <summary>
        /// Свойство, определяющее уровень важности предупреждающего сообщения созданного в процессе замечаний на состояние свойства ProfileDeceleration
        /// </summary>
        public string ProfileDecelerationWarningImage
        {
            get
            {
                return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.MotionModeProfileDecelerationOutsideLimits);
            }
        }

        /// <summary>
        /// Свойство, связывающее TorqueSlope с MotionScope и View
        /// </summary>
        public double TorqueSlope
        {
            get
            {
                return _myMC.UnitsConverter.GetTorqueUserValue(_profiler.TorqueSlope);
            }
            set
            {
                _profiler.TorqueSlope = _myMC.UnitsConverter.GetTorqueDriveValue(value);
            }
        }

        /// <summary>
        /// Свойство, определяющее выделен ли будет цветом элемент,  связанный с ограничением наклона момента TorqueSlope, отличным от цвета текста основного стиля
        /// </summary>
        public System.Windows.Media.Brush TorqueSlopeColor
        {
            get
            {
                if (_profiler.TorqueSlope != _profilerSynch.TorqueSlope)
                {
                    return LayoutValues.ModifiedBrush;
                }
                else
                {
                    return LayoutValues.BaseBrush;
                }
            }
        }
        

        /// <summary>
        /// Свойство, определяющее единицы измерения скорости
        /// </summary>
        public string VelocityUnits
        {
            get
            {
                return _myMC.UnitsConverter.VelocityUnit;
            }
        }

        /// <summary>
        /// Свойство, определяющее формат скорости: целое число или с плавающей запятой
        /// </summary>
        public bool IsIntegerVelocity
        {
            get
            {
                return _myMC.UnitsConverter.IsIntegerVelocity();
            }
        }

        /// <summary>
        /// Свойство, определяющее единицы измерения ускорения
        /// </summary>
        public string AccelerationUnits
        {
            get
            {
                return _myMC.UnitsConverter.AccelerationUnit;
            }
        }

        /// <summary>
        /// Свойство, определяющее формат ускорения: целое число или с плавающей запятой
        /// </summary>
        public bool IsIntegerAcceleration
        {
            get
            {
                return _myMC.UnitsConverter.IsIntegerAcceleration();
            }
        }

        /// <summary>
        /// Свойство, определяющее единицы измерения наклона момента TorqueSlope
        /// </summary>
        public string TorqueSlopeUnits
        {
            get
            {
                // Unlike the other units, this is taken from the profiler model rather than from
                // the units converter.
                return _profiler.TorqueSlopeUnits;
            }
        }

        /// <summary>
        /// Свойство, определяющее формат момента: целое число или с плавающей запятой
        /// </summary>
        public bool IsIntegerTorque
        {
            get
            {
                return _myMC.UnitsConverter.IsIntegerTorque();
            }
        }

        /// <summary>
        /// Свойство, определяющее отображается ли графическое предупреждение, если есть замечания на состояние свойства VelocityUnits
        /// </summary>
        public System.Windows.Visibility VelocityUnitsWarningVisibility
        {
            get
            {
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.MotionModeVelocityUnitsOutsideLimitsExtreme).Count() > 0)
                {
                    return System.Windows.Visibility.Visible;
                }
                else
                {
                    return System.Windows.Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Свойство, определяющее предупреждающее сообщение, если есть замечания на состояние свойства VelocityUnits
        /// </summary>
        public string VelocityUnitsWarningMessage
        {
            get
            {
                return EnumExtender.GetLocalizedDescription(MessageContent.MotionModeVelocityUnitsOutsideLimitsExtreme);
            }
        }

        /// <summary>
        /// Свойство, определяющее уровень важности предупреждающего сообщения созданного в процессе замечаний на состояние свойства VelocityUnits
        /// </summary>
        public string VelocityUnitsWarningImage
        {
            get
            {
                return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.MotionModeVelocityUnitsOutsideLimitsExtreme);
            }
        }

        /// <summary>
        /// Свойство, определяющее отображается ли графическое предупреждение, если есть замечания на состояние свойства AccelerationUnits
        /// </summary>
        public System.Windows.Visibility AccelerationUnitsWarningVisibility
        {
            get
            {
                if (_myMC.ConfigHelper.Warnings.Where(message => message.MessageContent == MessageContent.MotionModeAccelerationUnitsOutsideLimitsExtreme).Count() > 0)
                {
                    return System.Windows.Visibility.Visible;
                }
                else
                {
                    return System.Windows.Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Свойство, определяющее предупреждающее сообщение, если есть замечания на состояние свойства AccelerationUnits
        /// </summary>
        public string AccelerationUnitsWarningMessage
        {
            get
            {
                return EnumExtender.GetLocalizedDescription(MessageContent.MotionModeAccelerationUnitsOutsideLimitsExtreme);
            }
        }

        /// <summary>
        /// Свойство, определяющее уровень важности предупреждающего сообщения созданного в процессе замечаний на состояние свойства AccelerationUnits
        /// </summary>
        public string AccelerationUnitsWarningImage
        {
            get
            {
                return DriveConfigurationMessage.GetSeverityImageFromMessageContent(MessageContent.MotionModeAccelerationUnitsOutsideLimitsExtreme);
            }
        }

        /// <summary>
        /// Свойство, определяющее доступность настройки задания профиля скорости
        /// </summary>
        public bool IsProfilerVelocityAvailable
        {
            get
            {
                return MotionParametersHelper.IsProfileVelocityConfigurable(_myMC);
            }
        }

        /// <summary>
        /// Свойство, определяющее доступность настройки замедления и ускорения профиля
        /// </summary>
        public bool IsProfileAccelerationDecelerationAvailable
        {
            get
            {
                return MotionParametersHelper.IsProfileAccelerationAndDecelerationConfigurable(_myMC);
            }
        }

        /// <summary>
        /// Свойство, определяющее доступность настройки задания наклона момента
        /// </summary>
        public bool IsTorqueSlopeAvailable
        {
            get
            {
                return MotionParametersHelper.IsTorqueSlopeConfigurable(_myMC);
            }
        }


        #region IRegionLifetimeAware

        /// <summary>
        /// Метод, позволяющий определить необходимость перехода к текущему корневому объёму
        /// navigationContext - исходный корневой объём для навигации
        /// </summary>
        /// <param name="navigationContext">Базовый резервный домен, определяющий рабочие параметры.
        /// В нашем случае содержит имя главного интерфейса</param>
        /// <returns>Всегда возвращает значение True, чтобы вызывался метод OnNavigatedTo, даже если recid не изменился</returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always true, so this instance is reused for the region and OnNavigatedTo runs on
            // every navigation, including when the ID has not changed.
            return true;
        }

        /// <summary>
        /// Метод, вызывающийся, когда корневое окружение получает события навигации
        /// navigationContext - текущий корневой объём для навигации
        /// </summary>
        /// <param name="navigationContext"></param>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Navigation without an "ID" leaves the page unbound. Without a controller, every
            // value getter would throw.
            if (navigationContext.Parameters["ID"] != null)
            {
                string id = navigationContext.Parameters["ID"];

                MCManagerClass.Instance.CurrentDriveInfo.Name = id;

                _myMC = MCManagerClass.Instance.getOnlineMCByName(id);
                // Unsubscribing before subscribing keeps the handler attached only once when the
                // same controller is navigated to again.
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
                _myMC.UnitsConverter.PropertyChanged += UnitsConverter_PropertyChanged;
                _myMC.ConfigHelper.MotionSettings.PropertyChanged -= MotionSettings_PropertyChanged;
                _myMC.ConfigHelper.MotionSettings.PropertyChanged += MotionSettings_PropertyChanged;

                // Must run before the toolbar callbacks are set, because they read _profiler and
                // _profilerSynch.
                GetParameters();
                // Read and write share one callback, so after either operation every value,
                // warning, color and availability binding is refreshed.
                Toolbar.Instance.AfterReadParametersDelegate = new AfterReadParametersDelegate(AfterReadWriteParameters);
                Toolbar.Instance.AfterWriteParametersDelegate = new AfterWriteParametersDelegate(AfterReadWriteParameters);

                // Loads the profiler category values into the models, then refreshes all bindings
                // again so the view shows the loaded values.
                CategoryHelper.UpdateModelsFromDictionaryFromCategory(Category.Profiler, _myMC);
                AfterReadWriteParameters();
            }
        }

        /// <summary>
        /// Сохранение данных при изменение корневого окружения.
        /// </summary>
        /// <param name="navigationContext">Базовый резервный домен, определяющий рабочие
        /// параметры. В нашем случае содержит имя главного интерфейса</param>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // The controller can be null here if the page was shown without an "ID".
            if (_myMC != null)
            {
                // Pushes edits back to the category dictionary and updates the tree's
                // not-synchronized marker only while the connection is up. Handlers are detached
                // either way.
                if (!_myMC.ConnectionLost)
                {
                    CategoryHelper.UpdateDictionaryFromApplicationModelFromCategory(Category.Profiler, _myMC);
                    Tree.Instance.UpdateNodeNotSyncImageVisibility(CategoryHelper.GetNodeCategoryPath(Category.Profiler, _myMC), _myMC);
                }
                _myMC.UnitsConverter.PropertyChanged -= UnitsConverter_PropertyChanged;
                _myMC.ConfigHelper.MotionSettings.PropertyChanged -= MotionSettings_PropertyChanged;
            }
            // Clears the toolbar callbacks so that a later read or write does not call into this
            // page after it has left the region.
            Toolbar.Instance.AfterReadParametersDelegate = null;
            Toolbar.Instance.AfterWriteParametersDelegate = null;
            ResetLocalModelSettingsVariables();
        }

        /// <summary>
        /// Метод определения требуется ли сохранять состояние этого объекта во время смены окружения
        /// Если метод возвращает FALSE, регионный менеджер удалить этот объект
        /// </summary>
        public bool KeepAlive
        {
            // False makes the region manager drop this instance on navigation away. Leaving the
            // page therefore ends with all subscriptions released.
            get { return false; }
        }
        #endregion

        /// <summary>
        /// Метод вызывает методы обработки изменений после чтения / записи параметров
        /// </summary>
        private void AfterReadWriteParameters()
        {
            // Availability is raised first, then values, then warnings, then colors. The warning
            // and color getters read state that reading the values does not change, so this order
            // has no hidden dependency.
            UpdateMotionParametersVisibility();
            UpdateParameterValues();
            UpdateVisibilities();
            UpdateParameterColors();
        }

        /// <summary>
        /// Обработка изменений значений модели настроек профайлера
        /// </summary>
        /// <param name="sender">SettingsProfiler Модель отправитель события</param>
        /// <param name="e">Изменения значений свойств в модели SettingsProfiler</param>
        private void _settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The same handler serves both the working and the synchronized copies. Either one
            // changing raises the matching view property and its "Color" property, so both copies'
            // model property names must match this class's property names.
            OnPropertyChanged(e.PropertyName);
            OnPropertyChanged(e.PropertyName + "Color");
            // Only these three properties have a warning marker tied to their value, so
            // TorqueSlope raises no warning refresh.
            if (e.PropertyName == "ProfileVelocity")
            {
                OnPropertyChanged("ProfileVelocityWarningVisibility");
            }
            if (e.PropertyName == "ProfileAcceleration")
            {
                OnPropertyChanged("ProfileAccelerationWarningVisibility");
            }
            if (e.PropertyName == "ProfileDeceleration")
            {
                OnPropertyChanged("ProfileDecelerationWarningVisibility");
            }
        }

        /// <summary>
        /// Метод обработки изменений ViewModel преобразования единиц измерения
        /// </summary>
        /// <param name="sender">UnitsConverter Модель отправитель события</param>
        /// <param name="e">Изменения значений свойств в модели UnitsConverter</param>
        private void UnitsConverter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Unit changes are ignored while the connection is lost, so the last shown values stay
            // in place.
            if (_myMC != null && !_myMC.ConnectionLost)
            {
                UpdateParameterValues();
            }
        }
        /// <summary>
        /// Обработка изменений значений ViewModel MotionSettings
        /// </summary>
        /// <param name="sender">MotionSettings Модель отправитель события</param>
        /// <param name="e">Изменения значений свойств в модели MotionSettings</param>
        private void MotionSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only an operating mode change affects which profiler fields can be edited.
            if (e.PropertyName == "OperationMode")
            {
                UpdateMotionParametersVisibility();
            }
        }

        /// <summary>
        /// Сброс объектов реализующих модель локальных переменных профиля
        /// </summary>
        private void ResetLocalModelSettingsVariables()
        {
            // Detaches from both copies before dropping them, so a controller's settings object
            // that outlives this page keeps no reference to it.
            if (_profiler != null)
            {
                _profiler.PropertyChanged -= _settings_PropertyChanged;
            }
            if (_profilerSynch != null)
            {
                _profilerSynch.PropertyChanged -= _settings_PropertyChanged;
            }
            _profiler = null;
            _profilerSynch = null;
        }

        /// <summary>
        /// Метод обновляющий все значения C, связанные с объектом MotionController 
        ///для текущих значений моделей C и M 
        /// </summary>
        private void UpdateParameterValues()
        {
            // Unit labels and integer formats are raised together with the values, because a unit
            // change affects all of them.
            OnPropertyChanged("ProfileVelocity");
            OnPropertyChanged("ProfileAcceleration");
            OnPropertyChanged("ProfileDeceleration");
            OnPropertyChanged("TorqueSlope");
            OnPropertyChanged("VelocityUnits");
            OnPropertyChanged("IsIntegerVelocity");
            OnPropertyChanged("AccelerationUnits");
            OnPropertyChanged("IsIntegerAcceleration");
            OnPropertyChanged("TorqueSlopeUnits");
            OnPropertyChanged("IsIntegerTorque");
        }

        /// <summary>
        /// Метод обновляющий видимость C, связанные с объектом MotionController 
        ///для текущих значений моделей C и M 
        /// </summary>
        private void UpdateVisibilities()
        {
            OnPropertyChanged("ProfileVelocityWarningVisibility");
            OnPropertyChanged("ProfileAccelerationWarningVisibility");
            OnPropertyChanged("ProfileDecelerationWarningVisibility");
            OnPropertyChanged("VelocityUnitsWarningVisibility");
            OnPropertyChanged("AccelerationUnitsWarningVisibility");
        }

        /// <summary>
        /// Метод обновляющий цвета C, связанные с объектом MotionController 
        ///для текущих значений моделей C и M 
        /// </summary>
        private void UpdateParameterColors()
        {
            OnPropertyChanged("ProfileVelocityColor");
            OnPropertyChanged("ProfileAccelerationColor");
            OnPropertyChanged("ProfileDecelerationColor");
            OnPropertyChanged("TorqueSlopeColor");
        }

        /// <summary>
        /// Метод обновляющий доступность настроек, связанных с объектом MotionController 
        ///для текущего режима работы
        /// </summary>
        private void UpdateMotionParametersVisibility()
        {
            OnPropertyChanged("IsProfilerVelocityAvailable");
            OnPropertyChanged("IsProfileAccelerationDecelerationAvailable");
            OnPropertyChanged("IsTorqueSlopeAvailable");
        }

        /// <summary>
        /// Метод. Опрашивает текущие настройки MC
        /// </summary>
        private void GetParameters()
        {
            try
            {
                // Working copy, edited through this page's setters.
                _profiler = _myMC.ConfigHelper.ProfilerSettings;
                _profiler.PropertyChanged += _settings_PropertyChanged;

                // Synchronized copy. It is the baseline the color getters compare the working copy
                // against.
                _profilerSynch = _myMC.ConfigHelperSync.ProfilerSettings;
                _profilerSynch.PropertyChanged += _settings_PropertyChanged;

                // Any failure while binding is reported to the user instead of being thrown out of
                // navigation. Subscriptions made before the failure stay in place.
                AfterReadWriteParameters();
            }
            catch (Exception ex)
            {
                MCManagerClass.ShowError(ex.Message);
            }
        }

    }
}
