/*
 * Base view model for program screens tied to an expert program: assigning the related expert view
 * model raises a change notification and then asks the subclass to refresh its parameters, and
 * navigation raises an argument-free event.
 */
using MCManager.Models;

namespace IxvaVex.ViewModels
{
	public abstract class ApplicativeProgramViewModel: ProgramViewModel
	{

		protected ProgramViewModel _relatedExpertProgramViewModel;

		public ProgramViewModel RelatedExpertProgramViewModel
		{
			get => _relatedExpertProgramViewModel;
			set
			{
				_relatedExpertProgramViewModel = value;
				OnPropertyChanged(() => RelatedExpertProgramViewModel);
				// Runs after the field is stored, even for null, so subclasses read the new value.
				UpdateExpertProgramParameters();
			}
		}

		protected abstract void UpdateExpertProgramParameters();

		public event NavigateToExpertProgramHandler NavigateToExpertProgram;

		protected void OnNavigateToExpertProgram()
		{
			// A local copy keeps the null check and the call on the same delegate, even if
			// subscribers change in between.
			NavigateToExpertProgramHandler handler = NavigateToExpertProgram;
			if (handler != null)
				handler();		
		}

		public void NagivateToExpertMode()
		{
			OnNavigateToExpertProgram();
		}

		public ApplicativeProgramViewModel(MotionController motionController) : base(motionController) 
		{

		}
	}
}
