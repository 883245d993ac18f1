/*
 * Declares a delegate type that takes no arguments and returns nothing.
 */
using IxvaVex.Models;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Regions;
using System.Timers;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

namespace IxvaVex.ViewModels
{
    public delegate void NavigateToExpertProgramHandler();
}
