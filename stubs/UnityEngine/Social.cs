// Stand-in for Unity's Social API and the Game Center platform, a sign-in service not rebuilt here:
// Authenticate succeeds unless a test says otherwise; reports are kept and answered true.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }

		void Authenticate(Action<bool> callback);
	}
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
	public static class GameCenterPlatform
	{
		public static void ShowDefaultAchievementCompletionBanner(bool value) { }
	}
}

namespace UnityEngine
{
	public static class Social
	{
		sealed class LocalUser : ILocalUser
		{
			public bool authenticated { get; set; }

			public void Authenticate(Action<bool> callback)
			{
				signInTries++;
				authenticated = signInSucceeds;
				callback(authenticated);
			}
		}

		static readonly LocalUser user = new LocalUser();

		/// <summary>Host setting: whether the sign-in service accepts the player.</summary>
		public static bool signInSucceeds = true;
		public static int signInTries;
		public static int achievementsShown;
		public static readonly List<string> reports = new List<string>();

		public static ILocalUser localUser { get { return user; } }

		internal static void Reset()
		{
			signInSucceeds = true;
			user.authenticated = false;
			signInTries = 0;
			achievementsShown = 0;
			reports.Clear();
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			reports.Add(achievementID);
			callback(true);
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			reports.Add(board + " " + score);
			callback(true);
		}

		public static void ShowAchievementsUI() { achievementsShown++; }
	}
}
