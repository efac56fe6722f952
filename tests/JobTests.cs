/*
 * Drives a TestApp through app starts and checks the screen dump, stored user state and static
 * counters, then calls the version comparers directly. Each TestApp is disposed by its using
 * block. A seed argument points it at a JSON file written beforehand.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void FirstStartOpensTheProfileEditorOverTheSearchPage() {
		using (TestApp app = new TestApp()) {
			string screen = app.Run("screen");
			Assert.StartsWith("windows: SearchPage ProfileEdit*", screen);
		}
	}

	[Fact]
	public void SecondStartLogsTheSameUserInAndOpensTheSearchPage() {
		using (TestApp app = new TestApp()) {
			app.CreateProfile();
			app.Restart();
			Assert.StartsWith("windows: SearchPage*", app.Run("screen"));
			Assert.Single(app.state.Users);
			// Only one user and one log-in record exist after the restart, while the session
			// number counts both starts.
			Assert.Equal(1, app.state.Count("log-in/1"));
			Assert.Equal(2, Saves.sessionNumber);
		}
	}

	[Fact]
	public void J2_AnOutdatedAppIsHeldOnTheUpdatePopupThatOpensTheStore() {
		string seed = Path.GetTempFileName();
		// min_version is the running version plus one more part, so the app counts itself
		// outdated. The escape tap between the waits must leave the popup on top.
		File.WriteAllText(seed, "{\"min_version\": \"" + Application.version + ".1\"}");
		using (TestApp app = new TestApp(seed: seed)) {
			Assert.EndsWith(" ForceUpdatePopup*", app.Run("wait 10", "tap WinManager.esqapeClicked", "wait 10", "screen").Split('\n')[0]);
			app.Run("tap ForceUpdatePopup.clicked");
			Assert.StartsWith("market://details?id=", Host.openedUrls.Single());
		}
	}

	[Fact]
	public void VersionChecksCompareNumberByNumberAndEmptyIsOlderThanAny() {
		string app = Application.version;
		Assert.True(Utils.isRightVersion(app));
		Assert.True(Utils.isRightVersion("0.9.9"));
		Assert.False(Utils.isRightVersion(app + ".1"));
		Assert.True(Utils.isVersionGreat(app));
		Assert.False(Utils.isVersionGreat(""));
		Assert.False(Utils.isVersionGreat("0.9"));
		// Parts compare as numbers, so 1.10 is above 1.9, while 1.0 is not above 1.0.0.
		Assert.True(Utils.isGreatVersion("1.10", "1.9"));
		Assert.False(Utils.isGreatVersion("1.0", "1.0.0"));
		Assert.True(Utils.isGreatVersion("1.0.0", ""));
		Assert.False(Utils.isGreatVersion("", "1.0.0"));
	}
}
