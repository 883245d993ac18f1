/*
 * Code-behind for a register watch grid. It creates its own view model as the DataContext and
 * routes cell edits by column to that model's validators. It keeps a trailing blank row for
 * entering new registers. The Read and Write buttons on a row first push any text still being
 * edited in that row through validation, then call the view model, then cancel the grid edit while
 * keeping the row's field values.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MCTools.Models;
using MCTools.ViewModels;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace MCTools.Views
{
	/// <summary>
	/// Interaction logic for RegisterWatcherView.xaml
	/// </summary>
	public partial class RegisterWatcherView : UserControl
	{
		RegisterWatcherViewModel _vm;

		public RegisterWatcherView()
		{
			InitializeComponent();
			_vm = new RegisterWatcherViewModel();
			DataContext = _vm;
		}

		private void RegisterWatchGrid_RowDeleting(Object sender, GridViewDeletingEventArgs e)
		{
			// The last item in RegistersWatchList is the blank entry row, so a delete that starts
			// with that item is cancelled and the entry row stays in the list.
			if(e.Items != null && (object)(RegisterWatchValue)(e.Items.FirstOrDefault()) == (object)_vm.RegistersWatchList.ElementAt(_vm.RegistersWatchList.Count - 1))
			{
				e.Cancel = true;
			}
		}

		private void RegisterWatchGrid_CellValidating(Object sender, GridViewCellValidatingEventArgs e)
		{
			var item = (RegisterWatchValue)e.Row.Item;
			var txt = e.NewValue.ToString();
			if (item != null)
			{
				try
				{
					switch (e.Cell.Column.UniqueName)
					{
						case "Index":
							_vm.ValidateIndex(item, txt);
							// Each valid Index entry asks the view model for a new grid row, so
							// there is a fresh row for the next register.
							if (item.IsValidRegister == true)
							{
								_vm.NewGridRow();
							}
							break;
						case "SubIndex":
							_vm.ValidateSubIndex(item, txt);
							break;
						case "Value":
							_vm.ValidateValue(item, txt);
							break;
						// Only the Index, SubIndex and Value columns accept edits.
						default:
							e.IsValid = false;
							e.ErrorMessage = "Cell is read-only";
							break;
					}
				}
				catch (Exception ex)
				{
					// Exceptions thrown by the view model's validators become the cell's error
					// text, so a bad entry is shown in the grid instead of escaping the handler.
					e.IsValid = false;
					e.ErrorMessage = ex.Message;
				}
			}
		}

		private void ReadRegisterButton_Click(Object sender, RoutedEventArgs e)
		{
			var actionButton = (RadButton)sender;
			SelectActionCell(actionButton);

			if (actionButton != null)
			{
				_vm.OnReadSingleRegisterValue((RegisterWatchValue)actionButton.Tag);
			}
			UpdateDataAndCancelGridEdit((RegisterWatchValue)actionButton.Tag);
		}

		private void WriteRegisterButton_Click(Object sender, RoutedEventArgs e)
		{
			var actionButton = (RadButton)sender;
			SelectActionCell(actionButton);

			if(actionButton != null)
			{
				_vm.OnWriteSingleRegisterValue((RegisterWatchValue)actionButton.Tag);
			}

			UpdateDataAndCancelGridEdit((RegisterWatchValue)actionButton.Tag);
		}

		private void UpdateDataAndCancelGridEdit(RegisterWatchValue newRegisterWatchValue)
		{
			// The fields are copied before CancelEdit, which can revert the row item's edited
			// properties, and written back afterwards so the values set by the read or write are
			// kept.
			var newValue = newRegisterWatchValue.Value;
			var newIndex = newRegisterWatchValue.Index;
			var newSubIndex = newRegisterWatchValue.SubIndex;
			var newName = newRegisterWatchValue.Name;
			var newDataType = newRegisterWatchValue.DataType;

			RegisterWatcherGrid.CancelEdit();

			newRegisterWatchValue.Value = newValue;
			newRegisterWatchValue.Index = newIndex;
			newRegisterWatchValue.SubIndex = newSubIndex;
			newRegisterWatchValue.Name = newName;
			newRegisterWatchValue.DataType = newDataType;
		}

		private void SelectActionCell(RadButton actionButton)
		{
			try
			{
				var allItems = RegisterWatcherGrid.ChildrenOfType<GridViewRow>();
				GridViewRow viewRow = null;
				// A row is matched by reference, comparing its DataContext with the item stored in
				// the button's Tag.
				foreach (GridViewRow values in allItems)
				{
					if (values != null)
					{
						if (values.DataContext == actionButton.Tag)
						{
							viewRow = values;
							break;
						}
					}
				}

				if (viewRow != null)
				{
					// Put focus on the grid
					FocusManager.SetFocusedElement(RegisterWatcherGrid, viewRow.Cells[viewRow.Cells.Count - 1]);

					// Focusing the row's last cell makes that row current. Cells 0, 1 and 4 of the
					// current row are then checked, and any cell still showing a TextBox editor
					// has its text passed to ValidateValue.
					ValidateCell(viewRow, RegisterWatcherGrid.CurrentCell.ParentRow.Cells[0]);
					ValidateCell(viewRow, RegisterWatcherGrid.CurrentCell.ParentRow.Cells[1]);
					ValidateCell(viewRow, RegisterWatcherGrid.CurrentCell.ParentRow.Cells[4]);
				}

			}
			catch { }
		}

		/// <summary>
		/// Validates the edit cell based on it's contents when a button is clicked.
		/// Do this because clicking a button does not finish editing so the last edited value
		/// would still be lost unless this function is called.
		/// </summary>
		/// <param name="row"></param>
		/// <param name="cell"></param>
		private void ValidateCell(GridViewRow row, GridViewCellBase cell)
		{
			try
			{
				if (IsCellBeingEdited(cell))
				{
					_vm.ValidateValue((RegisterWatchValue)row.Item, ((TextBox)((ContentControl)cell.Content).Content).Text);
				}
			}
			catch
			{ }
		}

		private bool IsCellBeingEdited(GridViewCellBase cell)
		{
			// A cell counts as in edit mode when its content is a ContentControl that wraps a
			// TextBox.
			return cell != null && cell.Content is ContentControl && ((ContentControl)cell.Content).Content is TextBox;
		}

		private void ClearGrid_Click(Object sender, RoutedEventArgs e)
		{
			// Remove everything but the final empty row
			if (RegisterWatcherGrid.Items != null)
			{
				// Removing at index 0 until one item remains keeps only the last item, the blank
				// entry row. With zero or one item the loop does not run.
				while (RegisterWatcherGrid.Items.Count > 1)
				{
					RegisterWatcherGrid.Items.RemoveAt(0);
				}
			}
				
			RegisterWatcherGrid.Items.Refresh();
		}
	}
}
