/*
 * Asynchronous setup contract that takes asset-manager data and returns an initialization result.
 */
using System.Threading.Tasks;

namespace ZaldeLix.Assets
{
    public interface IAssetInitializer
    {
        Task<AssetInitializationResult> Initialize(AssetManagerData data);
    }
}
