/*
 * Mirrors subsets of WPF's MessageBoxButton and MessageBoxImage with equal numeric values, so each
 * member casts straight back to the WPF type.
 */
using System.Windows;

namespace IxtaVan.ViewModels
{
    public enum DisplayMessageBoxButton
    {
        OK = MessageBoxButton.OK,
        OKCancel = MessageBoxButton.OKCancel,
        YesNo = MessageBoxButton.YesNo
    }

    public enum DisplayMessageBoxImage
    {
        None = MessageBoxImage.None,
        Error = MessageBoxImage.Error,
        Question = MessageBoxImage.Question,
        Warning = MessageBoxImage.Warning,
        Information = MessageBoxImage.Information
    }
}
