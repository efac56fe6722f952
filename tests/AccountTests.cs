/*
 * Drives the app through TestApp's text commands (type, tap, wait, screen, quit) and checks
 * favourites, reviews and comments, profiles, settings and the offline retry queue against the
 * test server's state in app.state, the app's Saves and PlayerPrefs. Static helpers seed reviews
 * and comments straight into the server state, find active components, and turn a component into a
 * TYPE#N tap for the Player. Network loss is made either by swapping HttpClient.DefaultProxy and
 * restarting the app, or by starting with withServer: false and bringing a server up later through
 * Serve. Requests are checked by the method and path the server logged, and screens by the text
 * the screen command prints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

// J25-J37 and J57: favourites, reviews, profiles, settings, the offline retry queue.
public class AccountTests
{
	/// <summary>
	/// Requests routed through this proxy fail in these tests, so the app sees the server as down;
	/// J57 sets it as HttpClient.DefaultProxy, a process-wide setting, and restarts the app after
	/// each switch.
	/// </summary>
	static readonly IWebProxy offline = new WebProxy("http://127.0.0.1:9");

	/// <summary>
	/// Types the query into the title bar's search field, fires its text-changed handler and taps
	/// the first result cell, so whatever comes first for the query opens, a category list as well
	/// as a drug card.
	/// </summary>
	static void Open(TestApp app, string drug) {
		app.Run("type TitleBar.inputField " + drug, "tap TitleBar.TextChanged", "tap SearchListCell#0.clicked");
	}

	/// <summary>
	/// Reviews seeded with the default drug id 1 are the ones this card lists, as J29's check that
	/// a written review gets drug_id 1 shows.
	/// </summary>
	static void OpenReviews(TestApp app) {
		Open(app, "Нурофен");
		Tap(app, app.Top<DrugInfoWin>().reviewTabBtn, "clicked");
	}

	// A tap on this very component: the Player's TYPE#N over the active instances.
	static void Tap(TestApp app, Component c, string method) {
		// IsInstanceOfType also matches subclasses, so they share the numbering; a component that
		// is not active in the hierarchy is not in the list and gets index -1.
		List<Component> all = Host.FindAll<Component>().Where(x => c.GetType().IsInstanceOfType(x) && x.gameObject.activeInHierarchy).ToList();
		app.Run("tap " + c.GetType().Name + "#" + all.IndexOf(c) + "." + method);
	}

	static T Find<T>(Func<T, bool> f) where T : Component {
		// First throws when no active component matches, which fails the test at the lookup.
		return Host.FindAll<T>().First(c => c.gameObject.activeInHierarchy && f(c));
	}

	static IEnumerable<T> Under<T>(Component parent) where T : Component {
		// Only a direct child or grandchild of parent counts; deeper descendants and inactive
		// objects are left out.
		return Host.FindAll<T>().Where(c => c.gameObject.activeInHierarchy && c.transform.parent != null
			&& (c.transform.parent == parent.transform || c.transform.parent.parent == parent.transform));
	}

	// A review row on screen (recycled cells wait off-screen at x <= -1000).
	static ReviewCell Row(Func<ReviewCell, bool> f) {
		// Requiring x == 0 keeps a pooled cell out even if its data still names the wanted review.
		return Find<ReviewCell>(c => c.rt.anchoredPosition.x == 0 && f(c));
	}

	static Server.Review Review(TestApp app, int user, int grade, string sender, int comments = 0, int drug = 1) {
		// Writes straight into the test server's state with the next free id and returns the
		// stored object itself, so a test can later read server-side changes on it, such as J29's
		// new grade or J30's raised comment count.
		Server.Review r = new Server.Review { id = app.state.NextId(app.state.Reviews), drug_id = drug, user_id = user, grade = grade, sender = sender,
			text = sender + " пишет", created = "2024-3-5 10:00:00", comments = comments };
		return app.state.Reviews[r.id] = r;
	}

	static void Comment(TestApp app, int review, string text) {
		// The comment is by user 51 and does not raise the review's comments count; callers pass
		// that count to Review themselves.
		int id = app.state.NextId(app.state.Comments);
		app.state.Comments[id] = new Server.Comment { id = id, drug_review_id = review, user_id = 51, sender = "Ira", text = text, created = "2024-3-6 10:00:00" };
	}

	/// <summary>
	/// The retry queue the app keeps in PlayerPrefs as a JSON array; it reads as "[]" when the key
	/// is missing or nothing waits.
	/// </summary>
	static string Queue => PlayerPrefs.GetString("serverRequests", "[]");

	static int Sent(TestApp app, string method, string path) {
		// Counts the requests the test server logged whose method and path match exactly.
		return app.state.Requests.Count(r => r.Method == method && r.Path == path);
	}

	static float[] Stars() {
		// Fill amounts of the first active card's star images in order: an average of 3.5 reads 1,
		// 1, 1, 0.5, 0.
		return Find<DrugInfoWin>(w => true).starsImage.Select(i => i.fillAmount).ToArray();
	}

	static void AddProfile(TestApp app, string name, int age, int region) {
		// Slider.value's setter only stores the clamped number, so the test sets it directly and
		// then taps the age handler itself; the region is given as a dropdown index.
		app.Run("tap Profiles.addProfileClicked", "type ProfileEdit.inputField " + name, "tap ProfileEdit.maileClicked");
		app.Top<ProfileEdit>().ageSlider.value = age;
		app.Run("tap ProfileEdit.sliderAgeMuved", "tap ProfileEdit.saveClicked", "tap ProfileChoiseRegion.OnDropDounChanged " + region, "tap ProfileChoiseRegion.saveClicked");
	}

	class Log : ILogHandler {
		public readonly List<string> lines = new List<string>();
		/// <summary>
		/// A message with no arguments is kept as is, since string.Format would throw on braces in
		/// it.
		/// </summary>
		public void LogFormat(LogType t, UnityEngine.Object c, string format, params object[] args) { lines.Add(args.Length == 0 ? format : string.Format(format, args)); }
		public void LogException(Exception e, UnityEngine.Object c) { lines.Add(e.ToString()); }
	}

	[Fact]
	public void J25_TheCardsStarAddsAndRemovesAFavourite() {
		// Adding stores a favourite on the server under the id the app saves as serverId; removing
		// must send exactly one DELETE for that id and leave the server empty. Drug id 4 is the
		// one this query opens.
		using (TestApp app = new TestApp()) {
			app.CreateProfile();
			Open(app, "Панадол");
			Assert.Contains("textLabel: Препарат добавлен в избранное", app.Run("tap TitleBar.favoriteClicked", "screen"));
			Assert.True(Saves.isInFavorite(4));
			int sid = Saves.getFavorits().Single().serverId;
			Assert.Equal(4, (int)app.state.Favourites[sid]["drug_id"]);
			// The notice from adding is closed before the star is tapped again.
			Assert.Contains("textLabel: Препарат удалён из избранного", app.Run("tap NoticePopup.backClicked", "tap TitleBar.favoriteClicked", "screen"));
			Assert.False(Saves.isInFavorite(4));
			Assert.Equal(1, Sent(app, "DELETE", "/users-favourites/" + sid));
			Assert.Empty(app.state.Favourites);
		}
	}

	[Fact]
	public void J26_FavouritesListShowsOpensAndRemovesADrug() {
		using (TestApp app = new TestApp()) {
			app.CreateProfile();
			Open(app, "Панадол");
			// After a favourite is added and the wait passes, the rate-the-app prompt is on top,
			// as J37 shows, so it is closed before the menu is used.
			app.Run("tap TitleBar.favoriteClicked", "tap NoticePopup.backClicked", "wait 3", "tap Raiteme.backClicked", "tap MainMenu.favoritsClicked");
			// The favourites entry is found by its label among the scenario buttons.
			Tap(app, Find<TherapyScenarioBtn>(b => b.btnLabel.text == "ИЗБРАННОЕ"), "clicked");
			string list = app.Run("screen");
			Assert.Contains("nameLabel: ПАНАДОЛ\n  costLabel: 90\n  categoryLabel: Жаропонижающие\n  symptomeLabel: Температура\n  substanceLabel: Парацетамол", list);
			Assert.Contains("title: ПАНАДОЛ", app.Run("tap FavoriteListCell.clicked", "screen"));
			// Back from the card to the list, then the cell's own star removes the drug both in
			// Saves and on the server, leaving the empty-list text.
			app.Run("tap WinManager.esqapeClicked", "tap FavoriteListCell.faforiteClicked");
			Assert.Contains("noDrugsInFavorites: В избранном пока нет препаратов", app.Run("screen"));
			Assert.Empty(Saves.getFavorits());
			Assert.Empty(app.state.Favourites);
		}
	}

	[Fact]
	public void J27_TheCardShowsTheAverageRatingAndReviewCount() {
		using (TestApp app = new TestApp(phoneCulture: "ru-RU")) {
			app.CreateProfile();
			// Grades 5 and 2 for drug 1 give an average of 3.5 and a count of 2; the grade 1 for
			// drug 2 counts in neither.
			Review(app, 50, 5, "Oleg");
			Review(app, 51, 2, "Ira");
			Review(app, 52, 1, "Ivan", drug: 2);
			Open(app, "Нурофен");
			Assert.Equal("Отзывы (2)", app.Top<DrugInfoWin>().reviewTabLabel.text);
			Assert.Equal(new[] { 1f, 1f, 1f, 0.5f, 0f }, Stars());
		}
	}

	[Fact]
	public void J28_ReviewsTabListsReviewsAndOpensTheirComments() {
		using (TestApp app = new TestApp()) {
			app.CreateProfile();
			Server.Review oleg = Review(app, 50, 5, "Oleg", 1);
			Review(app, 51, 2, "Ira");
			Comment(app, oleg.id, "Согласна");
			OpenReviews(app);
			// The row at y == 0 holds the review seeded last, so reviews are listed newest first,
			// and the server's created string is shown as day, month and year.
			ReviewCell first = Row(c => c.rt.anchoredPosition.y == 0);
			Assert.Equal(("Ira", "Ira пишет", "5.03.2024"), (first.userNameLabel.text, first.textLabel.text, first.dateLabel.text));
			// Expanding a review whose comments count is 0 sends no request for comments.
			Tap(app, first, "showCommentsClicked");
			Assert.DoesNotContain(app.state.Requests, r => r.Path.StartsWith("/drug-review-comments"));
			Tap(app, Row(c => c.rcd.rd.id == oleg.id), "showCommentsClicked");
			Assert.Contains("commentsLabel: Согласна", app.Run("screen"));
			// A second tap on the same row collapses its comments again.
			Tap(app, Row(c => c.rcd.rd.id == oleg.id), "showCommentsClicked");
			Assert.DoesNotContain("Согласна", app.Run("screen"));
		}
	}

	[Fact]
	public void J29_WriteThenUpdateMyReview() {
		using (TestApp app = new TestApp()) {
			app.CreateProfile();
			Review(app, 50, 5, "Oleg");
			OpenReviews(app);
			// The star tap gives grade 4; the wait lets the notice appear before it is closed.
			app.Run("tap ReviewTab.sendClicked", "type ReviewSendPopup.inputField Хорошо", "tap ReviewSendPopup.starClicked 4",
				"tap ReviewSendPopup.sendBtnClicked", "wait 2", "tap NoticePopup.backClicked");
			// User id 1 is this app's server user; the review is stored with the active profile's
			// name as sender.
			Server.Review mine = app.state.Reviews.Values.Single(r => r.user_id == 1);
			Assert.Equal((1, 4, 5, "Anna", "Хорошо"), (mine.drug_id, mine.grade, mine.weight, mine.sender, mine.text));
			// The own review comes first with a fixed label instead of the name, the send button
			// now reads as an edit, and the tab count includes it.
			ReviewCell first = Row(c => c.rt.anchoredPosition.y == 0);
			Assert.Equal(("Ваш отзыв", "Хорошо"), (first.userNameLabel.text, first.textLabel.text));
			Assert.Equal("Изменить отзыв", app.Top<DrugInfoWin>().reviewTab.sendBtnLabel.text);
			Assert.Equal("Отзывы (2)", app.Top<DrugInfoWin>().reviewTabLabel.text);
			app.Run("tap ReviewTab.sendClicked");
			// The edit popup opens with the stored text filled in.
			Assert.Equal("Хорошо", app.Top<ReviewSendPopup>().inputField.text);
			app.Run("type ReviewSendPopup.inputField Так себе", "tap ReviewSendPopup.starClicked 2", "tap ReviewSendPopup.sendBtnClicked", "wait 2", "tap NoticePopup.backClicked");
			// Editing sends one PUT to the review's own id, and the server object held in mine
			// changes in place.
			Assert.Equal(1, Sent(app, "PUT", "/drug-reviews/" + mine.id));
			Assert.Equal((2, "Так себе"), (mine.grade, mine.text));
			Assert.Equal("Так себе", Row(c => c.rt.anchoredPosition.y == 0).textLabel.text);
			// Grades 5 and 2 average 3.5 again, the same stars as in J27.
			Assert.Equal(new[] { 1f, 1f, 1f, 0.5f, 0f }, Stars());
		}
	}

	[Fact]
	public void J30_CommentOnAReview() {
		using (TestApp app = new TestApp()) {
			app.CreateProfile("Вы");
			Server.Review oleg = Review(app, 50, 5, "Oleg", 1);
			Comment(app, oleg.id, "Согласна");
			OpenReviews(app);
			Tap(app, Row(c => c.rcd.rd.id == oleg.id), "commentClicked");
			app.Run("type CommentSendPopup.inputField Спасибо", "tap CommentSendPopup.sendBtnClicked");
			Server.Comment sent = app.state.Comments.Values.Last();
			// The comment is stored under user 1 with a sender other than the profile name given
			// to CreateProfile.
			Assert.Equal((oleg.id, 1, "Пользователь", "Спасибо"), (sent.drug_review_id, sent.user_id, sent.sender, sent.text));
			// The review's comments count on the server goes from 1 to 2.
			Assert.Equal(2, oleg.comments);
			ReviewCell row = Row(c => c.rcd.rd.id == oleg.id);
			// The new comment sits above the older one, listed by y from the top down.
			Assert.Equal(new[] { "Спасибо", "Согласна" }, Under<CommentCell>(row).OrderByDescending(c => c.rt.anchoredPosition.y).Select(c => c.commentsLabel.text));
		}
	}

	[Fact]
	public void J30_ACommentGoesToTheTappedReviewWhileCellsWaitInThePool() {
		using (TestApp app = new TestApp()) {
			app.CreateProfile();
			// Fourteen older reviews make the list long enough for cells to be recycled; the two
			// commented reviews are seeded last and so come first.
			for (int i = 0; i < 14; i++)
				Review(app, 60 + i, 4, "U" + i);
			Server.Review ira = Review(app, 51, 2, "Ira", 1);
			Server.Review oleg = Review(app, 50, 5, "Oleg", 1);
			Comment(app, ira.id, "Нет");
			Comment(app, oleg.id, "Согласна, мне тоже помогло: голова прошла через полчаса, а жар спал к вечеру.");
			OpenReviews(app);
			// Oleg's comment grows his row, so the lowest row's cell goes to the pool.
			Tap(app, Row(c => c.rcd.rd.id == oleg.id), "showCommentsClicked");
			// The row is found by its review id, so the check is that the popup posts to the
			// tapped row's review even after its cell may have served another one.
			Tap(app, Row(c => c.rcd.rd.id == ira.id), "commentClicked");
			app.Run("type CommentSendPopup.inputField Спасибо", "tap CommentSendPopup.sendBtnClicked");
			Assert.Equal((ira.id, "Спасибо"), (app.state.Comments.Values.Last().drug_review_id, app.state.Comments.Values.Last().text));
			Assert.Equal(new[] { "Спасибо", "Нет" }, Under<CommentCell>(Row(c => c.rcd.rd.id == ira.id)).OrderByDescending(c => c.rt.anchoredPosition.y).Select(c => c.commentsLabel.text));
		}
	}

	[Fact]
	public void J31_DidItHelpPopupReportsAndClosesWithTheCard() {
		using (TestApp app = new TestApp()) {
			app.CreateProfile();
			Open(app, "Нурофен");
			Log log = new Log();
			// The handler is installed before the popup so the analytics line it logs can be
			// found.
			Debug.unityLogger.logHandler = log;
			RateDrugPopup.push("Нурофен");
			Assert.StartsWith("windows: SearchPage DrugInfoWin RateDrugPopup*", app.Run("screen"));
			// A yes closes both the popup and the card under it, leaving the search page on top.
			Assert.StartsWith("windows: SearchPage*", app.Run("tap RateDrugPopup.yesClicked", "screen"));
			Assert.Contains(log.lines, l => l.StartsWith("GoogleAnalyticsV4::LogEvent drug_like Нурофен"));
		}
	}

	[Fact]
	public void J32_CreateAProfileWithARegionThenEditIt() {
		using (TestApp app = new TestApp()) {
			app.CreateProfile();
			app.Run("tap MainMenu.profileClicked");
			AddProfile(app, "Petya", 10, 1);
			Assert.StartsWith("windows: SearchPage*", app.Run("screen"));
			Profile p = Saves.getProfileByName("Petya");
			// The male button gives gender 1, and region index 1 becomes the city checked here.
			Assert.Equal((10, 1, "г.Санкт-Петербург"), (p.age, p.gender, p.regionData.RegionName));
			JsonObject sp = app.state.Profiles[p.server_id];
			// The new profile is sent as not active, matching that the earlier profile stays the
			// active one.
			Assert.Equal(("male", 10, "г.Санкт-Петербург", false), ((string)sp["sex"], (int)sp["age"], (string)sp["city"], (bool)sp["is_active"]));
			Assert.Equal("Anna", Saves.getActiveProfile().name);
			app.Run("tap MainMenu.profileClicked");
			Tap(app, Find<ProfileCell>(c => c.nameLabel.text == "Petya"), "editClicked");
			Assert.Equal("Petya", app.Top<ProfileEdit>().inputField.text);
			app.Run("type ProfileEdit.inputField Pyotr", "tap ProfileEdit.femaileClicked", "tap ProfileEdit.saveClicked");
			// The region screen opens with the saved region selected.
			Assert.Equal(1, app.Top<ProfileChoiseRegion>().dropdown.value);
			app.Run("tap ProfileChoiseRegion.saveClicked");
			Profile edited = Saves.getProfileById(p.id);
			Assert.Equal(("Pyotr", 0), (edited.name, edited.gender));
			// Saving an edit deletes the old server profile and creates a new one, so the edited
			// profile ends up with a different server_id.
			Assert.Equal(1, Sent(app, "DELETE", "/profiles/" + p.server_id));
			Assert.False(app.state.Profiles.ContainsKey(p.server_id));
			Assert.Equal("female", (string)app.state.Profiles[edited.server_id]["sex"]);
			Assert.Equal("Pyotr", (string)app.state.Profiles[edited.server_id]["name"]);
		}
	}

	[Fact]
	public void TheAgeSetWithTheSliderFiltersTheDrugLists() {
		using (TestApp app = new TestApp()) {
			// Without CreateProfile the first profile is made here by hand; "tap Slider.set_value
			// 30" calls the slider's setter through the Player.
			app.Run("type ProfileEdit.inputField Anna", "tap Slider.set_value 30", "tap ProfileEdit.saveClicked", "tap ProfileChoiseRegion.saveClicked");
			Open(app, "Успокоительные");
			// The drug checked for appears in the list opened for a profile of age 30.
			Assert.Contains("nameLabel: ФЕНАЗЕПАМ", app.Run("screen"));
		}
	}

	[Fact]
	public void J33_SwitchProfilesSeeHistoryAndDeleteOne() {
		using (TestApp app = new TestApp()) {
			app.CreateProfile();
			Open(app, "Нурофен");
			app.Run("tap MainMenu.searchClicked");
			Open(app, "Панадол");
			app.Run("tap MainMenu.profileClicked");
			AddProfile(app, "Petya", 10, 0);
			app.Run("tap MainMenu.profileClicked");
			ProfileCell anna = Find<ProfileCell>(c => c.nameLabel.text == "Anna");
			Tap(app, anna, "hideShowClicked");
			// History rows are read from the top down, so the later search comes first.
			string[] history = Under<HistoryCell>(anna).OrderByDescending(h => h.rt.anchoredPosition.y).Select(h => h.serchLabel.text).ToArray();
			Assert.Equal(2, history.Length);
			Assert.Contains("Панадол", history[0]);
			Assert.Contains("Нурофен", history[1]);
			// Tapping a cell's profile area makes that profile active and updates the main menu
			// label.
			Tap(app, Find<ProfileCell>(c => c.nameLabel.text == "Petya"), "profileClicked");
			Assert.Equal("Petya", Saves.getActiveProfile().name);
			Assert.Equal("Petya", MainMenu.instance.profileLabel.text);
			int annaSid = Saves.getProfileByName("Anna").server_id;
			// Deleting removes the profile, its cell, its history and its server record.
			Tap(app, anna, "deleteClicked");
			Assert.Equal(new[] { "Petya" }, Saves.getProfiles().Select(p => p.name));
			// Cells taken out of the hierarchy have no parent and are skipped.
			Assert.Equal(new[] { "Petya" }, Host.FindAll<ProfileCell>().Where(c => c.transform.parent != null).Select(c => c.nameLabel.text));
			Assert.Empty(Under<HistoryCell>(Find<ProfileCell>(c => c.nameLabel.text == "Petya")));
			Assert.Equal(1, Sent(app, "DELETE", "/profiles/" + annaSid));
			Assert.DoesNotContain(app.state.Profiles.Values, p => (string)p["name"] == "Anna");
		}
	}

	[Fact]
	public void J34_MoveSettingsFromAnotherDeviceByUserId() {
		using (TestApp app = new TestApp()) {
			app.CreateProfile();
			// User 7's settings are kept on the server as one JSON string in all_data.
			app.state.Users[7] = new JsonObject { ["id"] = 7, ["all_data"] = "{\"activeProfileId\":1,\"pushActive\":false,\"RaitmeClicked\":true}" };
			app.Run("tap MainMenu.profileClicked", "tap Profiles.loadSaveClicked");
			// Opening the screen uploads this device's settings, with its own server user id, to
			// user 1.
			Assert.Contains("\"serverUserId\":1", (string)app.state.Users[1]["all_data"]);
			Assert.Equal("1", app.Top<LoadSavePopup>().codeLabel.text);
			// Loading user 7 takes its push and rate-prompt flags but keeps this device's user id
			// 1, and the result is written to UserInfo.
			app.Run("type LoadSavePopup.inputField 7", "tap LoadSavePopup.sendBtnClicked");
			Assert.Equal(1, Sent(app, "GET", "/users/7"));
			Assert.False(Saves.pushActive);
			Assert.False(Saves.isRaitmeBadgeShowed);
			Assert.Equal(1, Saves.userId);
			Assert.Contains("\"pushActive\":false", PlayerPrefs.GetString("UserInfo", ""));
			Assert.StartsWith("windows: SearchPage Profiles*", app.Run("screen"));
		}
	}

	[Fact]
	public void AnOlderVersionsSavedProfilesRemindersAndStorageMoveIntoTheDatabaseOnARussianPhone() {
		using (TestApp app = new TestApp(phoneCulture: "ru-RU")) {
			// What an older version kept in its settings, written on this phone; the first start of this version moves them into the database.
			DateTime t = new DateTime(2024, 3, 25, 9, 30, 0);
			Profile p = new Profile { id = 3, name = "Olga", age = 30, createTime = t, regionCCId = Belbetra.DatabaseController.instance.getRegionCCIdForName("г.Москва") };
			p.historyOfSearches.Add(new SearchData(HystorySearchType.ByDrug, "Нурофен", null, 1) { searchTime = t });
			Reminder r = new Reminder { id = 1, createTime = t };
			r.addDrug("Нурофен");
			// A name with no drug behind it: the reminder keeps both names but only drug id 1.
			r.addDrug("Сбор с рынка");
			r.notyfications.Add(new ReminderNotification(t.AddDays(1), 1, "Нурофен"));
			StorageItem si = new StorageItem { drugId = 1, drugName = "Нурофен", createTime = t, expirationTime = t.AddYears(3), boughtTime = t };
			Saves.setSave(new Dictionary<string, object> { ["profiles"] = new List<object> { p.ToDict() }, ["reminders"] = new List<object> { r.ToDict() },
				["StorageItems"] = new List<object> { si.ToDict() }, ["activeProfileId"] = 3 });
			app.Run("quit");
			// Removing the database after quit makes the restart begin without one, as the first
			// start of this version would.
			System.IO.File.Delete(System.IO.Path.Combine(app.dataDir, "Save.db3"));
			app.Restart();
			Profile mp = Saves.getActiveProfile();
			// Each stored time survives the move unchanged.
			Assert.Equal(("Olga", t), (mp.name, mp.createTime));
			Assert.Equal(t, Assert.Single(mp.historyOfSearches).searchTime);
			Reminder mr = Assert.Single(Saves.getReminders());
			Assert.Equal((t, 2), (mr.createTime, mr.names.Count));
			Assert.Equal(new[] { 1 }, mr.ids);
			Assert.Equal(t.AddDays(1), Assert.Single(mr.notyfications).notifTime);
			StorageItem ms = Assert.Single(Saves.getStorageItems());
			Assert.Equal((t, t.AddYears(3), t), (ms.createTime, ms.expirationTime, ms.boughtTime));
		}
	}

	// Each switch sends its own PUT /users/1 with all three flags; they may arrive in any order.
	static bool PushesSent(TestApp app, bool push, bool review, bool comment) {
		// The body must start with these flags in this order and an empty push_token, so the same
		// values in another key order would not match.
		string flags = "\"push_notification\":" + (push ? "true" : "false") + ",\"push_token\":\"\",\"review_push_notification\":" + (review ? "true" : "false")
			+ ",\"comment_push_notification\":" + (comment ? "true" : "false");
		return app.state.Requests.Any(r => r.Method == "PUT" && r.Path == "/users/1" && r.Body.StartsWith("{" + flags));
	}

	[Fact]
	public void J35_TheMainPushSwitchTurnsAllPushesOff() {
		using (TestApp app = new TestApp()) {
			app.CreateProfile();
			app.Run("tap TitleBar.settingsBtnClicked");
			Settings settings = app.Top<Settings>();
			// Turning the main switch off turns off and deactivates the review and comment
			// switches too, and sends all three flags as false.
			Tap(app, settings.pushCheckBox, "click");
			Assert.False(Saves.pushActive || Saves.reviewPushActive || Saves.commentPushActive);
			Assert.False(settings.reviewPushCheckBox.isActive || settings.commentPushCheckBox.isActive);
			Assert.True(PushesSent(app, false, false, false));
			// After a restart the main switch is still off.
			app.Restart();
			app.Run("tap TitleBar.settingsBtnClicked");
			settings = app.Top<Settings>();
			Assert.False(settings.pushCheckBox.isActive);
			// Turning the main switch back on leaves the others off: only the comment switch is
			// tapped, so review pushes stay off.
			Tap(app, settings.pushCheckBox, "click");
			Tap(app, settings.commentPushCheckBox, "click");
			Assert.Equal((true, false, true), (Saves.pushActive, Saves.reviewPushActive, Saves.commentPushActive));
			Assert.True(PushesSent(app, true, false, true));
		}
	}

	[Fact]
	public void J36_SupportMailCarriesTheDeviceAndTheUserId() {
		using (TestApp app = new TestApp()) {
			app.CreateProfile();
			app.Run("tap TitleBar.settingsBtnClicked", "tap Settings.mailBtnClicked");
			const string head = "mailto:support@vendor.example?subject=Belbetra%20feedback&body=";
			string url = Host.openedUrls.Single();
			Assert.StartsWith(head, url);
			// Spaces must be encoded as %20, since UnescapeDataString below leaves a '+' as it is
			// and it would show in the body.
			Assert.DoesNotContain("+", url);
			string body = Uri.UnescapeDataString(url.Substring(head.Length));
			Assert.Contains("\nВерсия: " + Application.version + "\nОС: " + SystemInfo.operatingSystem + "\nУстройство: " + SystemInfo.deviceModel, body);
			// The body ends with the server user id, 1 here.
			Assert.EndsWith("\nИдентификатор: 1", body);
		}
	}

	[Fact]
	public void J37_RateTheAppFromTheSettingsOrThePrompt() {
		using (TestApp app = new TestApp(phoneCulture: "ru-RU")) {
			app.CreateProfile();
			const string store = "https://play.google.com/store/apps/details?id=";
			TitleBar bar = app.Top<TitleBar>();
			// The settings button's red badge shows until settings are opened once.
			Assert.True(bar.redCircleImg.gameObject.activeSelf);
			app.Run("tap TitleBar.settingsBtnClicked");
			Assert.False(bar.redCircleImg.gameObject.activeSelf);
			app.Run("tap Settings.raiteBtnClicked");
			Assert.StartsWith(store, Host.openedUrls.Single());
			app.Run("tap MainMenu.searchClicked");
			Open(app, "Нурофен");
			// Adding a favourite and waiting brings the rate prompt to the top.
			Assert.Contains(" Raiteme*", app.Run("tap TitleBar.favoriteClicked", "wait 3", "screen"));
			app.Run("tap Raiteme.raitmeClicked");
			// Both the settings button and the prompt open the store page, so two such URLs are
			// recorded.
			Assert.Equal(2, Host.openedUrls.Count(u => u.StartsWith(store)));
			app.Restart();
			// The prompt's click is saved, and after the restart the badge stays hidden.
			Assert.Contains("\"RaitmeClicked\":true", PlayerPrefs.GetString("UserInfo", ""));
			Assert.False(app.Top<TitleBar>().redCircleImg.gameObject.activeSelf);
		}
	}

	[Fact]
	public void J57_OfflineCallsAreKeptAndReplayedWhenTheServerIsBack() {
		using (TestApp app = new TestApp()) {
			app.CreateProfile();
			// The current proxy is kept so the test can go back online.
			IWebProxy online = HttpClient.DefaultProxy;
			HttpClient.DefaultProxy = offline;
			app.Restart();
			OpenReviews(app);
			app.Run("tap ReviewTab.sendClicked", "tap ReviewSendPopup.starClicked 4", "tap ReviewSendPopup.sendBtnClicked");
			// While offline, opening the card queued the search history and sending queued the
			// review, in that order.
			string[] queued = ((List<object>)MiniJSON.Json.Deserialize(Queue)).Select(e => (string)((Dictionary<string, object>)e)["url"]).ToArray();
			Assert.Equal(new[] { ServerConnector.url + "/search-histories", ServerConnector.url + "/drug-reviews" }, queued);
			// A restart that is still offline keeps both entries.
			app.Restart();
			Assert.Equal(2, ((List<object>)MiniJSON.Json.Deserialize(Queue)).Count);
			HttpClient.DefaultProxy = online;
			// Back online, the restart replays the queue and empties it.
			app.Restart();
			Assert.Equal("[]", Queue);
			Assert.Equal((1, 4), app.state.Reviews.Values.Select(r => (r.user_id, r.grade)).Single());
			Assert.Equal("Нурофен", (string)app.state.SearchHistories.Values.Single()["query"]);
			Open(app, "Панадол");
			app.Run("tap TitleBar.favoriteClicked", "tap NoticePopup.backClicked");
			// Offline again, the second star tap removes the favourite locally while the server
			// keeps it until the replay.
			HttpClient.DefaultProxy = offline;
			app.Restart();
			Open(app, "Панадол");
			app.Run("tap TitleBar.favoriteClicked");
			Assert.Single(app.state.Favourites);
			HttpClient.DefaultProxy = online;
			app.Restart();
			Assert.Empty(app.state.Favourites);
		}
	}

	// A server that comes up after an offline first start.
	static WebApplication Serve(out Server.State state) {
		// Port 0 lets the system pick a free port, read back from server.Urls; the app reaches it
		// through DefaultProxy, which this helper leaves set.
		WebApplication server = Server.App.Build(new[] { "--urls", "http://127.0.0.1:0" });
		server.StartAsync().Wait();
		// The server's own State service, so asserts see what requests changed.
		state = (Server.State)server.Services.GetService(typeof(Server.State));
		HttpClient.DefaultProxy = new WebProxy(server.Urls.First());
		return server;
	}

	[Fact]
	public void TheServerUserIsCreatedOnTheSecondStartAfterAnOfflineFirstStart() {
		using (TestApp app = new TestApp(withServer: false, phoneCulture: "ru-RU")) {
			app.CreateProfile();
			// With no server, the first start gets no server user, so userId stays -1.
			Assert.Equal(-1, Saves.userId);
			WebApplication server = Serve(out Server.State state);
			try {
				app.Restart();
				JsonObject user = state.Users.Values.Single();
				// The user made on the second start reports two sessions.
				Assert.Equal(("2", Saves.appUserId, "android"), ((string)user["sessions_count"], (string)user["app_user_id"], (string)user["platform"]));
				Assert.Equal(1, Saves.userId);
				// The local profile is uploaded under the new user id.
				Assert.Equal(("Anna", 1), ((string)state.Profiles.Values.Single()["name"], (int)state.Profiles.Values.Single()["user_id"]));
			} finally {
				server.StopAsync().Wait();
			}
		}
	}

	[Fact]
	public void RetryQueue_WaitsForTheServerUserThenReplays() {
		using (TestApp app = new TestApp(withServer: false)) {
			app.CreateProfile();
			OpenReviews(app);
			app.Run("tap ReviewTab.sendClicked", "tap ReviewSendPopup.starClicked 5", "tap ReviewSendPopup.sendBtnClicked");
			// Without a server user the queued review carries user_id -1.
			Assert.Contains("\"user_id\":-1", Queue);
			WebApplication server = Serve(out Server.State state);
			try {
				// The app's id is taken meanwhile: the server refuses the user, and the queue stays.
				state.Users[9] = new JsonObject { ["id"] = 9, ["app_user_id"] = Saves.appUserId };
				app.Restart();
				Assert.Equal(-1, Saves.userId);
				// Nothing is replayed while the user can't be made.
				Assert.DoesNotContain(state.Requests, r => r.Path == "/drug-reviews");
				Assert.Contains("/drug-reviews", Queue);
				state.Users.Clear();
				app.Restart();
				List<string> sent = state.Requests.Select(r => r.Method + " " + r.Path).ToList();
				Assert.Equal(1, Saves.userId);
				// Replayed once the user exists; the server's Yii error for user -1 drops it.
				Assert.True(sent.IndexOf("POST /drug-reviews") > sent.LastIndexOf("POST /users"));
				Assert.Equal("[]", Queue);
				Assert.Empty(state.Reviews);
			} finally {
				server.StopAsync().Wait();
			}
		}
	}

	[Fact]
	public void RetryQueue_AnErrorStatusIsQueuedAndAYiiErrorBodyDropsItOnReplay() {
		using (TestApp app = new TestApp()) {
			app.CreateProfile();
			Server.Review gone = Review(app, 50, 5, "Oleg");
			OpenReviews(app);
			app.Run("tap ReviewTab.sendClicked", "tap ReviewSendPopup.starClicked 3", "tap ReviewSendPopup.sendBtnClicked", "tap NoticePopup.backClicked");
			// A successful send leaves nothing queued.
			Assert.Equal("[]", Queue);
			app.state.Reviews.Remove(gone.id);
			// The row is still on screen from the earlier load, so a comment can target a review
			// the server no longer has.
			Tap(app, Row(c => c.rcd.rd.id == gone.id), "commentClicked");
			app.Run("type CommentSendPopup.inputField Где отзыв?", "tap CommentSendPopup.sendBtnClicked");
			// The server answers with an error status, so the call is queued.
			Assert.Contains(ServerConnector.url + "/drug-review-comments", Queue);
			app.Restart();
			// The restart replays it once more, two POSTs in all, and the error body of that
			// answer drops it from the queue.
			Assert.Equal(2, Sent(app, "POST", "/drug-review-comments"));
			Assert.Equal("[]", Queue);
			Assert.Empty(app.state.Comments);
		}
	}

	[Fact]
	public void BadInputIsRefused() {
		using (TestApp app = new TestApp()) {
			app.CreateProfile();
			// A name of spaces only is refused: the editor stays open and there is still one
			// profile.
			app.Run("tap MainMenu.profileClicked", "tap Profiles.addProfileClicked", "type ProfileEdit.inputField    ", "tap ProfileEdit.saveClicked");
			Assert.StartsWith("windows: SearchPage Profiles ProfileEdit*", app.Run("screen"));
			Assert.Equal(1, Saves.getProfileCount());
			app.Run("tap MainMenu.searchClicked");
			OpenReviews(app);
			// Sending without a grade warns and posts nothing.
			Assert.Contains("WarningPopup*\n  textLabel: Поставьте оценку препарату.", app.Run("tap ReviewTab.sendClicked", "tap ReviewSendPopup.sendBtnClicked", "screen"));
			Assert.Equal(0, Sent(app, "POST", "/drug-reviews"));
			app.Run("wait 3", "tap ReviewSendPopup.backClicked", "tap MainMenu.profileClicked", "tap Profiles.loadSaveClicked");
			// Empty, non-numeric, zero and negative ids get error_2, and this device's own id 1
			// gets error_1; each try waits for its warning to go.
			foreach ((string id, string error) in new[] { ("", "error_2"), ("abc", "error_2"), ("0", "error_2"), ("-3", "error_2"), ("1", "error_1") })
				Assert.Contains("WarningPopup*\n  textLabel: " + Localization.localize("str_shift_aptechka_" + error), app.Run("type LoadSavePopup.inputField " + id, "tap LoadSavePopup.sendBtnClicked", "screen", "wait 3"));
			string settings = PlayerPrefs.GetString("UserInfo", "");
			// An id the server doesn't know gives the connection warning and leaves the saved
			// settings as they were.
			Assert.Contains(" Profiles WarningPopup*\n  textLabel: Не удалось связаться с сервером. Проверьте интернет и попробуйте ещё раз.",
				app.Run("type LoadSavePopup.inputField 99", "tap LoadSavePopup.sendBtnClicked", "screen"));
			Assert.Equal(settings, PlayerPrefs.GetString("UserInfo", ""));
			// With no users on the server even opening the screen gives that warning.
			app.state.Users.Clear();
			Assert.Contains(" Profiles WarningPopup*\n  textLabel: Не удалось связаться с сервером. Проверьте интернет и попробуйте ещё раз.",
				app.Run("wait 3", "tap Profiles.loadSaveClicked", "screen"));
		}
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void ReviewsComeTwentyAPageWithMyOwnFirst(bool mineIsNewest) {
		using (TestApp app = new TestApp()) {
			app.CreateProfile();
			// mineIsNewest decides whether the own review is seeded first, as the oldest, or last,
			// as the newest of the 46.
			if (!mineIsNewest)
				Review(app, 1, 3, "Anna");
			for (int i = 0; i < 45; i++)
				Review(app, 100 + i, 5, "U" + i);
			if (mineIsNewest)
				Review(app, 1, 3, "Anna");
			OpenReviews(app);
			// As the newest, the own review comes in page 0 and needs no request of its own; as
			// the oldest it lies past the first page and is fetched by user and drug id.
			Assert.Equal(mineIsNewest ? 0 : 1, Sent(app, "GET", "/drug-reviews/user-id/1/drug-id/1"));
			Assert.Equal("Ваш отзыв", Row(c => c.rt.anchoredPosition.y == 0).userNameLabel.text);
			ReviewTab tab = app.Top<DrugInfoWin>().reviewTab;
			for (int i = 0; i < 3; i++) {
				// Puts the content 40 units past its end, so the bottom is reached.
				tab.scroll.content.anchoredPosition = new Vector2(0, tab.scroll.content.sizeDelta.y - tab.scroll.viewport.rect.height + 40);
				// A second scroll event before the page's answer asks for no other page.
				tab.secondTabScrolled(new Vector2(0, 0));
				app.Run("tap ReviewTab.secondTabScrolled 0,0");
				Assert.Equal(0, Sent(app, "GET", "/drug-reviews/drug-id/1/page/" + (i + 2)));
			}
			// Pages 0, 1 and 2 hold 20, 20 and 6 of the 46 reviews, so each is fetched once and
			// page 3 never.
			Assert.Equal(new[] { 1, 1, 1, 0 }, Enumerable.Range(0, 4).Select(p => Sent(app, "GET", "/drug-reviews/drug-id/1/page/" + p)));
			// 46 rows of 123 units: my review is listed once.
			Assert.Equal(46 * 123 + 20, tab.scroll.content.sizeDelta.y);
			// A fling back to the top fills the viewport at once.
			tab.scroll.content.anchoredPosition = new Vector2(0, 0);
			app.Run("tap ReviewTab.secondTabScrolled 0,0");
			Assert.Equal("Ваш отзыв", Row(c => c.rt.anchoredPosition.y == 0).userNameLabel.text);
		}
	}

	[Fact]
	public void WithoutTheNetworkTheStarsStayHiddenAndServerScreensWarn() {
		using (TestApp app = new TestApp(withServer: false)) {
			app.CreateProfile();
			Open(app, "Нурофен");
			DrugInfoWin card = app.Top<DrugInfoWin>();
			// With no server the card hides its stars and the tab label has no count.
			Assert.False(card.starsBackground.gameObject.activeSelf);
			Assert.Equal("Отзывы", card.reviewTabLabel.text);
			// Marking the device unreachable makes the tab refuse to open and warn instead.
			Application.internetReachability = NetworkReachability.NotReachable;
			Tap(app, card.reviewTabBtn, "clicked");
			Assert.False(card.reviewTab.gameObject.activeSelf);
			Assert.Contains("WarningPopup*\n  textLabel: Нет подключения к интернету.", app.Run("screen"));
			// After the warning's wait, the load screen gives the same warning.
			Assert.Contains("WarningPopup*\n  textLabel: Нет подключения к интернету.", app.Run("wait 3", "tap MainMenu.profileClicked", "tap Profiles.loadSaveClicked", "screen"));
		}
	}
}
