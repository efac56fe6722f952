/*
 * Drives the whole app through TestApp's text commands to check reminders, usage tips, the
 * mailbox, pushes, the home storage, purchases, ads, navigation, localisation and analytics. Each
 * test calls Start, which boots a fresh app with an optional server seed and a profile. Only after
 * that does Start route the engine log into the shared list, so NoErrors sees exceptions raised
 * after setup and none from startup. Helpers address on-screen components by type name and their
 * index among active instances, type on the in-app keyboard, drag picker wheels and read list rows
 * by vertical position. Tests read and change the app's stores through Saves directly and read the
 * in-process server's counters through app.state, and Dispose shuts both down after each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Reminders, tips, mailbox, pushes, home storage, purchases, ads and the shared services (J38-J56, J58-J59).
public class HomeTests : IDisposable
{
	/// <summary>
	/// Set by Start; it stays null when a test throws before Start runs, which Dispose allows for
	/// with the null-conditional call.
	/// </summary>
	TestApp app;
	/// <summary>
	/// Filled by LogCapture, possibly from the app's worker threads, so every read and write takes
	/// a lock on this list; Lines returns a copy so assertions never enumerate it while it grows.
	/// </summary>
	readonly List<string> log = new List<string>();

	// Keeps the log lines; the engine logs the exceptions of Start, Update, coroutines and callbacks instead of throwing.
	sealed class LogCapture : ILogHandler
	{
		readonly List<string> lines;
		/// <summary>
		/// Captured when the capture is built, so every line is both recorded and still passed on
		/// to the handler that was installed before.
		/// </summary>
		readonly ILogHandler next = Debug.unityLogger.logHandler;
		public LogCapture(List<string> lines) { this.lines = lines; }
		public void LogFormat(LogType t, UnityEngine.Object c, string f, params object[] a) {
			// Arguments are applied only when some are given, so a message containing braces but
			// no arguments is stored as it is instead of making string.Format throw.
			lock (lines)
				lines.Add(a == null || a.Length == 0 ? f : string.Format(f, a));
			next.LogFormat(t, c, f, a);
		}
		public void LogException(Exception e, UnityEngine.Object c) {
			// The "Exception: " prefix is exactly what NoErrors looks for; ordinary log lines that
			// merely mention an exception do not start with it.
			lock (lines)
				lines.Add("Exception: " + e);
			next.LogException(e, c);
		}
	}

	/// <summary>
	/// With profile false the first-start profile editor is left alone, for tests that only call
	/// model code; the log capture is still installed afterwards.
	/// </summary>
	void Start(string seed = null, bool profile = true) {
		app = new TestApp(seed: seed);
		if (profile)
			app.CreateProfile();
		// Installed last, so anything logged while booting or filling in the profile is not in the
		// log list and cannot fail NoErrors.
		Debug.unityLogger.logHandler = new LogCapture(log);
	}

	public void Dispose() {
		// Quits the app, stops the server and restores the thread cultures through TestApp; xUnit
		// calls this after each test, including failed ones.
		app?.Dispose();
	}

	string[] Lines() {
		// Copies under the lock because LogCapture may append from another thread while an
		// assertion enumerates the result.
		lock (log)
			return log.ToArray();
	}

	void NoErrors() {
		// Checks only for lines that LogCapture added through LogException; formatted messages are
		// not inspected.
		Assert.DoesNotContain(Lines(), l => l.StartsWith("Exception"));
	}

	static string At(Component c) {
		// Builds the address that the "tap" command takes: the type name plus the component's
		// position among active components of that type, in FindAll order. For example, the second
		// visible ReminderCell gives "ReminderCell#1". An inactive component is not in the
		// filtered list, so IndexOf returns -1 and the address becomes "Type#-1".
		return c.GetType().Name + "#" + Host.FindAll<Component>().Where(x => c.GetType().IsInstanceOfType(x) && x.gameObject.activeInHierarchy).ToList().IndexOf(c);
	}

	string Tap(Component c, string method, params object[] args) {
		// Arguments follow the method after single spaces, so Tap(re.notifBtns, "btnClicked", 2)
		// runs "tap <address>.btnClicked 2"; with no arguments nothing is appended.
		return app.Run("tap " + At(c) + "." + method + (args.Length > 0 ? " " + string.Join(" ", args) : ""));
	}

	string Screen() {
		return app.Run("screen");
	}

	string Top() {
		// Returns the top window's type name, unlike app.Top<T>, which returns a component.
		return WinManager.instance.getTopWindow().GetType().Name;
	}

	// Moves a picker wheel by n items, as a finger drags it.
	static void Drag(PickerView p, int n) {
		// The first OnDrag moves the pointer to y=1, and the second moves it a further
		// n*itemStep/1.4 up. With an itemStep of 70 and n=3, the pointer ends at y=151, a move of
		// 150. A negative n drags the other way. OnEndDrag is given the same final position as the
		// last OnDrag.
		p.OnBeginDrag(new PointerEventData { position = new Vector2(0, 0) });
		p.OnDrag(new PointerEventData { position = new Vector2(0, 1) });
		p.OnDrag(new PointerEventData { position = new Vector2(0, 1 + n * p.itemStep / 1.4f) });
		p.OnEndDrag(new PointerEventData { position = new Vector2(0, 1 + n * p.itemStep / 1.4f) });
	}

	// Types on the in-app keyboard, key by key, and taps its "Готово".
	void Keys(string text, bool done = true) {
		// Each character becomes the label of its key: a space becomes "Пробел" and any other
		// character is upper-cased, so "<" stays "<" and "мазь" is typed as "МАЗЬ". "Готово" is
		// added at the end only when done is true. The last active button with that label is
		// tapped, so a key that is missing throws from Last.
		foreach (string k in text.Select(ch => ch == ' ' ? "Пробел" : char.ToUpper(ch).ToString()).Concat(done ? new[] { "Готово" } : new string[0]))
			Tap(Host.FindAll<CharacterBtn>().Last(b => b.gameObject.activeInHierarchy && b.text.text == k), "click");
	}

	void Search(string text) {
		// Typing alone only fills the field, and the TextChanged tap then makes the title bar run
		// the search; an empty string clears the search.
		app.Run("type TitleBar.inputField " + text, "tap TitleBar.TextChanged");
	}

	[Fact]
	public void J38_ReminderMadeInTheEditorIsSavedAndListed() {
		Start();
		// Opens the reminders tab and then the reminder editor, where a drug is chosen through the
		// title-bar search.
		app.Run("tap MainMenu.remindersClicked", "tap Reminders.addReminderClicked");
		Search("Нурофен");
		app.Run("tap SearchListCell.clicked");
		ReminderEdit re = app.Top<ReminderEdit>();
		app.Run("tap ReminderEdit.time1Clicked");
		// Dragging the hour wheel by one and the minutes wheel by three is expected to give 9:15,
		// stored in time_1 as 9*60+15 = 555 minutes.
		Drag(app.Top<TimePickerPopup>().hourPicker, 1);
		Drag(app.Top<TimePickerPopup>().minutesPicker, 3);
		// Length button 9 is expected to give days_length 10, and the fourth dose variant a
		// dose_count of "2".
		app.Run("tap TimePickerPopup.okClicked", "tap ReminderEdit.lengthClicked", "tap ReminderLengthPopup.btnClicked 9",
			"tap ReminderEdit.dosePerOnceMoreClicked", "tap ForVariantsPopup.fourthClicked");
		// notifBtns button 2 is expected to give notyfRepeate 2, so each dose is notified 1+2 = 3
		// times.
		Tap(re.notifBtns, "btnClicked", 2);
		Assert.Contains("time1Label: 9:15", Screen());
		app.Run("tap ReminderEdit.saveClicked");
		Assert.Equal("Reminders", Top());
		Assert.Contains("nameLabel: Нурофен (2 шт.)", Screen());
		Assert.False(app.Top<Reminders>().oldRemindersLabel.gameObject.activeSelf);
		Reminder r = Assert.Single(Saves.getReminders());
		Assert.Equal(new[] { "Нурофен" }, r.names);
		Assert.Equal(new[] { 1 }, r.ids);
		Assert.Equal((555, 10, 2, "2", 1, "morning"), (r.time_1, r.days_length, r.notyfRepeate, r.dose_count, r.dose_per_day, r.time_config));
		// 10 days × 1 dose per day × (2+1) notifications = 30 notifications.
		Assert.Equal(30, r.notyfications.Count);
		// Opening the reminder and saving it again without changes must keep the chosen dose.
		app.Run("tap ReminderCell.clicked", "tap ReminderActions.changeClicked", "tap ReminderEdit.saveClicked");
		Assert.Equal("2", Saves.getReminders().Single().dose_count);
		// Created 10 days ago and lasting 5 days, this reminder has already ended, so the list has
		// to show it under the old-reminders header.
		Reminder over = new Reminder { createTime = DateTime.Now.AddDays(-10), days_length = 5 };
		over.addDrug("Панадол");
		Saves.addOrUpdateReminder(over);
		// Leaving the tab and coming back rebuilds the list, so the reminder written directly
		// through Saves is shown.
		app.Run("tap MainMenu.searchClicked", "tap MainMenu.remindersClicked");
		RectTransform header = app.Top<Reminders>().oldRemindersLabel.rectTransform;
		Assert.True(header.gameObject.activeSelf);
		// Anchored y grows upwards, so a larger y means higher on the screen: the running reminder
		// sits above the header and the ended one below it.
		Assert.True(Row<ReminderCell>(c => c.nameLabel, "Нурофен").rt.anchoredPosition.y > header.anchoredPosition.y);
		Assert.True(Row<ReminderCell>(c => c.nameLabel, "Панадол").rt.anchoredPosition.y < header.anchoredPosition.y);
		NoErrors();
	}

	static Reminder NewReminder(string name, int days = 7) {
		// Saves the reminder with its schedule already built, so CreateSchadule fills
		// notyfications before the save.
		Reminder r = new Reminder { days_length = days };
		r.addDrug(name);
		r.CreateSchadule();
		Saves.addOrUpdateReminder(r);
		return r;
	}

	static T Row<T>(Func<T, Text> label, string prefix) where T : Component {
		// Takes the last active row whose label starts with the prefix; the prefix form lets names
		// match labels that carry a dose suffix such as " (2 шт.)".
		return Host.FindAll<T>().Last(c => c.gameObject.activeInHierarchy && label(c).text.StartsWith(prefix));
	}

	[Fact]
	public void J39_ReminderIsRemovedClosedAndChangedFromItsActions() {
		Start();
		Reminder nurofen = NewReminder("Нурофен");
		NewReminder("Панадол");
		app.Run("tap MainMenu.remindersClicked");
		Tap(Row<ReminderCell>(c => c.nameLabel, "Панадол"), "clicked");
		Assert.Contains("titleLabel: ПАНАДОЛ", Screen());
		app.Run("tap ReminderActions.removeClicked");
		// Removing one reminder must leave only the other one, both in storage and on screen.
		Assert.Equal("Нурофен", Assert.Single(Saves.getReminders()).names.Single());
		Assert.DoesNotContain("Панадол", Screen());
		Tap(Row<ReminderCell>(c => c.nameLabel, "Нурофен"), "clicked");
		app.Run("tap ReminderActions.closeClicked");
		// Closing a reminder keeps it stored but marks it inactive, and its row then shows
		// "Завершено" as the end time.
		Assert.False(Saves.getReminders().Single().active);
		Assert.Contains("Завершено", Row<ReminderCell>(c => c.nameLabel, "Нурофен").endTimeValue.text);
		Tap(Row<ReminderCell>(c => c.nameLabel, "Нурофен"), "clicked");
		// Length button 2 is expected to give days_length 3, as asserted below.
		app.Run("tap ReminderActions.changeClicked", "tap ReminderEdit.lengthClicked", "tap ReminderLengthPopup.btnClicked 2");
		// Tapping the existing drug's variant button removes that drug from the reminder before
		// Панадол is added in its place.
		Tap(Row<SearchVarBtn>(c => c.txtLabel, "Нурофен"), "clicked");
		Search("Панадол");
		// Called directly on the component rather than through a "tap" command; the effect is the
		// same as choosing the first search result.
		app.Top<SearchListCell>().clicked();
		Tap(Row<SearchVarBtn>(c => c.txtLabel, "Панадол"), "clicked");
		// The one-second wait comes before saving.
		app.Run("wait 1", "tap ReminderEdit.saveClicked");
		Reminder r = Assert.Single(Saves.getReminders());
		Assert.Equal((nurofen.id, 3, "Панадол", 4), (r.id, r.days_length, r.names.Single(), r.ids.Single()));
		// After the edit, ReminderDrugNames must hold rows only for this reminder's id, so the
		// removed reminder leaves no drug names behind.
		Assert.Equal(0, Saves.instance.conn.ExecuteScalar<int>("SELECT Count(*) FROM ReminderDrugNames WHERE remId<>?", r.id));
		NoErrors();
	}

	[Fact]
	public void J39_CopiedReminderIsASecondReminderForTheSameDrug() {
		Start();
		Reminder nurofen = NewReminder("Нурофен");
		// Copying must add a second reminder with a new id while the original id is kept.
		app.Run("tap MainMenu.remindersClicked", "tap ReminderCell.clicked", "tap ReminderActions.copyClicked");
		List<Reminder> rs = Saves.getReminders();
		Assert.Equal(2, rs.Count);
		Assert.All(rs, r => Assert.Equal("Нурофен", r.names.Single()));
		Assert.Contains(rs, r => r.id == nurofen.id);
		Assert.Equal(2, Host.FindAll<ReminderCell>().Count(c => c.gameObject.activeInHierarchy && c.nameLabel.text.StartsWith("Нурофен")));
		NoErrors();
	}

	[Fact]
	public void J40_RemindersAreScheduledAtPauseAndTheirNotificationOpensTheReminders() {
		Start();
		Reminder r = NewReminder("Нурофен", 3);
		// Pausing the app is when reminders are handed to the notification manager, so nothing is
		// checked before "pause".
		app.Run("pause");
		List<UTNotifications.ScheduledNotification> sent = UTNotifications.Manager.Instance.scheduled.Where(n => n.userData["event_type"] == "reminders").ToList();
		Assert.Equal(r.notyfications.Count, sent.Count);
		Assert.All(sent, n => Assert.Equal(("Напоминание", "Нурофен (1/4 шт.) "), (n.title, n.text)));
		// Compares the trigger times with the reminder's own times, both sorted, within the
		// five-second tolerance of Near.
		Assert.Equal(r.notyfications.Select(n => n.notifTime).OrderBy(t => t), sent.Select(n => n.triggerTime).OrderBy(t => t), new Near());
		// Refocusing before the notification command is delivered matches the phone returning to
		// the app; opening a reminder notification must land on Reminders.
		app.Run("focus", "notification " + UTNotifications.Manager.Instance.scheduled.IndexOf(sent[0]));
		Assert.Equal("Reminders", Top());
		// With pushes switched off, the next pause is expected to leave no reminder notifications
		// scheduled.
		Saves.pushActive = false;
		app.Run("pause");
		Assert.DoesNotContain(UTNotifications.Manager.Instance.scheduled, n => n.userData["event_type"] == "reminders");
		NoErrors();
	}

	/// <summary>
	/// Treats two times as equal when they differ by less than five seconds.
	/// </summary>
	sealed class Near : IEqualityComparer<DateTime>
	{
		public bool Equals(DateTime a, DateTime b) { return Math.Abs((a - b).TotalSeconds) < 5; }
		/// <summary>
		/// A constant hash puts every value in the same bucket, so hashed lookups fall back to
		/// Equals with its tolerance; differing hashes would break that for near-equal times.
		/// </summary>
		public int GetHashCode(DateTime d) { return 0; }
	}

	static List<UserExpirienceNotyfication> Tips(string type) {
		// Returns the stored usage tips of the given type in the order Saves returns them; some
		// tests rely on that order through Skip.
		return Saves.getUserExpNotifys().Where(t => t.notyf_type == type).ToList();
	}

	[Fact]
	public void J41_SearchTipIsScheduledAndItsNotificationOpensTheDrug() {
		Start();
		Search("Нурофен");
		// Opening a drug from the search and going back is expected to schedule one search tip for
		// that drug.
		app.Run("tap SearchListCell.clicked", "tap TitleBar.backBtnClicked");
		UserExpirienceNotyfication tip = Assert.Single(Tips("notyf_drug_search"));
		Assert.StartsWith("Вы искали Нурофен. Аналоги этого препарата можно купить от 40", tip.push_text);
		// Tomorrow plus 720 minutes, that is, tomorrow at noon.
		Assert.Equal(DateTime.Today.AddDays(1).AddMinutes(720), tip.show_time);
		app.Run("pause", "focus");
		UTNotifications.ScheduledNotification n = UTNotifications.Manager.Instance.scheduled.Single(x => x.userData["event_type"] == "user_expiriense"
			&& x.userData["push_user_exp_id"] == tip.id.ToString());
		Assert.Equal(tip.push_text, n.text);
		app.Run("notification " + UTNotifications.Manager.Instance.scheduled.IndexOf(n));
		Assert.Equal("TextPopup", Top());
		Assert.Contains("infoLabel: " + tip.push_text, Screen());
		Assert.Contains("btnLabel: Нурофен", Screen());
		// Opening the tip's notification removes the tip from storage.
		Assert.Empty(Tips("notyf_drug_search"));
		app.Run("tap TextPopup.btnClick");
		Assert.Equal("DrugInfoWin", Top());
		// The tip's button opens the drug that was searched, here drug id 1.
		Assert.Equal(1, app.Top<DrugInfoWin>().getDrugData().DrugId);
		NoErrors();
	}

	[Fact]
	public void J41_DueTipGoesToTheMailboxAtTheNextStart() {
		Start();
		// Adding drug 3 to favourites creates the favourite tip, which is then made due by moving
		// it one minute into the past.
		Saves.addToFavorite(3);
		UserExpirienceNotyfication tip = Assert.Single(Tips("notyf_favorite_add"));
		tip.show_time = DateTime.Now.AddMinutes(-1);
		Saves.updateUserExpNotifys(tip);
		// The restart is when due tips are expected to move to the mailbox as user_exp messages,
		// unread, and leave the tip list.
		app.Restart();
		Assert.Empty(Tips("notyf_favorite_add"));
		MessageInfo mi = Assert.Single(Saves.getMessages(), m => m.message_type == "user_exp");
		Assert.Equal((tip.push_text, "analogue", "Парацетамол", false), (mi.text, mi.search_type, mi.search_keyword, mi.viewed));
	}

	[Fact]
	public void J41_SearchTipAfterOnlyDatedTipsIsForTomorrow() {
		Start();
		// Adding a stored item creates tips with dates; its review tip is then made due so the
		// restart moves it to the mailbox.
		Saves.addOrUpdateStorageItem(new StorageItem { drugId = 3, drugName = "Парацетамол", residue = 5, expirationTime = DateTime.Today.AddDays(40) });
		UserExpirienceNotyfication review = Assert.Single(Tips("notyf_create_review_for_drug_add"));
		review.show_time = DateTime.Now.AddMinutes(-1);
		Saves.updateUserExpNotifys(review);
		app.Restart();
		// Three expiry tips stay for the item, 40 days from expiry.
		Assert.Equal(3, Tips("notyf_exparation_date").Count);
		Search("Нурофен");
		app.Run("tap SearchListCell.clicked");
		// Even with only dated tips left, the new search tip must still get the usual time of
		// tomorrow at noon.
		Assert.Equal(DateTime.Today.AddDays(1).AddMinutes(720), Assert.Single(Tips("notyf_drug_search")).show_time);
	}

	[Fact]
	public void UsageTipRule_PastTimesAreRefusedAndLowStockIsThreeOrLess() {
		Start();
		StorageItem si = new StorageItem { drugId = 1, drugName = "Нурофен", residue = 5, expirationTime = DateTime.Today.AddDays(10) };
		Saves.addOrUpdateStorageItem(si);
		// The review tip for a new stored item comes at noon the next day, and for an item
		// expiring in 10 days the expiry tip comes at day 3, that is, 10 - 7.
		Assert.Equal(DateTime.Today.AddDays(1).AddMinutes(720), Assert.Single(Tips("notyf_create_review_for_drug_add")).show_time);
		Assert.Equal(DateTime.Today.AddDays(3).AddMinutes(720), Assert.Single(Tips("notyf_exparation_date")).show_time);
		si.residue = 4;
		Saves.addOrUpdateStorageItem(si);
		// A residue of 4 is not low, and 3 is the first value that creates the low-stock tips, at
		// days 7 and 14 at noon.
		Assert.Empty(Tips("notyf_storage_count"));
		si.residue = 3;
		Saves.addOrUpdateStorageItem(si);
		Assert.All(Tips("notyf_storage_count"), t => Assert.Equal((si.id, "В аптечке осталось 3 шт. препарата Нурофен. Не забудьте пополнить запас"), (t.item_id, t.push_text)));
		Assert.Equal(new[] { DateTime.Today.AddDays(7).AddMinutes(720), DateTime.Today.AddDays(14).AddMinutes(720) }, Tips("notyf_storage_count").Select(t => t.show_time));
		// Changing only the residue must not add expiry tips for the item.
		Assert.Single(Tips("notyf_exparation_date"));
		Saves.addOrUpdateStorageItem(new StorageItem { drugId = 3, drugName = "Парацетамол", residue = 5, expirationTime = DateTime.Today.AddDays(40) });
		// Skip(1) drops the first item's expiry tip. For the item expiring in 40 days the tips
		// fall on days 40-30 = 10, 40-14 = 26 and 40-7 = 33.
		Assert.Equal(new[] { 10, 26, 33 }, Tips("notyf_exparation_date").Skip(1).Select(t => (int)(t.show_time.Date - DateTime.Today).TotalDays));
		// A tip whose time has already passed is refused, and the call returns -1 instead of an
		// id.
		Assert.Equal(-1, Saves.addOrUpdateUserExpNotifys(new UserExpirienceNotyfication { push_text = "x", show_time = DateTime.Now.AddMinutes(-1) }));
	}

	[Fact]
	public void J42_WelcomeMessageOpensItsArticleAndTheAnalogSearch() {
		Start();
		// A fresh profile starts with exactly one welcome message, not yet viewed.
		MessageInfo welcome = Assert.Single(Saves.getMessages());
		Assert.Equal(("info_push", "push1", false), (welcome.message_type, welcome.custom_id, welcome.viewed));
		app.Run("tap MainMenu.mailBoxClicked");
		Assert.Contains("nameLabel: Добро пожаловать! Здесь можно найти препарат, его аналоги и цены.", Screen());
		app.Run("tap MailBoxCell.clicked");
		Assert.Equal("TextPopup", Top());
		Assert.Contains("infoLabel: Добро пожаловать! Ищите препараты по названию", Screen());
		Assert.Contains("btnLabel: Найти аналоги", Screen());
		// Opening a message from the mailbox marks it viewed in storage.
		Assert.True(Saves.getMessages().Single().viewed);
		app.Run("tap TextPopup.btnClick");
		Assert.Equal("AnalogSearches", Top());
		NoErrors();
	}

	static void Message(string text, bool viewed, int minutesAgo) {
		// Creates a user_exp message whose search type is "storage"; the mailbox test expects its
		// button to open Favorites.
		Saves.addOrUpdateMessage(new MessageInfo { text = text, full_text = "", button_text = "", custom_id = "c", message_type = "user_exp", search_type = "storage",
			search_keyword = "", viewed = viewed, createTime = DateTime.Now.AddMinutes(-minutesAgo) });
	}

	[Fact]
	public void J44_MailboxListsUnreadFirstOldestFirstAndATapReadsTheMessage() {
		Start();
		// Clears the stored messages, including the welcome one, so that only the three messages
		// below are counted.
		Saves.instance.conn.Execute("DELETE FROM MessageInfos");
		Message("Старое прочитанное", true, 30);
		Message("Новое", false, 1);
		Message(new string('я', 200), false, 20);
		// A push carrying an unknown event type is sent before the badge is read, and the badge is
		// then expected to show the 2 unread messages.
		app.Run("push event_type=none");
		Assert.True(MainMenu.instance.mailBoxRedCircleImg.gameObject.activeSelf);
		Assert.Equal("2", MainMenu.instance.mailBoxRedCircleLabel.text);
		app.Run("tap MainMenu.mailBoxClicked");
		// Sorted by descending anchored y, so the list reads from top to bottom.
		List<MailBoxCell> cells = Host.FindAll<MailBoxCell>().Where(c => c.gameObject.activeInHierarchy).OrderByDescending(c => c.rt.anchoredPosition.y).ToList();
		// Unread messages come first with the older one first (20 minutes before 1 minute), and
		// read messages come after them.
		Assert.Equal(new[] { new string('я', 200), "Новое", "Старое прочитанное" }, cells.Select(c => c.nameLabel.text));
		// The 200-character text is cut to 150 characters in the preview label.
		Assert.Equal(150, cells[0].infoLabel.text.Length);
		Tap(cells[1], "clicked");
		Assert.Equal("TextPopup", Top());
		Assert.True(Saves.getMessages().Single(m => m.text == "Новое").viewed);
		app.Run("tap TextPopup.btnClick");
		Assert.Equal("Favorites", Top());
		NoErrors();
	}

	/// <summary>
	/// An inline base64 image that serves as the downloaded picture of both seeded campaigns.
	/// </summary>
	const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==";

	// The server's ad and mail campaigns: one main-page banner, one mail.
	static string Seed() {
		// Writes the campaigns to a unique temporary file whose path is passed to TestApp as the
		// server's seed.
		string file = Path.Combine(Path.GetTempPath(), "medkit-seed-" + Guid.NewGuid().ToString("N") + ".json");
		File.WriteAllText(file, "{\"ads\": [{\"id\": 5, \"type\": \"main\", \"banner\": \"/adv/5.png\", \"link\": \"http://shop.example/ad\", \"image_base64\": \"" + Png + "\"}],"
			+ " \"mails\": [{\"id\": 7, \"title_text\": \"Скидки\", \"short_text\": \"Скидки на витамины\", \"button_text\": \"Открыть\", \"link\": \"http://shop.example/mail\","
			+ " \"banner\": \"/mail/7.png\", \"image_base64\": \"" + Png + "\"}]}");
		return file;
	}

	[Fact]
	public void J43_ServerPushesAndMailCampaignsReachTheServerTheMailboxAndThePopup() {
		// Tapping a push after it arrives counts one more delivery, 2 in total, and one opening.
		Start(Seed());
		app.Run("push push_c_id=3", "push tap push_c_id=3");
		Assert.Equal((2, 1), (app.state.Count("push-delivered/3"), app.state.Count("push-opened/3")));
		// A mail campaign push is expected to create a server_push message holding the campaign's
		// texts, link and server id, and to save its image as mail/<message id>.jpg.
		app.Run("push mail_c_id=7");
		Assert.Equal(1, app.state.Count("mail-delivered/7"));
		MessageInfo mi = Assert.Single(Saves.getMessages(), m => m.message_type == "server_push");
		Assert.Equal(("Скидки", "Скидки на витамины", "http://shop.example/mail", 7), (mi.text, mi.full_text, mi.link, mi.server_id));
		Assert.True(File.Exists(Path.Combine(app.dataDir, "mail", mi.id + ".jpg")));
		// Tapping the mail push opens the mail popup and reports an opening; the popup's button
		// reports a click and opens the link.
		app.Run("push tap mail_c_id=7");
		Assert.Equal("MailPushPopup", Top());
		Assert.Contains("titleLabel: Скидки", Screen());
		Assert.Contains("btnLabel: Открыть", Screen());
		Assert.Equal(1, app.state.Count("mail-opened/7"));
		app.Run("tap MailPushPopup.click");
		Assert.Equal(1, app.state.Count("mail-clicked/7"));
		Assert.Contains("http://shop.example/mail", Host.openedUrls);
		// A review push carries drug_id 2, and tapping it opens that drug.
		app.Run("push tap drug_review_id=4 drug_id=2");
		Assert.Equal("DrugInfoWin", Top());
		Assert.Equal(2, app.Top<DrugInfoWin>().getDrugData().DrugId);
		NoErrors();
	}

	[Fact]
	public void J52_SeededAdIsShownOnTheSearchPageCountedAndOpened() {
		Start(Seed());
		// No banner view is counted at startup; the ad is counted once the search page is shown
		// after the favourites tab.
		Assert.Equal(0, app.state.Count("view-banner/5"));
		app.Run("tap MainMenu.favoritsClicked", "tap MainMenu.searchClicked");
		Assert.Equal("SearchPage", Top());
		AdvListCell cell = app.Top<SearchPage>().advListCell;
		Assert.True(cell.gameObject.activeInHierarchy);
		Assert.Equal(1, app.state.Count("view-banner/5"));
		Assert.True(File.Exists(Path.Combine(app.dataDir, "adv", "5.jpg")));
		// The half-second wait comes before the tap; the click is then counted once and the ad
		// link is the only URL opened.
		app.Run("wait 0.5", "tap AdvListCell.clicked");
		Assert.Equal(1, app.state.Count("click-banner/5"));
		Assert.Equal(new[] { "http://shop.example/ad" }, Host.openedUrls);
		NoErrors();
	}

	string Row(string elem) {
		// Reads the value label of the storage form element whose type is "StorageElem" + elem;
		// Single throws when there are none or several.
		return app.Top<StorageItemWin>().elements.Single(e => e.GetType().Name == "StorageElem" + elem).value.text;
	}

	void Edit(string elem) {
		// Taps the same element to open its editor, such as the keyboard or a wheel popup.
		Tap(app.Top<StorageItemWin>().elements.Single(e => e.GetType().Name == "StorageElem" + elem), "clicked");
	}

	[Fact]
	public void J45_DrugPickedByNameIsAddedToTheStorageAndTheServer() {
		Start();
		app.Run("tap MainMenu.favoritsClicked", "tap Favorites.addClicked", "tap AddDrugToStorage.manualClicked");
		Search("Нурофен");
		app.Run("tap SearchListCell.clicked");
		Assert.Contains("drugNameLabel: Нурофен", Screen());
		Assert.Contains("categoryLabel: Обезболивающие", Screen());
		// Choosing a catalogue drug fills its form, dosage, package, maker and substance from the
		// test catalogue.
		Assert.Equal(("Таблетки", "200 мг", "10 шт.", "Рекитт", "Ибупрофен"), (Row("Form"), Row("Dosage"), Row("Package"), Row("Manufacturer"), Row("Substance")));
		Edit("Cost");
		Keys("250");
		// Cost typed as "250" is shown with two decimals and the currency mark.
		Assert.Equal("250.00р", Row("Cost"));
		app.Run("tap StorageItemWin.addClicked");
		Assert.Equal("TwoBtnPopUp", Top());
		Assert.Contains("infoLabel: Заполнены не все поля. Сохранить препарат как есть?", Screen());
		// Saving with empty fields asks first, and the quit button of that prompt is the one that
		// saves the item as it is.
		app.Run("tap TwoBtnPopUp.quitClicked");
		Assert.Equal("Favorites", Top());
		StorageItem si = Assert.Single(Saves.getStorageItems());
		Assert.Equal((1, "Нурофен", "Таблетки", "200 мг", "Рекитт", 250f), (si.drugId, si.drugName, si.form, si.dosage, si.manufacturer, si.cost));
		System.Text.Json.Nodes.JsonObject row = Assert.Single(app.state.StorageItems.Values);
		Assert.Equal((1, "Нурофен"), ((int)row["drug_id"], (string)row["title"]));
		// The item is also created on the server, and the server's row id is stored back into
		// server_id.
		Assert.Equal((int)row["id"], si.server_id);
		Assert.Contains("nameLabel: Нурофен", Screen());
		NoErrors();
	}

	[Fact]
	public void J45_BarcodeAndReceiptQrFillTheItem() {
		Start();
		app.Run("tap MainMenu.favoritsClicked", "tap Favorites.addClicked", "tap AddDrugToStorage.barCodeClicked");
		Assert.Equal("QRCodeWin", Top());
		// The barcode is expected to find catalogue drug 2 and fill the form from its entry.
		app.Run("scan 4600000000035");
		Assert.Equal("StorageItemWin", Top());
		Assert.Contains("drugNameLabel: Ибупрофен", Screen());
		Assert.Equal(("Таблетки", "200 мг", "Фармстандарт", "Ибупрофен"), (Row("Form"), Row("Dosage"), Row("Manufacturer"), Row("Substance")));
		// The receipt QR's t field is expected to fill the purchase date and its s field the cost.
		app.Run("tap StorageItemWin.qrCodeClicked", "scan t=20240115T1530&s=123.45&fn=99&i=7&fp=5&n=1");
		Assert.Equal(("15.01.2024", "123.45р"), (Row("PurchaseDate"), Row("Cost")));
		app.Run("tap StorageItemWin.addClicked", "tap TwoBtnPopUp.quitClicked");
		StorageItem si = Assert.Single(Saves.getStorageItems());
		Assert.Equal((2, "Фармстандарт", 123.45f, new DateTime(2024, 1, 15)), (si.drugId, si.manufacturer, si.cost, si.boughtTime));
		NoErrors();
	}

	[Fact]
	public void J45_CatalogueEntryWithoutFormAndMakerNamesIsScannedAndStored() {
		Start();
		// Adds a form and a maker with NULL names plus a drug and a barcode link for them straight
		// to the copied catalogue, so the scan has to cope with missing names.
		using (SQLite4Unity3d.SQLiteConnection db = new SQLite4Unity3d.SQLiteConnection(Path.Combine(app.dataDir, "belbetraDB.db3"), false)) {
			db.Execute("INSERT INTO Forms VALUES (3, NULL, '')");
			db.Execute("INSERT INTO Manufacturers VALUES (4, NULL)");
			db.Execute("INSERT INTO Drugs VALUES (7, 'Корвалол', 'корвалол', '', 0, 50, 0, 0, 0, 0)");
			db.Execute("INSERT INTO ManufacturerLinks VALUES (8, 7, 4, 3, 1, 1, '4600000000080', 1, 'ЛС-8', 50, 0, 0, 0, 1, 0, 0, 0, 0, '', 0, 8)");
		}
		app.Run("tap MainMenu.favoritsClicked", "tap Favorites.addClicked", "tap AddDrugToStorage.barCodeClicked", "scan 4600000000080");
		Assert.Contains("drugNameLabel: Корвалол", Screen());
		// Missing names are shown as empty strings and are stored the same way.
		Assert.Equal(("", "200 мг", ""), (Row("Form"), Row("Dosage"), Row("Manufacturer")));
		app.Run("tap StorageItemWin.addClicked", "tap TwoBtnPopUp.quitClicked");
		StorageItem si = Assert.Single(Saves.getStorageItems());
		Assert.Equal((7, "", ""), (si.drugId, si.form, si.manufacturer));
		NoErrors();
	}

	[Fact]
	public void J45_HandTypedItemIsStoredListedAndFound() {
		Start();
		app.Run("tap MainMenu.favoritsClicked", "tap Favorites.addClicked", "tap AddDrugToStorage.manualClicked");
		Search("Мазь Вишневского");
		// The nothing-found cell's search button starts an item from the typed text with no
		// catalogue drug, so drugId stays 0.
		app.Run("tap NothingFoundCell.searchBtnClicked");
		Assert.Contains("drugNameLabel: Мазь Вишневского", Screen());
		Edit("Form");
		Keys("мазь");
		app.Run("tap StorageItemWin.addClicked", "tap TwoBtnPopUp.quitClicked");
		StorageItem si = Assert.Single(Saves.getStorageItems());
		// The keyboard types upper case, so the form typed as "мазь" is stored as "МАЗЬ".
		Assert.Equal((0, "Мазь Вишневского", "МАЗЬ"), (si.drugId, si.drugName, si.form));
		Assert.Contains("nameLabel: Мазь Вишневского", Screen());
		// The hand-typed item must also be found by a later word of its name.
		Search("Вишневского");
		Assert.Contains("nameLabel: Мазь Вишневского", Screen());
		NoErrors();
	}

	[Fact]
	public void J45_StorageSearchesDuringAnIndexRebuildSeeTheWholeStorage() {
		Start();
		Stored("Нурофен", 1, "Таблетки", 365);
		Reindex();
		// Joins the names that the storage search returns for a query, so one string compares the
		// whole result.
		Func<string, string> v = t => string.Join(",", StorageSearchController.instance.GetVariants(t).Select(i => i.drugName));
		Assert.Equal(new[] { "Нурофен", "Нурофен" }, new[] { v("нуроф"), v("нурофен") });
		// Creates a delegate for the private index build so the test can run it on its own thread.
		EventDelegate createNameIndex = (EventDelegate)typeof(StorageSearchController).GetMethod("createNameIndex", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).CreateDelegate(typeof(EventDelegate), StorageSearchController.instance);
		// Runs 300 rebuilds and queries while each one is still running; both a prefix and the
		// full name must find the stored Нурофен every time, never an empty or partial result.
		for (int k = 0; k < 300; k++) {
			ThreadTask build = new ThreadTask(createNameIndex);
			while (!build.IsDone)
				Assert.Equal(new[] { "Нурофен", "Нурофен" }, new[] { v("нуроф"), v("нурофен") });
		}
	}

	static StorageItem Stored(string name, int drugId, string form, int expiresInDays, int residue = 5) {
		StorageItem si = new StorageItem { drugId = drugId, drugName = name, form = form, residue = residue,
			expirationTime = expiresInDays == 0 ? DateTime.MinValue : DateTime.Today.AddDays(expiresInDays) };
		// Writes the row straight through the connection instead of addOrUpdateStorageItem, so
		// tests call Reindex when the storage search must see the item.
		Saves.instance.conn.Insert(si);
		return si;
	}

	// Rebuilds the storage search index and waits for its thread (two builds at once share the index lists).
	static void Reindex() {
		// The flag is reset first, so the wait below only succeeds once this rebuild has finished
		// and not on a build completed earlier.
		System.Reflection.FieldInfo built = typeof(StorageSearchController).GetField("namesIndexBuilt", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		built.SetValue(StorageSearchController.instance, false);
		StorageSearchController.instance.recreateIndex();
		// Waits at most 5000 ms for the build thread to set the flag again.
		Assert.True(System.Threading.SpinWait.SpinUntil(() => (bool)built.GetValue(StorageSearchController.instance), 5000));
	}

	List<string> StorageRows() {
		// Row names of the visible storage list from top to bottom, ordered by descending anchored
		// y.
		return Host.FindAll<StorageListCell>().Where(c => c.gameObject.activeInHierarchy).OrderByDescending(c => c.rt.anchoredPosition.y).Select(c => c.nameLabel.text).ToList();
	}

	[Fact]
	public void J46_StoredDrugIsChangedThenRemoved() {
		Start();
		StorageItem si = Stored("Нурофен", 1, "Таблетки", 365, 10);
		// Sends the item to the server, and the one-second wait lets it arrive before the change
		// and removal are checked there.
		si.serverUpdate();
		app.Run("wait 1");
		Reindex();
		app.Run("tap MainMenu.favoritsClicked", "tap StorageListCell.clicked");
		Assert.Contains("titleLabel: НУРОФЕН", Screen());
		app.Run("tap StorageActions.changeClicked");
		Assert.Equal(("StorageItemWin", "10 шт."), (Top(), Row("Recidue")));
		Edit("Recidue");
		// Two backspaces clear "10", and then 3 is typed, so the residue becomes 3.
		Keys("<<3");
		app.Run("tap StorageItemWin.addClicked");
		// For an existing item the prompt's button reads "Сохранить" instead of offering to quit.
		Assert.Contains("quitLabel: Сохранить", Screen());
		app.Run("tap TwoBtnPopUp.quitClicked");
		StorageItem changed = Assert.Single(Saves.getStorageItems());
		Assert.Equal((si.id, 3), (changed.id, changed.residue));
		Assert.Contains("residueLabel: Остаток: 3 шт.", Screen());
		// Changing an item must update the server row rather than add a second one.
		Assert.Single(app.state.StorageItems);
		app.Run("tap StorageListCell.clicked", "tap StorageActions.removeClicked");
		Assert.Empty(Saves.getStorageItems());
		Assert.Empty(app.state.StorageItems);
		// Removing the item also removes its usage tips, matched by item_id.
		Assert.DoesNotContain(Saves.getUserExpNotifys(), t => t.item_id == si.id);
		// The search index is rebuilt after the removal, so the search is repeated for up to 5000
		// ms until it no longer finds the item.
		Assert.True(System.Threading.SpinWait.SpinUntil(() => { Search("Нурофен"); return StorageRows().Count == 0; }, 5000));
		Search("");
		Assert.Empty(StorageRows());
		Assert.Contains("noDrugsInFavorites: В аптечке пока нет препаратов", Screen());
		NoErrors();
	}

	[Fact]
	public void StorageRowShowsItsOwnExpiryPriceAndResidue() {
		Start();
		StorageItem si = Stored("Нурофен", 1, "Таблетки", 365, 7);
		si.cost = 250;
		Saves.instance.conn.Update(si);
		app.Run("tap MainMenu.favoritsClicked");
		// The expiry date is shown in yy.MM.dd form.
		Assert.Contains("bestBeforeLabel: Годен до " + si.expirationTime.ToString("yy.MM.dd"), Screen());
		Assert.Contains("purchaseLabel: Цена: 250.00р", Screen());
		Assert.Contains("residueLabel: Остаток: 7 шт.", Screen());
	}

	[Fact]
	public void J47_StorageIsSearchedFilteredAndSortedByExpiry() {
		Start();
		Stored("Нурофен", 1, "Таблетки", 365);
		Stored("Парацетамол", 3, "Таблетки", -10);
		Stored("Феназепам", 5, "Таблетки", 700);
		Stored("Нурофен", 1, "Сироп", 90);
		Stored("Травяной сбор", 0, "Сбор", 0);
		Reindex();
		app.Run("tap MainMenu.favoritsClicked");
		// With no search or filter, every one of the five items is listed, including the one
		// without an expiry date.
		Assert.Equal(5, StorageRows().Count);
		Search("Нурофен");
		Assert.Equal(new[] { "Нурофен", "Нурофен" }, StorageRows());
		Search("");
		app.Run("tap Favorites.filterClicked");
		StorageFilter f = app.Top<StorageFilter>();
		// The first three form labels hold the stored forms; Таблетки is compared first and the
		// other two in their given order.
		Assert.Equal(new[] { "Таблетки", "Сироп", "Сбор" }, f.formsLabel.Take(3).Select(t => t.text).OrderBy(x => x != "Таблетки"));
		Tap(f.onlyForRecipePoint, "click");
		Tap(f.formPoint[Array.FindIndex(f.formsLabel, t => t.text == "Сироп")], "click");
		app.Run("tap StorageFilter.applyFilterClicked");
		// After the filter change and apply, syrup Нурофен and Феназепам are no longer listed; the
		// names are sorted before comparing because the list order is checked after sorting.
		Assert.Equal(new[] { "Нурофен", "Парацетамол", "Травяной сбор" }, StorageRows().OrderBy(n => n));
		app.Run("tap Favorites.sortClicked");
		// Popup variant 2 is the sort by expiry date.
		Tap(app.Top<StorageSortPopup>().variantIems[2], "click");
		Assert.Equal(new[] { "Нурофен", "Парацетамол", "Травяной сбор" }, StorageRows());
		Favorites fw = app.Top<Favorites>();
		Assert.True(fw.expiredLabel.gameObject.activeSelf);
		// Rows are 110 units apart, so the expired divider sits at -110, just after the one row
		// that has not expired.
		Assert.Equal(-110f, fw.expiredLabel.rectTransform.anchoredPosition.y);
		NoErrors();
	}

	[Fact]
	public void J48_ReceiptIsPhotographedStoredAndViewed() {
		Start();
		StorageItem si = Stored("Нурофен", 1, "Таблетки", 365);
		app.Run("tap MainMenu.favoritsClicked", "tap StorageListCell.clicked", "tap StorageActions.changeClicked");
		Edit("Reciept");
		// Without a purchase date the receipt editor refuses with a message; the three-second
		// waits let such messages go before the next step.
		Assert.Contains("textLabel: Сначала укажите название препарата и дату покупки.", Screen());
		app.Run("wait 3");
		Edit("PurchaseDate");
		// Drags the day wheel back to the first of the month; on the 17th that is a drag of 1 - 17
		// = -16 items.
		Drag(app.Top<DatePickerPopup>().dayPicker, 1 - DateTime.Today.Day);
		app.Run("tap DatePickerPopup.save");
		try {
			// Camera permission is refused only for this step and then restored in finally, so a
			// failed assertion cannot leave it refused for the rest of the test.
			UniAndroidPermission.granted = false;
			Edit("Reciept");
			Assert.Contains("textLabel: Разрешите приложению доступ к камере в настройках телефона.", Screen());
		} finally {
			UniAndroidPermission.granted = true;
		}
		app.Run("wait 3");
		Edit("Reciept");
		Assert.Equal("PhotoWin", Top());
		app.Run("tap PhotoWin.photoClicked", "tap StorageItemWin.addClicked", "tap TwoBtnPopUp.quitClicked");
		// The receipt photo is named after the drug and the purchase date, here the first of the
		// current month.
		string name = "Нурофен_" + DateTime.Today.ToString("yy-MM-01") + ".png";
		Assert.Equal(name, Saves.getStorageItems().Single().recieptName);
		Assert.True(File.Exists(Path.Combine(app.dataDir, "recipts", name)));
		app.Run("tap StorageListCell.clicked", "tap StorageActions.changeClicked");
		Edit("Reciept");
		Assert.Equal("ViewPhoto", Top());
		// Opening the receipt again shows the saved 640 × 480 photo.
		Assert.Equal((640f, 480f), (app.Top<ViewPhoto>().photoImg.sprite.rect.width, app.Top<ViewPhoto>().photoImg.sprite.rect.height));
		NoErrors();
	}

	[Fact]
	public void J49_UnpaidPurchaseStoresNothingAPaidOneIsTheSubscription() {
		Start();
		// These A/B settings choose the three-day free offer at tier 1, as the popup's free-length
		// label shows.
		Saves.ABConfig1 = "AB_subscriptio_free_3days";
		Saves.ABConfig2 = "AB_subscriptio_tier1";
		SubscriptionPopup.push(null, "Полный доступ");
		app.Run("frames 1");
		Assert.Contains("freeLength: 3 дня", Screen());
		Assert.Contains("info: Полный доступ", Screen());
		// Without internet the buy button does nothing and the popup stays on top.
		Application.internetReachability = NetworkReachability.NotReachable;
		app.Run("tap SubscriptionPopup.buyClicked");
		Assert.Equal("SubscriptionPopup", Top());
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		// An unpaid purchase closes the popup, stores nothing and leaves no loader showing.
		app.Run("tap SubscriptionPopup.buyClicked");
		Assert.Equal("SearchPage", Top());
		Assert.Empty(Saves.getBoughtItems());
		Assert.DoesNotContain(Host.FindAll<Loader>(), l => l.gameObject.activeInHierarchy);
		// From here the store is expected to answer that the purchase is paid.
		UnityEngine.Purchasing.StandardPurchasingModule.answerPaidForTests = true;
		SubscriptionPopup.push(null, "Полный доступ");
		app.Run("frames 1", "tap SubscriptionPopup.buyClicked");
		Assert.Equal("SearchPage", Top());
		BoughtItem bi = Assert.Single(Saves.getBoughtItems());
		Assert.Equal(("com.ixsavik.belbetra.inapp_subs_3days_free_tier1", true), (bi.inapp_id, bi.testPeriod));
		// The subscription's end time is expected about a hundred years ahead.
		Assert.InRange(bi.endTime, DateTime.UtcNow.AddYears(99), DateTime.UtcNow.AddYears(101));
		Assert.Equal(bi.transactionId, Saves.getCurrentSubscription().transactionId);
		// The successful purchase is also reported to the server as an event.
		Assert.Contains(app.state.Events, e => ((string)e["data"]).StartsWith("ShopWin::realBuyItem success"));
		NoErrors();
	}

	[Fact]
	public void J50_RestoreEndsAndRevalidationAsksTheServer() {
		Start();
		// The same transaction added twice and then a second one give the return codes 0, 1 and 2,
		// yet only one bought item is listed afterwards.
		Assert.Equal(0, Saves.addShopItem("com.ixsavik.belbetra.inapp_subs_1week_free_tier2", "GPA.1", "token", DateTime.UtcNow, DateTime.UtcNow.AddDays(7), true));
		Assert.Equal(1, Saves.addShopItem("com.ixsavik.belbetra.inapp_subs_1week_free_tier2", "GPA.1", "token", DateTime.UtcNow, DateTime.UtcNow.AddDays(7), true));
		Assert.Equal(2, Saves.addShopItem("com.other.inapp", "GPA.2", "token", DateTime.UtcNow, DateTime.UtcNow.AddDays(7), true));
		bool ended = false;
		// The end callback has to have run by the time RestorePurchases returns, since the
		// assertion follows it directly.
		Store.instance.RestorePurchases(b => { }, () => { }, () => ended = true);
		Assert.True(ended);
		Store.instance.checkSubscriptions();
		// Checking the subscriptions asks the server's validation page; the error it returns is
		// reported as an event and must not cancel the subscription.
		app.Run("frames 5");
		Assert.Contains(app.state.Requests, r => r.Path == "/eng_validation_service.php");
		Assert.Contains(app.state.Events, e => ((string)e["data"]).StartsWith("addResultOfValidationAndroid::purchase_validation_error"));
		BoughtItem bi = Assert.Single(Saves.getBoughtItems());
		Assert.False(bi.cansled);
		NoErrors();
	}

	VideoWin PlayVideo() {
		// Pushes the video window and starts the video; the frame lets it show before the test
		// interacts.
		VideoWin v = WinManager.instance.PushWin(WinType.WinTypeVideoWin).GetComponent<VideoWin>().PlayVideo();
		app.Run("frames 1");
		return v;
	}

	[Fact]
	public void J51_PromoVideoOpensTheAdvertiserFromTheVideoAndFromItsEnd() {
		Start();
		PlayVideo();
		app.Run("tap VideoWin.bannerClicked");
		Assert.Equal("SearchPage", Top());
		Assert.Single(Host.openedUrls, u => u.StartsWith("http://www.advertised-product.example/"));
		// Stopping the video ends it, and after one frame the end popup is shown; its button opens
		// the advertiser a second time.
		PlayVideo().videoPlayer.Stop();
		app.Run("frames 1");
		Assert.Equal("VideoEndsPopup", Top());
		app.Run("tap VideoEndsPopup.btnClicked");
		Assert.Equal("SearchPage", Top());
		Assert.Equal(2, Host.openedUrls.Count(u => u.StartsWith("http://www.advertised-product.example/")));
		NoErrors();
	}

	string Stack() {
		// The first line of the screen dump lists the window stack from bottom to top, with "*"
		// marking the top window.
		return Screen().Split('\n')[0];
	}

	[Fact]
	public void J53_MainMenuTabsBackButtonAndTheBackKey() {
		Start();
		// A second tap on the open tab adds no window, and each other tab is stacked once.
		app.Run("tap MainMenu.remindersClicked", "tap MainMenu.remindersClicked", "tap MainMenu.favoritsClicked", "tap MainMenu.profileClicked", "tap MainMenu.mailBoxClicked");
		Assert.Equal("windows: SearchPage Reminders Favorites Profiles MailBox*", Stack());
		app.Run("tap TitleBar.backBtnClicked");
		Assert.Equal("windows: SearchPage Reminders Favorites Profiles*", Stack());
		// The search tab clears the stack back to SearchPage.
		app.Run("tap MainMenu.searchClicked");
		Assert.Equal("windows: SearchPage*", Stack());
		// The back key pops Reminders; on SearchPage it asks whether to leave, its other button
		// keeps the app open, and its quit button requests the quit.
		app.Run("tap MainMenu.remindersClicked", "tap WinManager.esqapeClicked");
		Assert.Equal("windows: SearchPage*", Stack());
		app.Run("tap WinManager.esqapeClicked");
		Assert.Contains("infoLabel: Выйти из приложения?", Screen());
		app.Run("tap TwoBtnPopUp.btnClicked");
		Assert.Equal("windows: SearchPage*", Stack());
		Assert.False(Host.quitRequested);
		app.Run("tap WinManager.esqapeClicked", "tap TwoBtnPopUp.quitClicked");
		Assert.True(Host.quitRequested);
		NoErrors();
	}

	[Fact]
	public void J54_TextsComeFromTheLocalisationDatabaseWhichIsRecopiedForANewVersion() {
		Start();
		// The language is also reported to the server with the user.
		Assert.Equal("ru", (string)app.state.Users[1]["language"]);
		app.Run("tap MainMenu.remindersClicked");
		Assert.Contains("title: НАПОМИНАНИЯ", Screen());
		Assert.Contains("remindersInfoLabel: Добавьте напоминание, чтобы не пропускать приём лекарств.", Screen());
		// Edits a text in the localisation database; a restart keeps the edit while the stored
		// version still matches.
		Localization.instance.conn.Execute("UPDATE TextsStringTable SET value=? WHERE key=?", "Приём лекарств", "str_reminders");
		app.Restart();
		app.Run("tap MainMenu.remindersClicked");
		Assert.Contains("title: ПРИЁМ ЛЕКАРСТВ", Screen());
		// Lowering the stored localisation version makes the next start copy the database again,
		// so the edited text is replaced by the shipped one.
		Saves.dbLocalizeVersion = "0.9";
		app.Restart();
		app.Run("tap MainMenu.remindersClicked");
		Assert.Contains("title: НАПОМИНАНИЯ", Screen());
	}

	[Fact]
	public void J55_VariantKeyboardAndWheelPopupsStepThroughTheFields() {
		Start();
		app.Run("tap MainMenu.favoritsClicked", "tap Favorites.addClicked", "tap AddDrugToStorage.manualClicked");
		Search("Нурофен");
		app.Run("tap SearchListCell.clicked");
		Edit("Form");
		Assert.Equal(new[] { "Таблетки", "Сироп" }, Host.FindAll<VariantIem>().Where(v => v.gameObject.activeInHierarchy).Select(v => v.text.text));
		// The variants popup and keyboard step through the form's nine fields; Form is field 2.
		Assert.Contains("nextLabel: 2/9", Screen());
		Tap(Host.FindAll<VariantIem>().Last(v => v.gameObject.activeInHierarchy && v.text.text == "Сироп"), "click");
		app.Run("tap VariantsPopup.nextBtnClicked");
		Assert.Equal(("Сироп", "KeyboardPopup"), (Row("Form"), Top()));
		Assert.Contains("nextLabel: 3/9", Screen());
		Assert.Contains("prevLabel: 1/9", Screen());
		// Six backspaces clear the field, and of the 60 ones typed only 50 are kept.
		Keys("<<<<<<" + new string('1', 60), false);
		Assert.Equal(50, app.Top<KeyboardPopup>().text.text.Length);
		// One more backspace leaves 49 ones, which the prev button saves into Dosage before going
		// back to Form.
		Keys("<", false);
		app.Run("tap KeyboardPopup.prevBtnClicked");
		Assert.Equal((new string('1', 49), "VariantsPopup"), (Row("Dosage"), Top()));
		app.Run("tap VariantsPopup.save");
		// The asserted Form is still Таблетки after the popup is saved.
		Assert.Equal(("Таблетки", "StorageItemWin"), (Row("Form"), Top()));
		app.Run("tap MainMenu.remindersClicked", "tap Reminders.addReminderClicked", "tap ReminderEdit.countInDayMoreClicked");
		// Dragging the wheel by two items from the first variant chooses three doses a day, which
		// shows three time labels.
		Drag(app.Top<PickerVariantsPopup>().variantPicker, 2);
		app.Run("tap PickerVariantsPopup.okClicked");
		ReminderEdit re = app.Top<ReminderEdit>();
		Assert.Equal("3 раза", re.countInDayBtns.getActiveBtnLabel());
		Assert.True(re.time1Label.gameObject.activeSelf && re.time2Label.gameObject.activeSelf && re.time3Label.gameObject.activeSelf);
		app.Run("tap ReminderEdit.countInDayMoreClicked");
		PickerView wheel = app.Top<PickerVariantsPopup>().variantPicker;
		Drag(wheel, -1);
		app.Run("frames 30");
		Drag(wheel, 3);
		// The assertions expect index 2 after these two drags, with the 30 frames between them
		// letting the wheel settle.
		Assert.Equal(2, wheel.currentItem);
		app.Run("frames 30");
		Drag(wheel, -4);
		app.Run("tap PickerVariantsPopup.okClicked");
		// Dragging back by four items is expected to end on the first variant, once a day.
		Assert.Equal("1 раз", re.countInDayBtns.getActiveBtnLabel());
		NoErrors();
	}

	[Fact]
	public void J56_LoaderAppearsAFrameLaterOnceAndIsPulled() {
		Start();
		// Two pushes in the same frame show a single loader, and only one frame later.
		Loader.Push();
		Loader.Push();
		Assert.Equal("SearchPage", Top());
		app.Run("frames 1");
		Assert.Equal("windows: SearchPage Loader*", Stack());
		// One pull removes the loader within a frame.
		Loader.Pull();
		app.Run("frames 1");
		Assert.Equal("windows: SearchPage*", Stack());
		NoErrors();
	}

	[Fact]
	public void J58_EventsGoToTheAnalyticsSdksAndTheOwnServer() {
		Start();
		// Adding an item is expected to send an analytics event; the frame lets it be logged.
		Saves.addOrUpdateStorageItem(new StorageItem { drugId = 1, drugName = "Нурофен" });
		app.Run("frames 1");
		string ev = Lines().Single(l => l.StartsWith("AppMetrica::ReportEvent drug_added_to_storage "));
		// The event payload is the JSON after the first brace of the log line; MiniJSON returns
		// whole numbers as long, hence 30L and 1L.
		Dictionary<string, object> sent = (Dictionary<string, object>)MiniJSON.Json.Deserialize(ev.Substring(ev.IndexOf('{')));
		Assert.Equal(("Нурофен", 30L, 1L, Saves.appUserId), (sent["drug_name"], sent["age"], sent["sessionNumber"], sent["userId"]));
		Assert.True(sent.ContainsKey("gender"));
		Assert.Contains(Lines(), l => l.StartsWith("Amplitude::logEvent drug_added_to_storage "));
		Assert.Contains(Lines(), l => l.StartsWith("GoogleAnalyticsV4::LogEvent drug_added_to_storage drug_added_to_storage "));
		Assert.DoesNotContain(Lines(), l => l.StartsWith("FirebaseAnalytics::"));
		Dictionary<string, object> args = new Dictionary<string, object> { { "x", 1 } };
		// sendEvent adds the common keys to the caller's dictionary itself, so the keys are read
		// back from args.
		Analitycs.sendEvent("test", args);
		Assert.Equal(new[] { "age", "gender", "regionName", "sessionNumber", "userId", "x" }, args.Keys.OrderBy(k => k, StringComparer.Ordinal));
		int number = Saves.getEventNumber();
		// Each event sent to the own server carries the current event number, and the number then
		// goes up by one.
		Analitycs.sendEventToOurServer("проверка");
		app.Run("frames 1");
		System.Text.Json.Nodes.JsonObject own = app.state.Events.Last();
		Assert.Equal(("проверка", number), ((string)own["data"], (int)own["event_number"]));
		Assert.Equal(number + 1, Saves.getEventNumber());
		app.Run("pause");
		Assert.Contains("AppMetrica::PauseSession", Lines());
		app.Run("focus");
		Assert.Contains("AppMetrica::ResumeSession", Lines());
		Assert.Contains("Amplitude::appendUserProperty current_profile_name Anna", Lines());
		NoErrors();
	}

	[Fact]
	public void J59_LogBuildDumpsTheScheduledPushesAndMarksTheMenu() {
		Start();
		NewReminder("Нурофен", 2);
		Logger.isLogBuild = true;
		// In a log build the menu shows the debug mark and pausing writes pushes.txt, one line per
		// scheduled notification.
		app.Run("push event_type=none", "pause");
		Assert.Equal(" Debug!", MainMenu.instance.warningLabel.text);
		string[] dump = File.ReadAllLines(Path.Combine(app.dataDir, "pushes.txt"));
		Assert.Equal(UTNotifications.Manager.Instance.scheduled.Count, dump.Length);
		Assert.Contains(dump, l => l.EndsWith(" || Нурофен (1/4 шт.) "));
		NoErrors();
	}

	[Fact]
	public void ReminderScheduleRule_TimesDaysRepeatsAndPastTimes() {
		Start(profile: false);
		DateTime today = DateTime.Today;
		Func<Action<Reminder>, List<DateTime>> schedule = set => {
			// Times are 0, 1 and 2 minutes after midnight, so every expected time is a day offset
			// plus a few minutes.
			Reminder r = new Reminder { time_1 = 0, time_2 = 1, time_3 = 2 };
			set(r);
			r.CreateSchadule();
			// The notification count divided by (notyfRepeate+1) must equal numberOfReceptions for
			// every case below.
			Assert.Equal(r.notyfications.Count / (r.notyfRepeate + 1), r.numberOfReceptions);
			return r.notyfications.Select(n => n.notifTime).OrderBy(t => t).ToList();
		};
		// Schedules begin the next day: 3 days give day 1, 2 and 3 at time_1.
		Assert.Equal(new[] { 1, 2, 3 }.Select(d => today.AddDays(d)), schedule(r => r.days_length = 3));
		// notyfRepeate 2 adds two repeats 15 minutes apart, at +0, +15 and +30.
		Assert.Equal(new[] { 1, 2 }.SelectMany(d => new[] { 0, 15, 30 }.Select(m => today.AddDays(d).AddMinutes(m))),
			schedule(r => { r.days_length = 2; r.notyfRepeate = 2; }));
		// Every other day over 6 days gives days 2, 4 and 6.
		Assert.Equal(new[] { 2, 4, 6 }.Select(d => today.AddDays(d)), schedule(r => { r.days_length = 6; r.periodical = "every_other_day"; }));
		// Two doses in the morning_evening setting use time_1 and time_3, at minutes 0 and 2.
		Assert.Equal(new[] { 1, 2 }.SelectMany(d => new[] { 0, 2 }.Select(m => today.AddDays(d).AddMinutes(m))),
			schedule(r => { r.days_length = 2; r.dose_per_day = 2; r.time_config = "morning_evening"; }));
		// Three doses a day use all three times.
		Assert.Equal(new[] { 0, 1, 2 }.Select(m => today.AddDays(1).AddMinutes(m)), schedule(r => { r.days_length = 1; r.dose_per_day = 3; }));
		Reminder over = new Reminder { createTime = DateTime.Now.AddDays(-10), days_length = 5 };
		// A reminder whose length has already passed schedules nothing and is set inactive.
		over.CreateSchadule();
		Assert.Equal((0, 0, false), (over.notyfications.Count, over.numberOfReceptions, over.active));
	}

	[Fact]
	public void StorageSortRule_SortTypesInPopupOrderAndTheExpiredDivider() {
		Start();
		Stored("Ибупрофен", 2, "Таблетки", 365);
		Stored("Парацетамол", 3, "Таблетки", -10);
		Stored("Феназепам", 5, "Таблетки", 700);
		Stored("Травяной сбор", 0, "Сбор", 0);
		app.Run("tap MainMenu.favoritsClicked");
		Favorites fw = app.Top<Favorites>();
		// The default order is expected to put Травяной сбор first, and no expired divider is
		// shown.
		Assert.Equal(new[] { "Травяной сбор", "Парацетамол", "Ибупрофен", "Феназепам" }, StorageRows());
		Assert.False(fw.expiredLabel.gameObject.activeSelf);
		Func<int, List<string>> sortBy = n => {
			app.Run("tap Favorites.sortClicked");
			StorageSortPopup sp = app.Top<StorageSortPopup>();
			Assert.Equal(new[] { "По категории, от А до Я", "По симптому, от А до Я", "По сроку годности" }, sp.variantIems.Select(v => v.text.text));
			Tap(sp.variantIems[n], "click");
			return StorageRows();
		};
		List<string> bySymptom = sortBy(1);
		// The first two rows by symptom may come in either order, so they are sorted before
		// comparing.
		Assert.Equal(new[] { "Травяной сбор", "Феназепам" }, bySymptom.Take(2).OrderBy(x => x));
		Assert.Equal(new[] { "Ибупрофен", "Парацетамол" }, bySymptom.Skip(2));
		Assert.Equal(new[] { "Феназепам", "Ибупрофен", "Парацетамол", "Травяной сбор" }, sortBy(2));
		Assert.True(fw.expiredLabel.gameObject.activeSelf);
		// Sorted by expiry, rows sit 110 units apart with a 40-unit gap for the divider: 0 and
		// -110, then the divider at -220, then -260 and -370.
		Assert.Equal(-220f, fw.expiredLabel.rectTransform.anchoredPosition.y);
		Assert.Equal(new[] { 0f, -110f, -260f, -370f }, Host.FindAll<StorageListCell>().Where(c => c.gameObject.activeInHierarchy).Select(c => c.rt.anchoredPosition.y).OrderByDescending(y => y));
		NoErrors();
	}

	[Fact]
	public void BadInputRule_NoDrugNoNameAndUnknownBarcodeWarn() {
		Start();
		// A search that is only submitted, with no drug chosen, cannot be saved.
		app.Run("tap MainMenu.remindersClicked", "tap Reminders.addReminderClicked", "type TitleBar.inputField Ну", "tap TitleBar.OnSubmit", "tap ReminderEdit.saveClicked");
		Assert.Contains("textLabel: Добавьте название препарата.", Screen());
		Assert.Empty(Saves.getReminders());
		app.Run("tap MainMenu.favoritsClicked", "tap Favorites.addClicked", "tap AddDrugToStorage.manualClicked", "tap StorageItemWin.addClicked");
		Assert.Contains("textLabel: Укажите название препарата.", Screen());
		app.Run("wait 3", "tap StorageItemWin.barCodeClicked", "scan 4600000000999");
		Assert.Contains("textLabel: Препарат с таким штрихкодом не найден.", Screen());
		// An unreadable QR code and codes that are not full receipts leave the form open and store
		// nothing.
		app.Run("wait 3", "tap StorageItemWin.qrCodeClicked", "scan hello");
		Assert.Equal("StorageItemWin", Top());
		foreach (string code in new[] { "tablet", "sale", "fn=1&" })
			app.Run("tap StorageItemWin.qrCodeClicked", "scan " + code);
		Assert.Equal("StorageItemWin", Top());
		Assert.Empty(Saves.getStorageItems());
		NoErrors();
	}
}
