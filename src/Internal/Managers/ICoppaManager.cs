/*
 * Switches Coppa control on and reports whether it is on; the interface offers no call to turn it
 * off.
 */
namespace LansaVan.Core.Internal.Managers
{
    internal interface ICoppaManager
    {
        void CoppaControlEnable();

        bool IsCoppaControlEnabled();
    }
}
