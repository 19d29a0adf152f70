using UnityEngine;
namespace ZaldeLix.Platforms.GoogleStadia
{
    internal partial class GoogleStadiaStorage : Persistence.Storage
    {
    }
}
