// Stand-in for I2 Localization's Localize (no translations ship: the term itself is shown) and for the
// Google Play Games platform, a sign-in service not rebuilt here.
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
	public class Localize : MonoBehaviour
	{
		string term;

		public string Term { get { return term; } }

		public void SetTerm(string primary) { SetTerm(primary, null); }

		public void SetTerm(string primary, string secondary)
		{
			term = primary;
			var text = GetComponent<Text>();
			if (text != null)
				text.text = primary;
		}
	}
}

namespace GooglePlayGames
{
	public static class PlayGamesPlatform
	{
		public static void Activate() { }
	}
}
