/*
 * Checks a purchase receipt string asynchronously; EReceiptStatus is a long-backed enum with Valid
 * as zero.
 */
using System.Threading.Tasks;

namespace LansaVan.Core.External.Modules.AntiCheat
{
    internal enum EReceiptStatus : long
    {
        Valid = 0,
        Invalid = 1,
        ServerError = 2,
        InternalError = 4,
    }

    internal interface IAntiCheatModule
    {
        Task<VerifyResponse> VerifyReceipt(string receipt);
    }
}
