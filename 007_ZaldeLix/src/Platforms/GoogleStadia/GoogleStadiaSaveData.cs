/*
 * Gives the Stadia save data the fixed name "autosave" and passes the game name and version to the
 * base constructor unchanged.
 */
using ZaldeLix.Async;
using ZaldeLix.Persistence;
namespace ZaldeLix.Platforms.GoogleStadia
{
	public partial class GoogleStadiaSaveData : NamedStreamSaveData
	{
		private const string NAME = "autosave";
		public override string Name => NAME;

		public GoogleStadiaSaveData(string gameName, int version) : base(gameName, version) { }
	}
}
