/*
 * Defines seven feature states; members take values 0 to 6 in declaration order, so unknown is the
 * default.
 */
using System.Xml.Serialization;
using System.Windows;
using Configurator.Model;
using Configurator.ViewModel;

namespace Configurator.Core
{
    #region Public Classes

    public enum eFeatureStatus
    {
        unknown,
        error,
        notconfigured,
        warning,
        configured,
        notinstalled,
        dependent
    }

    #endregion
}
