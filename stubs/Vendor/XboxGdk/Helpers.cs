// Stand-in for Microsoft.Xbox.Gdk (Xbox GDK Unity sample helpers): no Xbox services here, so requests do nothing.
namespace Microsoft.Xbox.Gdk
{
	public static class Helpers
	{
		/// <summary>Asks Xbox Live to unlock an achievement; with no Xbox services nothing is unlocked.</summary>
		public static void UnlockAchievement(string achievementId)
		{
		}
	}
}
