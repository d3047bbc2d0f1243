/*
 * Declares an int-backed exit code enum whose only member, SetUpXmlFilePathMissing, is -1.
 */
using System.Windows;
using System.Windows.Controls;
using IxtaVan;
using LanguageSelector.Model;

namespace LanguageSelector
{
    public enum ExitCode:int { SetUpXmlFilePathMissing = -1 };
}
