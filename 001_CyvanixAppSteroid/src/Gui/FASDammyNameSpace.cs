/*
 * An empty class in the Cyvanix.AppSteroid.Gui namespace.
 */
namespace Cyvanix.AppSteroid.Gui
{
    public class FASDammyNameSpace
    {
    }
}
