// Stand-in for the licence server that checks registration codes, which can't be reached here: it always refuses.
namespace KnockSettings
{
	public static class LicenceServer
	{
		public static bool CheckCode(string code)
		{
			return false;
		}
	}
}
