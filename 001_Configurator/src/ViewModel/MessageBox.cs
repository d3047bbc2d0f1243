/*
 * Mirrors WPF message box images and buttons as view-model enums whose values cast directly back
 * to MessageBoxImage or MessageBoxButton.
 */
using System.Windows;
using Configurator.ViewModel;

namespace Configurator.ViewModel
{
    public enum DisplayMessageBoxImage
    {
        None = (int)MessageBoxImage.None,
        Error = (int)MessageBoxImage.Error,
        Warning = (int)MessageBoxImage.Warning,
        Information = (int)MessageBoxImage.Information,
    }

    /// <summary>
    /// Exposes only two of the WPF button sets.
    /// </summary>
    public enum DisplayMessageBoxButton
    {
        OK = (int)MessageBoxButton.OK,
        YesNo = (int)MessageBoxButton.YesNo,
    }

    /// <summary>
    /// Matches DisplayMessageBoxImage plus Question; shared members hold equal values, so casting
    /// between the two enums keeps them.
    /// </summary>
    public enum DisplayMessageBoxIcon
    {
        None = (int)MessageBoxImage.None,
        Error = (int)MessageBoxImage.Error,
        Question = (int)MessageBoxImage.Question,
        Warning = (int)MessageBoxImage.Warning,
        Information = (int)MessageBoxImage.Information,
    }
}
