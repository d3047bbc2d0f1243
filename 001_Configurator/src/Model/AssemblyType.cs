/*
 * Lists three assembly kinds, numbered 0 to 2 in order.
 */
namespace Configurator.Model
{
    public enum AssemblyType
    {
        eForm,
        ePropertyGrid,
        eUserControl
    }
}
