// Stand-in for Prime31's Etcetera plugin (Android): its native dialogs show nothing.
namespace Prime31
{
	public static class EtceteraAndroid
	{
		public static void showProgressDialog(string title, string message)
		{
		}

		public static void hideProgressDialog()
		{
		}

		public static void askForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, int hoursBetweenPrompts, string title, string message)
		{
		}
	}
}
