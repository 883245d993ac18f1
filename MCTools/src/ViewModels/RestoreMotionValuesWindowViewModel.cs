/*
 * Backs a restore-review window. It takes the review object handed over through the main region's
 * context and exposes that object's motion parameters for per-item selection. On OK it passes the
 * commit flag and the collection to that object's save command. AllSelected is derived from the
 * items' IsActive values, and setting it pushes the value to every item. UpdateSelected lets
 * outside code refresh the items and the derived header state. Window must be assigned before
 * either command runs.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using MCManager.Models;
using MCTools.Models;
using Telerik.Windows.Controls;

namespace MCTools.ViewModels
{
   public class RestoreMotionValuesWindowViewModel : ViewModelBase
    {
       private readonly IRegionManager _regionManager;

       private RestoreParametersReview _restoreParametersReview;

       private ObservableCollection<ReviewParameterInfo> _motionParametersInfo;
       
       private RadWindow _window;

       private bool? _bAllSelected;
       
       private bool _bCommitChanges;

       public RestoreMotionValuesWindowViewModel()
       {
           _regionManager = ServiceLocator.Current.GetInstance<IRegionManager>();
           // The region context is the hand-off channel, so it is read first and cleared on the
           // next line; a later window then does not pick up the same object. The cast throws if
           // the context holds another type.
           _restoreParametersReview = (RestoreParametersReview) _regionManager.Regions["MainRegion"].Context;
           _regionManager.Regions["MainRegion"].Context = "";
           
           // The initial commit flag comes from a configuration entry rather than from the review
           // object.
           CommitChanges =
               System.Convert.ToBoolean(MCManager.Models.ConfigurationManager.Instance.GetValue(
                   "IsSaveToNonVolatileCheckedInWriteWindow"));

           // Must be set before AllSelected = true, because that setter and the getter walk this
           // collection.
           MotionParametersInfo = _restoreParametersReview.RestoreMotionParametersInfo;
		   
           AllSelected = true;
           
           OkCommand = new DelegateCommand<object>(OnOk);
           
           CancelCommand = new DelegateCommand<object>(OnCancel);
       }
       
       public RadWindow Window
       {
           get { return _window; }
           set { _window = value; }
       }

       /// <summary>
       /// Three-state header value. When there are items, the stored field is ignored and the
       /// result is recomputed: true when every item is active, false when every item is inactive,
       /// and null when they are mixed or any item is null. Example: [true, true] gives true,
       /// [false, false] gives false, [true, false] gives null.
       /// </summary>
       public bool? AllSelected
       {
           get
           {
               if (_motionParametersInfo.Count > 0)
               {
                   bool? bAllFalse = null;
                   bool? bAllTrue = null;

                   foreach (ReviewParameterInfo param in _motionParametersInfo)
                   {
                       if (param.IsActive == null)
                       {
                           bAllFalse = false;
                           bAllTrue = false;
                           continue;
                       }

                       // bAllFalse stays true only while every item seen is active, and bAllTrue
                       // stays true only while every item seen is inactive; a null item forces
                       // both to false.
                       if ((bool)param.IsActive)
                       {
                           bAllTrue = false;

                           if (bAllFalse == null) 
                           {
                               bAllFalse = true;
                           }
                       }
                       else
                       {
                           bAllFalse = false;
                           if (bAllTrue == null)
                           {
                               bAllTrue = true;
                           }
                       }
                   }
                  
                   if (bAllFalse == true)
                   {
                       return true;
                   }
                   
                   if (bAllTrue == true)
                   {
                       return false;
                   }

                   return null;
               }
               
               // With no items, the last assigned value is returned.
               return _bAllSelected;
           }
           set
           {
               _bAllSelected = value;
               OnPropertyChanged("AllSelected");
               // A null value from the header's indeterminate state leaves the items unchanged.
               UpdateSelectedValues(value);
           }
       }

        public ObservableCollection<ReviewParameterInfo> MotionParametersInfo
        {
            get { return _motionParametersInfo; }
            set
            {
                _motionParametersInfo = value;
                OnPropertyChanged("MotionParametersInfo");
            }
        }

       public bool CommitChanges
       {
           get { return _bCommitChanges; }
           set
           {
               _bCommitChanges = value;

               OnPropertyChanged("CommitChanges");
           }
       }

       public ICommand OkCommand { get; private set; }

       /// <summary>
       /// The window closes before saving. The argument list is positional: index 0 is the commit
       /// flag and index 1 is the parameter collection.
       /// </summary>
       public void OnOk(object arg)
       {
           Window.Close();
           var args = new List<object>();
           args.Add(CommitChanges);
           args.Add(MotionParametersInfo);
           _restoreParametersReview.SaveCommand.Execute(args);
       }
       
       public ICommand CancelCommand { get; private set; }
       public void OnCancel(object arg)
       {
           Window.Close();
       }
       
       /// <summary>
       /// Re-raises AllSelected after the items update, so bound controls re-read the recomputed
       /// getter.
       /// </summary>
       internal void UpdateSelected()
       {
           foreach (ReviewParameterInfo param in _motionParametersInfo)
           {
               param.UpdateRecursiveIsActiveProperty();
           }
           
           OnPropertyChanged("AllSelected");
       }

       private void UpdateSelectedValues(bool? bValue)
       {

           if (bValue == null)
           {
               return;
           }

           foreach (ReviewParameterInfo param in _motionParametersInfo)
           {
               param.IsActive = bValue.Value;
           }
       }
    }
}
