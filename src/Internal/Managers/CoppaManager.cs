/*
 * One-way flag: COPPA control starts off and, once enabled, stays enabled for the lifetime of this
 * instance.
 */
namespace LansaVan.Core.Internal.Managers
{
    internal class CoppaManager: ICoppaManager
    {
        private bool isCoppaControlEnabled;

        public void CoppaControlEnable()
        {
            isCoppaControlEnabled = true;
        }

        public bool IsCoppaControlEnabled()
        {
            return isCoppaControlEnabled;
        }
    }
}
