/*
 * Runs the search journeys against a TestApp that already has a profile, asserting on the text
 * dump that the "screen" command returns and on the saved history. The helpers compose Player
 * commands: search types text and fires TextChanged, open taps the drug suggestion, and labels
 * pulls one label's values out of the dump. Some tests edit the app's SQLite file first, or call
 * DatabaseController, SpellCheckerOnlyTree and LawController directly.
 * UniAndroidPermission.granted is static, so the test that clears it sets it back.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Belbetra;
using UnityEngine;
using Xunit;

public class SearchTests
{
	/// <summary>
	/// Creating the profile first gets past the profile editor that a first start opens, so each
	/// test begins on the search page.
	/// </summary>
	static TestApp started(string seed = null) {
		TestApp app = new TestApp(seed: seed);
		app.CreateProfile();
		return app;
	}

	// The values of one label on the screen, colour tags stripped.
	static string[] labels(string screen, string name) {
		// The value starts after two spaces, the name and ": ", hence name.Length + 4. For
		// example, "  title: <b>НУРОФЕН</b>" yields "НУРОФЕН". A label absent from the dump gives
		// an empty array.
		return screen.Split('\n').Where(l => l.StartsWith("  " + name + ": ")).Select(l => Regex.Replace(l.Substring(name.Length + 4), "<[^>]+>", "")).ToArray();
	}

	/// <summary>
	/// The first dump line lists the open windows, as in "windows: SearchPage DrugInfoWin*", with
	/// the starred one last.
	/// </summary>
	static string top(TestApp app) {
		return app.Run("screen").Split('\n')[0];
	}

	// Taps the active T the predicate picks, through the Player.
	static string tap<T>(TestApp app, Func<T, bool> pick, string method = "clicked") where T : Component {
		// The index is counted among active instances only, in FindAll order, and sent as
		// T#i.method. If nothing matches, FindIndex gives -1 and that index is sent as it is.
		int i = Host.FindAll<T>().Where(c => c.gameObject.activeInHierarchy).ToList().FindIndex(c => pick(c));
		return app.Run("tap " + typeof(T).Name + "#" + i + "." + method);
	}

	static string search(TestApp app, string text) {
		// The text is typed, then TextChanged is tapped so that the suggestions for it are in the
		// dump taken afterwards.
		return app.Run("type TitleBar.inputField " + text, "tap TitleBar.TextChanged", "screen");
	}

	static string open(TestApp app, string drug) {
		search(app, drug);
		// Picks the row tagged as a drug, so that a substance or category with the same name is
		// not opened instead.
		tap<SearchListCell>(app, c => c.infoLabel.text == "Лекарство");
		return app.Run("screen");
	}

	[Fact]
	public void J3_TypedTextWithATypoSuggestsTheDrugAndUnderThreeLettersClearsTheList() {
		using (TestApp app = started()) {
			string s = search(app, "Нурафен");
			// The misspelt query gets the correctly spelt drug as its first row. Two letters leave
			// no suggestion rows at all.
			Assert.Equal("Нурофен", labels(s, "titleLabel")[0]);
			Assert.Equal("Лекарство", labels(s, "infoLabel")[0]);
			Assert.Empty(labels(search(app, "Ну"), "titleLabel"));
		}
	}

	[Fact]
	public void J4_SubmitOpensTheOnlyMatchAndIgnoresSeveral() {
		using (TestApp app = started()) {
			TitleBar bar = app.Top<TitleBar>();
			search(app, "Панадол");
			// With the first query, submit changes nothing: the search page stays on top and the
			// text is kept. The second query opens a list titled with the query in capitals and
			// clears the field.
			app.Run("tap TitleBar.OnSubmit");
			Assert.Equal("windows: SearchPage*", top(app));
			Assert.Equal("Панадол", bar.inputField.text);
			search(app, "Аспирин");
			string s = app.Run("tap TitleBar.OnSubmit", "screen");
			Assert.Equal(new[] { "АСПИРИН" }, labels(s, "title"));
			Assert.Equal("", bar.inputField.text);
		}
	}

	[Fact]
	public void J5_NothingFoundOffersAFullTextSearchOfTheDescriptions() {
		using (TestApp app = started()) {
			// A word that is in no name gives the single nothing-found row. Its button runs a
			// search over the descriptions, and the test waits one step for the results.
			Assert.Equal(new[] { "Ничего не найдено. Попробуйте полный поиск." }, labels(search(app, "снимает"), "nothingFoundTextLabel"));
			string s = app.Run("tap NothingFoundCell.searchBtnClicked", "wait 1", "screen");
			Assert.Equal("СНИМАЕТ", labels(s, "title")[0]);
			Assert.Equal(new[] { "Нурофен снимает боль", "Нурофен снимает боль", "Ибупрофен снимает" }, labels(s, "searchInfoLabel").Take(3).Select(t => t.Trim('.')));
			SearchData sd = Saves.getActiveProfile().historyOfSearches.Last();
			// The full search is stored in history with the raw lower-case query, not the
			// capitalised title.
			Assert.Equal((HystorySearchType.FullSearch, "снимает"), (sd.type, sd.textsStr));
			app.Run("tap WinManager.esqapeClicked");
			search(app, "взрослых");
			s = app.Run("tap NothingFoundCell.searchBtnClicked", "wait 1", "screen");
			// A word found in only one description gives exactly one result line containing it.
			Assert.Contains("для взрослых", Assert.Single(labels(s, "searchInfoLabel")));
		}
	}

	[Fact]
	public void J6_ASuggestionOpensTheCardAndIsStoredInHistory() {
		using (TestApp app = started()) {
			string s = open(app, "Нурофен");
			Assert.Equal("windows: SearchPage DrugInfoWin*", s.Split('\n')[0]);
			Assert.Equal(new[] { "НУРОФЕН" }, labels(s, "title"));
			SearchData sd = Saves.getActiveProfile().historyOfSearches.Single();
			// The drug entry keeps its category. A ByDrug record with the same query also lands in
			// app.state.SearchHistories.
			Assert.Equal((HystorySearchType.ByDrug, "Нурофен", "Обезболивающие"), (sd.type, sd.textsStr, sd.category));
			Assert.Contains(app.state.SearchHistories.Values, h => (string)h["query"] == "Нурофен" && (string)h["type"] == "ByDrug");
		}
	}

	[Fact]
	public void J7_ASubstanceSuggestionListsTheDrugsWithIt() {
		using (TestApp app = started()) {
			search(app, "Ибупрофен");
			tap<SearchListCell>(app, c => c.infoLabel.text == "Вещество");
			string s = app.Run("screen");
			// The substance list shows the drug named after the substance ahead of both НУРОФЕН
			// rows.
			Assert.Equal(new[] { "ИБУПРОФЕН", "НУРОФЕН", "НУРОФЕН" }, labels(s, "nameLabel"));
			Assert.Equal(HystorySearchType.BySubstance, Saves.getActiveProfile().historyOfSearches.Last().type);
		}
	}

	[Fact]
	public void J8_ACategorySuggestionListsItsDrugs() {
		using (TestApp app = started()) {
			search(app, "Обезболивающие");
			// The category's own suggestion is the first row, so index 0 is tapped directly.
			string s = app.Run("tap SearchListCell#0.clicked", "screen");
			Assert.Equal(new[] { "ОБЕЗБОЛИВАЮЩИЕ" }, labels(s, "title"));
			Assert.Equal(new[] { "ИБУПРОФЕН", "НУРОФЕН", "НУРОФЕН" }, labels(s, "nameLabel"));
		}
	}

	[Fact]
	public void J8_AHomeopathyRowIsTallEnoughForItsBadge() {
		using (TestApp app = started()) {
			// The flag is written straight into the app's database file before the search, so the
			// list built afterwards reads it.
			using (SQLite4Unity3d.SQLiteConnection db = new SQLite4Unity3d.SQLiteConnection(Path.Combine(app.dataDir, "belbetraDB.db3"), false))
				db.Execute("UPDATE Drugs SET Homeopathy = 1 WHERE Name = 'Панадол'");
			search(app, "Жаропонижающие");
			app.Run("tap SearchListCell#0.clicked");
			DrugListCell row = Host.FindAll<DrugListCell>().Single(c => c.gameObject.activeInHierarchy && c.nameLabel.text == "ПАНАДОЛ");
			// A row that carries the homeopathy badge is 125 units tall, the same row step that
			// the forms-tab fling test allows.
			Assert.Equal(("Гомеопатия", 125f), (row.lifeNeededLabel.text, row.rt.sizeDelta.y));
		}
	}

	[Fact]
	public void J9_HistoryFromTheLastStartReopensTheDrugAndAGoneDrugClosesAgain() {
		using (TestApp app = started()) {
			open(app, "Нурофен");
			app.Restart();
			// Added after the restart, this entry is newer than the Нурофен one and names a drug
			// that the list then does not open.
			Saves.addSearchForActiveProfile(new SearchData(HystorySearchType.ByDrug, "Кардиомагнил", "", 1));
			UnityEngine.UI.InputField field = app.Top<TitleBar>().inputField;
			field.ActivateInputField();
			// Activating the field with no text shows the history, newest first, after one wait.
			Assert.Equal(new[] { "Кардиомагнил", "Нурофен" }, labels(app.Run("wait 1", "screen"), "titleLabel"));
			tap<SearchListCell>(app, c => c.titleLabel.text == "Нурофен");
			Assert.Equal(new[] { "НУРОФЕН" }, labels(app.Run("screen"), "title"));
			app.Run("tap WinManager.esqapeClicked");
			// Deactivating and then activating again makes the field show the history once more.
			field.DeactivateInputField();
			field.ActivateInputField();
			app.Run("wait 1");
			tap<SearchListCell>(app, c => c.titleLabel.text == "Кардиомагнил");
			// Tapping the entry for the absent drug leaves only the search page open.
			Assert.Equal("windows: SearchPage*", top(app));
		}
	}

	[Fact]
	public void J10_AScannedBarcodeOpensItsDrug() {
		using (TestApp app = started()) {
			// The barcode button opens QRCodeWin, and the scan command feeds it a code.
			Assert.Equal("windows: SearchPage QRCodeWin*", app.Run("tap TitleBar.barCodeBtnClicked", "screen").Split('\n')[0]);
			string s = app.Run("scan 4600000000042", "screen");
			Assert.Equal(new[] { "ПАРАЦЕТАМОЛ" }, labels(s, "title"));
			Assert.Equal(new[] { "Таблетки 500 мг 10 шт." }, labels(s, "factoryFormLabel"));
			// History keeps the drug's name, not the scanned code.
			Assert.Equal("Парацетамол", Saves.getActiveProfile().historyOfSearches.Last().textsStr);
		}
	}

	[Fact]
	public void J10_UnknownBarcodeOrDeniedCameraWarns() {
		using (TestApp app = started()) {
			string s = app.Run("tap TitleBar.barCodeBtnClicked", "scan 4600000009999", "screen");
			Assert.Equal(new[] { "Препарат с таким штрихкодом не найден." }, labels(s, "textLabel"));
			// The wait separates the first warning from the next tap.
			app.Run("wait 3");
			// The flag is static, so it is restored in finally even if the tap throws; the other
			// tests expect camera access.
			UniAndroidPermission.granted = false;
			try {
				s = app.Run("tap TitleBar.barCodeBtnClicked", "screen");
			} finally {
				UniAndroidPermission.granted = true;
			}
			Assert.StartsWith("windows: SearchPage WarningPopup*", s);
			Assert.Equal(new[] { "Разрешите приложению доступ к камере в настройках телефона." }, labels(s, "textLabel"));
		}
	}

	[Fact]
	public void J11_PickedSymptomsListTheDrugsForThem() {
		using (TestApp app = started()) {
			// With nothing picked, goClicked leaves SymptomeSearches on top.
			app.Run("tap SearchPage.symptomeSearchesClicked", "tap SymptomeSearches.goClicked");
			Assert.Equal("windows: SearchPage SymptomeSearches*", top(app));
			tap<SearchVarBtn>(app, b => b.txtLabel.text == "Головная боль");
			// After one pick, the title shows that pick in capitals and only the related symptom
			// is offered, not the base list.
			string s = app.Run("wait 2", "screen");
			Assert.Equal(new[] { "ГОЛОВНАЯ БОЛЬ" }, labels(s, "title"));
			Assert.Equal(new[] { "Температура" }, labels(s, "txtLabel"));
			tap<SearchVarBtn>(app, b => b.txtLabel.text == "Температура");
			s = app.Run("wait 1", "tap SymptomeSearches.goClicked", "screen");
			Assert.Equal(new[] { "ГОЛОВНАЯ БОЛЬ, ТЕМПЕРАТУРА" }, labels(s, "title"));
			// With two symptoms, Нурофен ranks first. The whole list, deduplicated and sorted, has
			// four names.
			Assert.Equal("НУРОФЕН", labels(s, "nameLabel")[0]);
			Assert.Equal(new[] { "ИБУПРОФЕН", "НУРОФЕН", "ПАНАДОЛ", "ПАРАЦЕТАМОЛ" }, labels(s, "nameLabel").Distinct().OrderBy(n => n));
			// Back on the screen, the picks are dropped and the base list shows once, also after a second return.
			Assert.Equal(baseSymptoms.OrderBy(n => n), labels(app.Run("tap WinManager.esqapeClicked", "wait 2", "screen"), "txtLabel").OrderBy(n => n));
			search(app, "Нурофен");
			tap<SearchListCell>(app, c => c.infoLabel.text == "Лекарство");
			Assert.Equal(baseSymptoms.OrderBy(n => n), labels(app.Run("tap WinManager.esqapeClicked", "wait 2", "screen"), "txtLabel").OrderBy(n => n));
		}
	}

	/// <summary>
	/// The symptom buttons shown when nothing is picked. They are compared sorted because their
	/// order is not asserted.
	/// </summary>
	static readonly string[] baseSymptoms = { "Насморк", "Кашель", "Повышенное давление", "Головная боль", "Боль в суставах", "Диарея", "Боль в животе", "Аллергия", "Геморрой", "Изжога" };

	/// <summary>
	/// Calls clicked directly, with no Player step in between, so two calls land before the button
	/// has moved.
	/// </summary>
	static void tapNow(string symptom) {
		Host.FindAll<SearchVarBtn>().First(b => b.gameObject.activeInHierarchy && b.txtLabel.text == symptom).clicked();
	}

	[Fact]
	public void J11_ASymptomTappedAgainOrDroppedWhileItMovesLeavesNoButtonBehind() {
		using (TestApp app = started()) {
			app.Run("tap SearchPage.symptomeSearchesClicked", "wait 2");
			tapNow("Головная боль");
			// A second tap on the same button while it moves must not leave a second copy behind.
			tapNow("Головная боль");
			app.Run("wait 2");
			tapNow("Температура");
			tapNow("Температура");
			string s = app.Run("wait 2", "screen");
			Assert.Equal(new[] { "ГОЛОВНАЯ БОЛЬ" }, labels(s, "title"));
			Assert.Equal(new[] { "Температура" }, labels(s, "txtLabel"));
			// Dropping straight after a tap must still bring back the full base list.
			tapNow("Температура");
			app.Run("tap SymptomeSearches.dropClicked", "wait 2");
			Assert.Equal(baseSymptoms.OrderBy(n => n), labels(app.Run("screen"), "txtLabel").OrderBy(n => n));
		}
	}

	[Fact]
	public void J12_CriticalAndStopSymptomsWarn() {
		using (TestApp app = started()) {
			app.Run("tap SearchPage.symptomeSearchesClicked");
			search(app, "Тошнота");
			// Тошнота on its own raises no warning, so the symptom screen stays on top.
			string s = app.Run("tap SearchListCell#0.clicked", "screen");
			Assert.StartsWith("windows: SearchPage SymptomeSearches*", s);
			app.Run("tap SymptomeSearches.dropClicked", "wait 2");
			tap<SearchVarBtn>(app, b => b.txtLabel.text == "Головная боль");
			search(app, "Тошнота");
			s = app.Run("tap SearchListCell#0.clicked", "screen");
			// Combined with Головная боль it warns. Escape closes the warning, and go still
			// searches both symptoms.
			Assert.StartsWith("Симптом Тошнота вместе с симптомом Головная боль может", labels(s, "textLabel").Single());
			s = app.Run("tap WinManager.esqapeClicked", "tap SymptomeSearches.goClicked", "screen");
			Assert.Equal(new[] { "ГОЛОВНАЯ БОЛЬ, ТОШНОТА" }, labels(s, "title"));
			app.Run("tap WinManager.esqapeClicked", "tap SymptomeSearches.dropClicked", "wait 2");
			search(app, "Потеря сознания");
			s = app.Run("tap SearchListCell#0.clicked", "screen");
			// Потеря сознания warns on its own.
			Assert.StartsWith("Симптом Потеря сознания может", labels(s, "textLabel").Single());
		}
	}

	[Fact]
	public void J13_AnalogsScreenListsAnalogsOfAFixedOrTypedDrug() {
		using (TestApp app = started()) {
			app.Run("tap SearchPage.analogSearchesClicked");
			// The fixed buttons on the analog screen give a list titled with the drug's name.
			tap<SearchVarBtn>(app, b => b.txtLabel.text == "Нурофен");
			string s = app.Run("screen");
			Assert.Equal(new[] { "АНАЛОГИ НУРОФЕН" }, labels(s, "title"));
			Assert.Equal(new[] { "ИБУПРОФЕН" }, labels(s, "nameLabel"));
			app.Run("tap WinManager.esqapeClicked");
			search(app, "Парацетамол");
			// A typed drug goes through its suggestion row and lists its analogs.
			tap<SearchListCell>(app, c => c.infoLabel.text == "Лекарство");
			Assert.Equal(new[] { "ПАНАДОЛ" }, labels(app.Run("screen"), "nameLabel"));
			app.Run("tap WinManager.esqapeClicked");
			tap<SearchVarBtn>(app, b => b.txtLabel.text == "Бепантен");
			s = app.Run("screen");
			// A drug without analogs gets the nothing-found row instead of names.
			Assert.Empty(labels(s, "nameLabel"));
			Assert.Single(labels(s, "nothingFoundTextLabel"));
		}
	}

	[Fact]
	public void J14_TheCardListsAnalogsBySubstanceAndBySymptomsUnderItself() {
		using (TestApp app = started()) {
			open(app, "Нурофен");
			string s = app.Run("tap DrugInfoWin.analogSubstClicked", "screen");
			// In the substance list, the card's own drug heads the list.
			Assert.Equal(new[] { "НУРОФЕН", "ИБУПРОФЕН" }, labels(s, "nameLabel"));
			s = app.Run("tap WinManager.esqapeClicked", "tap DrugInfoWin.analogSymptClicked", "screen");
			Assert.Equal("НУРОФЕН", labels(s, "nameLabel")[0]);
			Assert.Equal(new[] { "ИБУПРОФЕН", "ПАНАДОЛ", "ПАРАЦЕТАМОЛ" }, labels(s, "nameLabel").Skip(1).OrderBy(n => n));
			// The query for id 1 returns three entries, the same count as the rows after the
			// first.
			Assert.Equal(3, Belbetra.DatabaseController.instance.getAnalogsForDrugBySymptI(1).Count());
		}
	}

	[Fact]
	public void J15_CategoriesPopularAllAndAnExpandedTreeLeaf() {
		using (TestApp app = started()) {
			string s = app.Run("tap SearchPage.categorySearchesClicked", "screen");
			// The category screen starts on the popular categories. ВСЕ lists every one sorted by
			// name, and a branch expands to show its leaves.
			Assert.Equal(new[] { "Обезболивающие", "Жаропонижающие" }, labels(s, "txtLabel"));
			tap<TherapyScenarioBtn>(app, b => b.btnLabel.text == "ВСЕ");
			Assert.Equal(new[] { "Жаропонижающие", "Обезболивающие", "Успокоительные" }, labels(app.Run("screen"), "txtLabel"));
			tap<SearchVarBtn>(app, b => b.txtLabel.text == "Успокоительные");
			Assert.Contains("Снотворные", labels(app.Run("screen"), "txtLabel"));
			tap<SearchVarBtn>(app, b => b.txtLabel.text == "Снотворные");
			s = app.Run("screen");
			Assert.Equal(new[] { "СНОТВОРНЫЕ" }, labels(s, "title"));
			Assert.Equal(new[] { "ФЕНАЗЕПАМ" }, labels(s, "nameLabel"));
		}
	}

	[Fact]
	public void J16_TheFilterDropsUntickedPropertiesFromTheList() {
		using (TestApp app = started()) {
			search(app, "Обезболивающие");
			string s = app.Run("tap SearchListCell#0.clicked", "tap DrugListWin.filterClicked", "screen");
			// The apply button counts the drugs that pass the filter. Unticking sugar drops it
			// from 3 to 2.
			Assert.Equal(new[] { "Применить (3)" }, labels(s, "searchBtnLabel"));
			app.Top<SearchFilterWin>().sugarPoint.click();
			Assert.Equal(new[] { "Применить (2)" }, labels(app.Run("screen"), "searchBtnLabel"));
			s = app.Run("tap SearchFilterWin.searchBtnClicked", "screen");
			Assert.StartsWith("windows: SearchPage DrugListWin*", s);
			// Only tablets remain in the applied list.
			Assert.Equal(new[] { "ТАБЛЕТКИ", "ТАБЛЕТКИ" }, labels(s, "formLabel"));
		}
	}

	[Fact]
	public void J17_TheCardShowsDescriptionVitalBadgeAndRegionalPrice() {
		using (TestApp app = started()) {
			string s = open(app, "Панадол");
			// Панадол shows the placeholder description, a price of 90 and no vital badge.
			// Ибупрофен has the badge and 59, which the markup test below shows as 59.40.
			Assert.StartsWith("Описание пока не добавлено.", labels(s, "infoLabel")[0]);
			Assert.Equal(new[] { "90" }, labels(s, "costLabel"));
			Assert.Empty(labels(s, "lifeNeededLabel"));
			app.Run("tap WinManager.esqapeClicked");
			s = open(app, "Ибупрофен");
			Assert.Equal(new[] { "Жизненно важный" }, labels(s, "lifeNeededLabel"));
			Assert.Equal(new[] { "59" }, labels(s, "costLabel"));
			Assert.Equal(new[] { "Обезболивающие", "Головная боль", "Ибупрофен" },
				new[] { "categoryValueLabel", "symptomeValueLabel", "substanseValueLabel" }.Select(l => labels(s, l).Single()));
		}
	}

	[Fact]
	public void J18_ThePhotoEnlargesAndShrinksOnlyWhenTheDrugHasOne() {
		using (TestApp app = started()) {
			open(app, "Нурофен");
			DrugInfoWin w = app.Top<DrugInfoWin>();
			Transform parent = w.drugImg.transform.parent;
			// Нурофен has no photo, so tapping the image leaves it under its current parent.
			app.Run("tap DrugInfoWin.ImageClicked", "wait 1");
			Assert.Same(parent, w.drugImg.transform.parent);
			app.Run("tap WinManager.esqapeClicked");
			open(app, "Аспирин");
			w = app.Top<DrugInfoWin>();
			app.Run("tap DrugInfoWin.ImageClicked", "wait 1");
			// Аспирин's photo moves to the enlarged parent with the shadow on. A second tap moves
			// it back and hides the shadow.
			Assert.Same(w.increasedImageParent, w.drugImg.transform.parent);
			Assert.True(w.shadowImg.gameObject.activeSelf);
			app.Run("tap DrugInfoWin.ImageClicked", "wait 1");
			Assert.Same(w.normalImageParent, w.drugImg.transform.parent);
			Assert.False(w.shadowImg.gameObject.activeSelf);
		}
	}

	[Fact]
	public void J19_WarningIconsFollowTheVariantAndExplainThemselves() {
		using (TestApp app = started()) {
			open(app, "Феназепам");
			DrugInfoWin w = app.Top<DrugInfoWin>();
			// Феназепам's variant shows the attention and prescription marks and hides the sugar
			// mark.
			Assert.True(w.impactOnAttentionImg.gameObject.activeSelf);
			Assert.True(w.onlyRecipeRt.gameObject.activeSelf);
			Assert.False(w.sugarImg.gameObject.activeSelf);
			foreach (string[] t in new[] { new[] { "ageClicked", "Препарат можно принимать начиная с указанного возраста." }, new[] { "sugarClicked", "Препарат содержит сахар." },
				new[] { "impactOfAttentionClicked", "Препарат может влиять на внимание и скорость реакции." }, new[] { "alcoholClicked", "Препарат содержит спирт." },
				new[] { "pregnancyClicked", "Препарат противопоказан при беременности." } }) {
				// Each icon tap shows its own popup text, and the wait separates it from the next
				// tap.
				Assert.Equal(new[] { t[1] }, labels(app.Run("tap DrugInfoWin." + t[0], "screen"), "textLabel"));
				app.Run("wait 3");
			}
		}
	}

	[Fact]
	public void J20_TheCardJumpsToItsSubstanceCategoryAndSymptom() {
		using (TestApp app = started()) {
			open(app, "Нурофен");
			// Each jump opens the same screen that a search would: the substance list, the
			// category screen or the symptom screen.
			string s = app.Run("tap DrugInfoWin.substanceBtnClicked", "screen");
			Assert.Equal(new[] { "ИБУПРОФЕН", "НУРОФЕН", "НУРОФЕН" }, labels(s, "nameLabel"));
			s = app.Run("tap WinManager.esqapeClicked", "tap DrugInfoWin.categoryBtnClicked", "screen");
			Assert.Equal(new[] { "Обезболивающие", "Жаропонижающие" }, labels(s, "txtLabel"));
			tap<ListDropDownCell>(app, c => c.txtLabel.text == "Жаропонижающие");
			Assert.Equal(new[] { "ЖАРОПОНИЖАЮЩИЕ" }, labels(app.Run("screen"), "title"));
			// The main menu's search button returns to the search page before the next card is
			// opened.
			app.Run("tap MainMenu.searchClicked");
			open(app, "Ибупрофен");
			s = app.Run("tap DrugInfoWin.symptomeBtnClicked", "wait 1", "screen");
			// The symptom screen opens over the card, already filled with the drug's symptom.
			Assert.StartsWith("windows: SearchPage DrugInfoWin SymptomeSearches*", s);
			Assert.Equal(new[] { "ГОЛОВНАЯ БОЛЬ" }, labels(s, "title"));
		}
	}

	[Fact]
	public void J21_TheFormsTabListsVariantsByPriceAndATapSelectsOne() {
		using (TestApp app = started()) {
			open(app, "Нурофен");
			DrugInfoWin w = app.Top<DrugInfoWin>();
			// The tab button is clicked directly, not through the Player.
			w.factoryTabBtn.clicked();
			string s = app.Run("screen");
			Assert.Equal(new[] { "ТАБЛЕТКИ 200 МГ 10 ШТ.", "СИРОП 100 МЛ 1 ФЛ." }, labels(s, "formLabel"));
			// costLabel starts with the card's own price, as the check after selecting the syrup
			// shows; then come the two rows.
			Assert.Equal(new[] { "120", "120", "150" }, labels(s, "costLabel"));
			// sortCostClicked reverses the order, putting the 150 syrup first.
			Assert.Equal(new[] { "СИРОП 100 МЛ 1 ФЛ.", "ТАБЛЕТКИ 200 МГ 10 ШТ." }, labels(app.Run("tap FormsTab.sortCostClicked", "screen"), "formLabel"));
			tap<DrugListCell>(app, c => c.formLabel.text.StartsWith("СИРОП"));
			s = app.Run("screen");
			Assert.Equal(new[] { "Сироп 100 мл 1 фл." }, labels(s, "factoryFormLabel"));
			Assert.Equal("150", labels(s, "costLabel")[0]);
			// Selecting a variant also switches the card's warning icons to that variant.
			Assert.True(w.sugarImg.gameObject.activeSelf);
		}
	}

	[Fact]
	public void J21_AFlingAlongTheFormsTabFillsTheViewportAtOnce() {
		using (TestApp app = started()) {
			// Forty rows are added to ManufacturerLinks, far more than fit in the viewport.
			using (SQLite4Unity3d.SQLiteConnection conn = new SQLite4Unity3d.SQLiteConnection(DatabaseController.instance.conn.DatabasePath, false))
				for (int i = 0; i < 40; i++)
					conn.Execute("INSERT INTO ManufacturerLinks VALUES (?, 1, 2, 1, 1, 2, '', 0, '', ?, 0, 0, 0, 1, 0, 0, 0, 0, '', 0, ?)", 100 + i, 200 + i, 100 + i);
			open(app, "Нурофен");
			app.Top<DrugInfoWin>().factoryTabBtn.clicked();
			FormsTab tab = app.Top<DrugInfoWin>().formsTab;
			float height = tab.scroll.viewport.rect.height;
			// One scroll event far down, then one back to the top: the rows in view have their cells.
			foreach (float y in new[] { 2000f, 0f }) {
				// Moving the content and then sending one scroll event mimics a fling that skips
				// many rows at once.
				tab.scroll.content.anchoredPosition = new Vector2(0, y);
				app.Run("tap FormsTab.secondTabScrolled 0," + y);
				// Only cells under the content at x 0 that overlap the band from y to y + height
				// are counted. Their tops are measured downwards from the content top.
				float[] tops = Host.FindAll<DrugListCell>().Where(c => c.transform.parent == tab.scroll.content.transform && c.rt.anchoredPosition.x == 0
					&& -c.rt.anchoredPosition.y < y + height && -c.rt.anchoredPosition.y + c.rt.rect.height > y).Select(c => -c.rt.anchoredPosition.y).OrderBy(t => t).ToArray();
				// The view is filled when the first top is at or above the view top (up to 20 at
				// the very top), the last row plus 125 reaches the bottom, and no gap exceeds 125.
				// For example, with y 2000 and height 800, tops 1950 to 2700 pass if each step is
				// at most 125 and 2700 + 125 ≥ 2800. On failure, the message lists the tops.
				Assert.True(tops.Length > 0 && tops[0] <= Math.Max(y, 20) && tops.Last() + 125 >= y + height
					&& tops.Zip(tops.Skip(1), (a, b) => b - a).All(d => d <= 125), y + ": " + string.Join(" ", tops));
			}
		}
	}

	[Fact]
	public void J22_AVitalPriceExplainsItsRegionalMarkupOthersAreAverages() {
		using (TestApp app = started()) {
			open(app, "Ибупрофен");
			string s = app.Run("tap DrugInfoWin.costClicked", "screen");
			// 59.40 = 40.00 × 1.35 × 1.1, the same form that the LawController rows below fit.
			Assert.Equal(new[] { "Надбавка (г.Москва)", "40.00руб.", "35.00%", "59.40руб." },
				new[] { "addCostLabel", "baseCostValueLabel", "addCostValueLabel", "resultCostValueLabel" }.Select(l => labels(s, l).Single()));
			// The popup closes by itself within the wait, leaving the card on top.
			Assert.Equal("windows: SearchPage DrugInfoWin*", app.Run("wait 4", "screen").Split('\n')[0]);
			app.Run("tap WinManager.esqapeClicked");
			open(app, "Нурофен");
			// A non-vital price gets the average-price note instead.
			Assert.Equal(new[] { "Указана средняя цена по аптекам." }, labels(app.Run("tap DrugInfoWin.costClicked", "screen"), "textLabel"));
		}
	}

	[Fact]
	public void J23_TheOfficialDescriptionIsFetchedOnceAndCached() {
		string seed = Path.GetTempFileName();
		// The seed holds a description under key 3 only, and it is the card of Парацетамол that
		// then shows it.
		File.WriteAllText(seed, "{\"descriptions\": {\"3\": \"Официальная инструкция парацетамола.\"}}");
		using (TestApp app = started(seed)) {
			// Counts the recorded requests to this one path.
			Func<int> posts = () => app.state.Requests.Count(r => r.Path == "/belbetra.php");
			open(app, "Нурофен");
			app.Run("tap WinManager.esqapeClicked");
			open(app, "Нурофен");
			// Нурофен has no seeded description, so each opening asks again: two requests, and the
			// card shows the placeholder.
			Assert.Equal(2, posts());
			Assert.StartsWith("Инструкция скоро появится.", labels(app.Run("screen"), "offDescriptionLabel")[0]);
			app.Run("tap WinManager.esqapeClicked");
			open(app, "Парацетамол");
			app.Top<DrugInfoWin>().formTabBtn.clicked();
			Assert.StartsWith("Официальная инструкция парацетамола.", labels(app.Run("screen"), "offDescriptionLabel")[0]);
			app.Restart();
			open(app, "Парацетамол");
			// After the restart, Парацетамол makes no request and the count stays at three, so the
			// fetched text was stored and survives the restart.
			Assert.Equal(3, posts());
			Assert.StartsWith("Официальная инструкция парацетамола.", labels(app.Run("screen"), "offDescriptionLabel")[0]);
		}
	}

	[Fact]
	public void J24_BuyOpensTheStoreLinkOnlyWhenThereIsOne() {
		using (TestApp app = started()) {
			open(app, "Нурофен");
			app.Run("tap DrugInfoWin.buyClicked", "tap WinManager.esqapeClicked");
			// Нурофен has no link, so buy opens nothing; Аспирин's buy opens exactly its one URL.
			Assert.Empty(Host.openedUrls);
			open(app, "Аспирин");
			app.Run("tap DrugInfoWin.buyClicked");
			Assert.Equal(new[] { "https://shop.example/aspirin" }, Host.openedUrls);
		}
	}

	[Fact]
	public void SpellCheckerScoresTyposAlternativeNamesAndTypes() {
		using (TestApp app = started()) {
			Func<string, ItemType, string[]> v = (t, it) => SpellCheckerOnlyTree.instance.GetVariants(t, it, 0.5f).Select(i => i.ItemName + "/" + i.itemType).ToArray();
			// A typo ranks the right drug first, and a Latin spelling finds the Cyrillic name.
			Assert.Equal("Нурофен/ItemTypeDrug", v("нурафен", ItemType.ItemTypeFullSearch)[0]);
			Assert.Equal(new[] { "Парацетамол/ItemTypeDrug", "Парацетамол/ItemTypeSubstance" }, v("парацитамол", ItemType.ItemTypeDrug));
			Assert.Equal(new[] { "Нурофен/ItemTypeDrug" }, v("nurofen", ItemType.ItemTypeFullSearch));
			// When a drug and a substance share a name, the requested type comes first.
			Assert.Equal(new[] { "Ибупрофен/ItemTypeSubstance", "Ибупрофен/ItemTypeDrug" }, v("ибупрофен", ItemType.ItemTypeSubstance));
			Assert.Equal(new[] { "Ибупрофен/ItemTypeDrug", "Ибупрофен/ItemTypeSubstance" }, v("ибупрофен", ItemType.ItemTypeDrug));
			// Two letters, or words of two letters, give no variants.
			Assert.Empty(v("ну", ItemType.ItemTypeFullSearch));
			Assert.Empty(v("ну ой", ItemType.ItemTypeFullSearch));
		}
	}

	[Fact]
	public void SpellCheckerSearchesDuringANameIndexBuildSeeTheWholeIndex() {
		using (TestApp app = started()) {
			Func<string, string> v = t => string.Join(",", SpellCheckerOnlyTree.instance.GetVariants(t, ItemType.ItemTypeFullSearch, 0.5f).Select(i => i.ItemName));
			// Results from the finished index are the reference for the loop below.
			string[] full = { v("нуроф"), v("нурафен") };
			Assert.NotEqual("", full[0]);
			// The private index builder is bound through reflection, so it can be rerun on a
			// worker while searches run on this thread.
			EventDelegate createNameIndex = (EventDelegate)typeof(SpellCheckerOnlyTree).GetMethod("createNameIndex", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).CreateDelegate(typeof(EventDelegate), SpellCheckerOnlyTree.instance);
			// 300 rebuilds give many chances for a search to overlap a build, and every search
			// must still equal the reference.
			for (int k = 0; k < 300; k++) {
				ThreadTask build = new ThreadTask(createNameIndex);
				while (!build.IsDone)
					Assert.Equal(full, new[] { v("нуроф"), v("нурафен") });
			}
		}
	}

	[Theory]
	[InlineData(false, false, 100f, 100f)]
	[InlineData(true, false, 50f, 74.25f)]
	[InlineData(true, false, 50.5f, 72.215f)]
	[InlineData(true, false, 500f, 715f)]
	[InlineData(true, false, 600f, 792f)]
	[InlineData(true, true, 40f, 61.6f)]
	[InlineData(true, true, 600f, 825f)]
	public void LawControllerMarksUpVitalDrugsByBandAndPsychoactivity(bool vital, bool psycho, float cost, float real) {
		// The rows fit cost × (100 + the band's Norm and NormOpt coefficients) / 100 × 1.1, or the
		// Psychoactive pair for psycho drugs. Examples: 50 × 1.35 × 1.1 = 74.25 in band 1; 50.5
		// and 500 × 1.30 × 1.1 in band 2; 600 × 1.20 × 1.1 = 792 in band 3; psycho 40 × 1.40 × 1.1
		// = 61.6. A non-vital drug or a null region keeps its cost.
		RegionCostCoef moscow = new RegionCostCoef { RegionName = "г.Москва", NormCoef1 = 20, PsychoactiveCoef1 = 25, NormCoef2 = 18, PsychoactiveCoef2 = 22,
			NormCoef3 = 12, PsychoactiveCoef3 = 15, NormOptCoef1 = 15, PsychoactiveOptCoef1 = 15, NormOptCoef2 = 12, PsychoactiveOptCoef2 = 13, NormOptCoef3 = 8, PsychoactiveOptCoef3 = 10 };
		// The comparison is to two decimal places, because float arithmetic reaches values such as
		// 72.215 only approximately.
		Assert.Equal(real, LawController.ComputeRealCost(vital, psycho, cost, moscow), 2);
		Assert.Equal(cost, LawController.ComputeRealCost(vital, psycho, cost, null));
	}
}
