/*
 * Runs a symptom search screen where the user picks up to four symptoms and then starts a drug
 * search for them. Picks come from suggestion buttons in a scroll list or from hints shown while
 * typing, and all of them go through addSymptForSearch. That method moves the tapped button into
 * the search area, warns about critical or conflicting symptoms and rebuilds the suggestions from
 * the database for the current picks. choisenSimp holds the picked names in order and drives the
 * title, the placeholder, the layout offsets and the final query. Buttons that leave
 * createdVarBtns or createdChoisenBtns are faded or slid out and returned to PrefabWorkController.
 * startWithSympt only stores a name, and active applies it on the next activation.
 */
using Belbetra;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class SymptomeSearches : SearchBase
{
    /// <summary>
    /// MoveInputField animates the top offset of this view so that it follows the number of picks.
    /// </summary>
    public RectTransform scrollView;

    /// <summary>
    /// Parent of the suggestion buttons; CreateAddVar and CreateBaseVar set its height.
    /// </summary>
    public RectTransform scroll;
    /// <summary>
    /// Bar with the drop and search buttons, slid between y 0 (hidden) and y 60 (shown); its width
    /// sizes those buttons and sets how far pick buttons slide in or out.
    /// </summary>
    public RectTransform btnsBackground;

    public Text choiseSymptFromLabel;
    public Text findLabel;
    public Text dropLabel;

    /// <summary>
    /// Picked names in pick order, at most four; index 0 is the title pick and is the one named in
    /// stop-symptom warnings.
    /// </summary>
    List<string> choisenSimp = new List<string>();
    /// <summary>
    /// Suggestion buttons now in the scroll list; RemoveAllBtns empties it.
    /// </summary>
    List<SearchVarBtn> createdVarBtns = new List<SearchVarBtn>();
    /// <summary>
    /// Pick buttons after the first, in pick order; once settled, the button at index i sits at y
    /// (i+1)*50.
    /// </summary>
    List<SearchVarBtn> createdChoisenBtns= new List<SearchVarBtn>();

    /// <summary>
    /// Pending start symptom; active uses it once and then clears it.
    /// </summary>
    string symptomeForStart = null;

    public RectTransform dropBtn;
    public RectTransform searchBtn;

    public override void Start()
    {
        base.Start();
        titleBar.setTitle(Localization.localize("str_search_by_symptome"));
        titleBar.setSearchTextChanged(TextChanged);

        findLabel.text = Localization.localize("str_find");
        dropLabel.text = Localization.localize("str_drop");

        // Each button gets half the bar width minus 35, so a 600-wide bar gives two 265-wide
        // buttons.
        dropBtn.sizeDelta = new Vector2(btnsBackground.rect.width / 2-35, dropBtn.sizeDelta.y);
        searchBtn.sizeDelta = new Vector2(btnsBackground.rect.width / 2 - 35, searchBtn.sizeDelta.y);
    }

    public override void active()
    {
        base.active();

        MainMenu.instance.activeSearch();

        // Hides the bar at once with no animation, because dropClicked returns without touching it
        // when nothing is picked.
        btnsBackground.anchoredPosition = new Vector2(btnsBackground.anchoredPosition.x, 0);
        // Clears any picks from an earlier visit before adding the start symptom or the base list;
        // it returns at once when nothing is picked, and it shows the base list itself when it
        // clears picks, so the base list is made here only when no suggestion is shown.
        dropClicked();

        // A stored start symptom goes straight in as the first pick, and addSymptForSearch
        // replaces any suggestions with ones for that pick.
        if (symptomeForStart != null)
        {
            addSymptForSearch(symptomeForStart);
        }
        else if (createdVarBtns.Count == 0)
        {
            // A base list left from an earlier visit is kept; otherwise a new one fades in with no
            // extra delay.
            CreateBaseVar(0);
        }

        // Clearing makes the start symptom apply to this activation only.
        symptomeForStart = null;
        setPlaceholder();
    }

    /// <summary>
    /// Запуск с симптомом
    /// </summary>
    /// <param name="s">симптом, который нужно сразу добавить</param>
    public void startWithSympt(string s)
    {
        symptomeForStart = s;
    }

    void setPlaceholder()
    {
        // The title goes back to the default text only when nothing is picked; otherwise it keeps
        // the first pick's name, which addSymptForSearch set.
        if (choisenSimp.Count == 0)
        {
            titleBar.setTitle(Localization.localize("str_search_by_symptome"));
            titleBar.setInputFieldInfo(Localization.localize("str_input_base_symptome_info"));
            titleBar.setSearchPlaceholder(Localization.localize("str_input_base_symptome"));
        }
        else
        {
            titleBar.setInputFieldInfo(Localization.localize("str_input_add_symptome_info"));
            titleBar.setSearchPlaceholder(Localization.localize("str_input_add_symptome"));
        }
    }

    /// <summary>
    /// Анимация добавления нового отобранного симптома
    /// </summary>
    /// <param name="searchVarBtn">Кнопка с симптомом</param>
    /// <param name="s">название симптома</param>
    void animateNewSimpt(SearchVarBtn searchVarBtn, string s)
    {
        // This runs after the name was added to choisenSimp, so a count of 1 means this is the
        // first pick.
        bool isFirst = choisenSimp.Count == 1;

        // Tapping a later pick removes it by its name.
        searchVarBtn.setDelegate(() =>
        {
            removeSymptForSearch(searchVarBtn.nameStr);
        });

        // Passing true keeps the world position, so the button starts its move from where it sat
        // in the scroll list.
        searchVarBtn.transform.SetParent(titleBar.getSearchArea(), true);

        EventDelegate del = null;
        float finalPos = 0;
        if (isFirst)
        {
            // The first pick rises to 165 and returns to the pool when done; it shows as the title
            // text, not as a removable button, so it never joins createdChoisenBtns and a tap on it
            // while it rises does nothing.
            finalPos = 165;
            searchVarBtn.setDelegate(null);
            del = () =>
            {
                PrefabWorkController.Push(searchVarBtn.gameObject);
            };
        }
        else
        {
            // Later picks stack 50 units apart: the second at 50, the third at 100, the fourth at
            // 150. The button joins createdChoisenBtns at once, so a removal or reset during the
            // animation finds it.
            finalPos = (choisenSimp.Count - 1) * 50;
            createdChoisenBtns.Add(searchVarBtn);
            del = () =>
            {
                searchVarBtn.setTopLine(true);
                searchVarBtn.setLineImgColor(new Color(1, 1, 1));
                searchVarBtn.setLeftImgColor(new Color(1, 1, 1));
                searchVarBtn.setTextColor(new Color(1, 1, 1));
                searchVarBtn.setImgColor(new Color(1, 1, 1));
                searchVarBtn.setImg("searchStopBtn");
                searchVarBtn.setImgScale(0.7f);
            };
        }

        // The move starts at once.
        var ao = new AnimatedObject(searchVarBtn.rt, AnimationController.animTime);

        //устанавливаем перемещение
        ao.setPosAnimationParam(searchVarBtn.rt.anchoredPosition, new Vector2(0, finalPos));
        AnimationController.instance.Add(ao);

        //анимируем открытие/закрытие окна
        var animPopup = new AnimatedObject(searchVarBtn.rt, AnimationController.animTime, del,
            (p) =>
            {
                searchVarBtn.setProgress(p);
            });
        animPopup.timeOut = AnimationController.animTime;
        AnimationController.instance.Add(animPopup);

        // With one pick, MoveInputField would compute the same zero offset as with none, so it is
        // called only for later picks.
        if (!isFirst)
        {
            MoveInputField();
        }
    }

    /// <summary>
    /// Анимация появления/скрытия области с кнопками быстрого доступа
    /// </summary>
    /// <param name="show">Показывать ли область</param>
    void ShowBtnsBackground(bool show = true)
    {
        // Slides the bar to y 60 to show it or to y 0 to hide it, keeping x.
        var ao = new AnimatedObject(btnsBackground, AnimationController.animTime);

        //устанавливаем перемещение
        if(show)
        {
            ao.setPosAnimationParam(btnsBackground.anchoredPosition, new Vector2(btnsBackground.anchoredPosition.x, 60));
        }
        else
        {
            ao.setPosAnimationParam(btnsBackground.anchoredPosition, new Vector2(btnsBackground.anchoredPosition.x, 0));
        }

        AnimationController.instance.Add(ao);
    }

    /// <summary>
    /// Добавить симптом в процесс поиска
    /// </summary>
    /// <param name="s">Симптом</param>
    void addSymptForSearch(string s)
    {
        // A fifth pick is ignored without any message.
        if(choisenSimp.Count >= 4)
        {
            return;
        }

        //показываем быструю кнопку если элемент первый в списке
        if (choisenSimp.Count == 0)
        {
            // The first pick becomes the title text.
            titleBar.setTitle(s);
            ShowBtnsBackground(true);
        }

        //критический симптом?
        bool isCriticalSymptome = DatabaseController.instance.isItCriticalSymptomes(s);
        bool isStopSymptome = DatabaseController.instance.isItStopSymptomes(choisenSimp,s);

        //добавляем в массив
        choisenSimp.Add(s);

        //находим созданную кнопку поиска с симптомом
        SearchVarBtn searchVarBtn = null;
        // A suggestion button with the same name is reused. Taking it out of createdVarBtns keeps
        // RemoveAllBtns below from fading it, and the break is needed because the list changed
        // during the foreach.
        foreach(var btn in createdVarBtns)
        {
            if(btn.nameStr.Equals(s))
            {
                searchVarBtn = btn;
                createdVarBtns.Remove(btn);
                break;
            }
        }

        bool isFirst = choisenSimp.Count == 1;
        bool created = searchVarBtn != null;
        // A first pick typed from the hints has no button and shows only as the title. A later
        // typed pick gets a new button that enters from the left at x -width and y (count-1)*50,
        // so a third pick starts at y 100.
        if (!isFirst || created)
        {
            if (!created)
            {
                searchVarBtn = createCell(s, "choiseIcon", () =>
                {
                    removeSymptForSearch(s);
                });

                searchVarBtn.transform.SetParent(titleBar.getSearchArea(), false);
                searchVarBtn.rt.anchoredPosition = new Vector2(-btnsBackground.rect.width, (choisenSimp.Count - 1) * 50);
            }

            animateNewSimpt(searchVarBtn, s);
        }

        // The critical warning can come for any pick, the first included; the icon is set only
        // when there is a button.
        if(isCriticalSymptome)
        {
            if (searchVarBtn!=null)
            {
                searchVarBtn.setLeftImg("exclamationPointSmall");
            }

            NoticePopup.push().setContent(Localization.localize("str_stop_symptom_title"), string.Format(Localization.localize("str_stop_diagnoz_info"), "<color=#E23462FF>" + s + "</color>"), "attention", false);
        }

        // The stop warning names both the new symptom and the first pick.
        if(!isFirst && isStopSymptome)
        {
            if (searchVarBtn != null)
            {
                searchVarBtn.setLeftImg("exclamationPointSmall");
            }

            NoticePopup.push().setContent(Localization.localize("str_stop_symptom_title"), string.Format(Localization.localize("str_stop_symptom_info"), "<color=#E23462FF>" + s + "</color>", "<color=#45B6EFFF>" + choisenSimp[0] + "</color>"), "attention", false);
        }

        // The old suggestions fade out while a new list is requested for all picks.
        RemoveAllBtns();
        CreateAddVar();

        setPlaceholder();
    }

    /// <summary>
    /// Отменить симптом для поиска
    /// </summary>
    /// <param name="s">симптом</param>
    void removeSymptForSearch(string s)
    {
        //удаляем из массива
        choisenSimp.Remove(s);

        // The bar hides only when the last pick is gone.
        if (choisenSimp.Count == 0)
        {
            ShowBtnsBackground(false);
        }

        SearchVarBtn searchVarBtn = null;

        //находим виджет
        foreach (SearchVarBtn btn in createdChoisenBtns)
        {
            if (btn.nameStr.Equals(s))
            {
                searchVarBtn = btn;
            }
        }

        // The button is removed from the list before the restack below, so the remaining indices
        // close the gap.
        createdChoisenBtns.Remove(searchVarBtn);

        //запускаем анимацию удаления элемента
        var animEl = new AnimatedObject(searchVarBtn.rt, AnimationController.animTime,
            () =>
            {
                PrefabWorkController.Push(searchVarBtn.gameObject);
            });
        animEl.setPosAnimationParam(new Vector2(0, searchVarBtn.rt.anchoredPosition.y), new Vector2(btnsBackground.rect.width, searchVarBtn.rt.anchoredPosition.y));
        AnimationController.instance.Add(animEl);

        //далее перемещаем элементы в списке отмеченных симптомов
        for (int i = 0; i<createdChoisenBtns.Count;i++)
        {
            var temp = createdChoisenBtns[i];
            animEl = new AnimatedObject(temp.rt, AnimationController.animTime);
            animEl.setPosAnimationParam(new Vector2(0, temp.rt.anchoredPosition.y), new Vector2(0, (i+1)*50));
            AnimationController.instance.Add(animEl);
        }

        // The input field and the suggestions then follow the new count.
        MoveInputField();
        RemoveAllBtns();
        CreateAddVar();

        setPlaceholder();
    }

    /// <summary>
    /// Переместить комнонент введения текста (InputField)
    /// </summary>
    void MoveInputField()
    {
        // The offset counts only picks after the first, clamped at zero: 0 or 1 pick gives 0,
        // while 3 picks put the search area at y -100 and the scroll top at -235.
        int choisenCount = choisenSimp.Count - 1;
        if (choisenCount < 0) choisenCount = 0;

        var ao = new AnimatedObject(titleBar.getSearchArea(), AnimationController.animTime);

        //устанавливаем перемещение
        ao.setPosAnimationParam(titleBar.getSearchArea().anchoredPosition, new Vector2(titleBar.getSearchArea().anchoredPosition.x, -choisenCount * 50));
        AnimationController.instance.Add(ao);

        var ao2 = new AnimatedObject(scrollView, AnimationController.animTime);

        //устанавливаем перемещение
        ao2.setTopPosAnimationParam(scrollView.offsetMax.y, -135-choisenCount*50);
        AnimationController.instance.Add(ao2);
    }

    /// <summary>
    /// Создаём QuickBtn
    /// </summary>
    /// <param name="text">текст</param>
    /// <param name="icon">иконка</param>
    /// <param name="_btnClickDelegate">делагет на нажатие</param>
    SearchVarBtn createCell(string text, string icon, BtnClickDelegate _btnClickDelegate)
    {
        // Takes an object from PrefabWorkController by prefab path; callers set its parent and
        // position.
        GameObject itemCell = PrefabWorkController.Instantiate("Prefabs/elements/searchVarBtn");
        SearchVarBtn qb = itemCell.GetComponent<SearchVarBtn>();
        qb.dropParams();

        qb.setText(text);

        qb.setImg(icon);
        qb.setImgScale(0.6f);
        qb.setImgColor(new Color(1, 1, 1));

        qb.setDelegate(_btnClickDelegate);

        return qb;
    }

    /// <summary>
    /// Добавляем QuickBtn на виджет
    /// </summary>
    /// <param name="text">текст</param>
    /// <param name="icon">иконка</param>
    /// <param name="_btnClickDelegate">делагет на нажатие</param>
    SearchVarBtn addCell(string text, string icon, BtnClickDelegate _btnClickDelegate)
    {
        SearchVarBtn qb = createCell(text, icon, _btnClickDelegate);
        // Registering the button here is what lets RemoveAllBtns fade it and addSymptForSearch
        // reuse it.
        createdVarBtns.Add(qb);

        // false lays the button out in the scroll content's local coordinates.
        qb.transform.SetParent(scroll.gameObject.transform, false);

        return qb;
    }

    /// <summary>
    /// Удалить все QuickBtn
    /// </summary>
    void RemoveAllBtns()
    {
        int i = 0;
        // Drains the list from the front, delaying each fade 0.2 s more than the one before, so
        // the fifth button starts at 0.8 s. Buttons leave the list at once, so new ones can be
        // added while the old ones fade, and each returns to the pool when its fade ends.
        while (createdVarBtns.Count > 0)
        {
            var svb = createdVarBtns[0];
            var ao = new AnimatedObject(svb.rt, AnimationController.animTime, () =>
            {
                PrefabWorkController.Push(svb.gameObject);
            });

            ao.timeOut = i * 0.2f;
            ao.setAlphaAnimationParam(1, 0);
            AnimationController.instance.Add(ao);

            createdVarBtns.RemoveAt(0);
            i++;
        }
    }

    /// <summary>
    /// Создать область с доступной для выбора симптомами
    /// </summary>
    void CreateAddVar()
    {
        // Rows that fit below the picks, truncated: a height of 1000 with 2 picks gives
        // (1000-250-100)/50 = 13.
        int maxCount = (int)((image.rectTransform.rect.height - 250 - choisenSimp.Count*50) / 50f);
        List<Symptom> availSympts = DatabaseController.instance.getAddSymptomsForSymptoms(choisenSimp, maxCount);

        int i = 0;
        foreach (var symptome in availSympts)
        {
            var str = symptome.SymptomName;

            var qb = addCell(str, "choiseIcon", () => {

                addSymptForSearch(str);
            });

            // Rows sit 50 apart starting at -30, so item 0 is at -30 and item 1 at -80.
            qb.rt.anchoredPosition = new Vector2(0, -(i * 50 + 30));

            var ao = new AnimatedObject(qb.rt, AnimationController.animTime);

            // The fade-ins start 0.8 s after this call and are staggered by 0.2 s, while the old
            // buttons fade out.
            ao.timeOut = i * 0.2f + 0.8f;

            ao.setAlphaAnimationParam(0, 1);
            AnimationController.instance.Add(ao);
            i++;
        }

        // The content height follows the pick count, not the number of suggestions: 2 picks give
        // 220.
        scroll.sizeDelta = new Vector2(scroll.sizeDelta.x, choisenSimp.Count * 50 + 120);
    }


    void CreateBaseVar(float timeOut)
    {
        choiseSymptFromLabel.rectTransform.anchoredPosition = new Vector2(choiseSymptFromLabel.rectTransform.anchoredPosition.x, -6);

        // Ten fixed names; tapping one adds it as a pick, just like a suggestion.
        List<String> baseSympts = new List<string> { "Насморк", "Кашель", "Повышенное давление", "Головная боль", "Боль в суставах", "Диарея", "Боль в животе", "Аллергия", "Геморрой", "Изжога" };

        int i = 0;
        foreach (var symptome in baseSympts)
        {
            var str = symptome;

            var qb = addCell(symptome, "choiseIcon", () => {

                addSymptForSearch(str);
            });

            qb.rt.anchoredPosition = new Vector2(0, -(i * 50 + 30));

            var ao = new AnimatedObject(qb.rt, AnimationController.animTime);

            // The extra delay is 0 when called from active and 0.8 s when called from dropClicked,
            // after the old buttons begin to fade.
            ao.timeOut = i * 0.2f + timeOut;

            ao.setAlphaAnimationParam(0, 1);
            AnimationController.instance.Add(ao);
            i++;
        }

        // Ten rows give a content height of 10*50+20 = 520.
        scroll.sizeDelta = new Vector2(scroll.sizeDelta.x, baseSympts.Count * 50 + 20);
    }

    /// <summary>
    /// Слушаем изменение текста
    /// </summary>
    /// <param name="text">текст</param>
    public void TextChanged(string text)
    {
        // Double spaces are collapsed and written back to the input field; no lookup runs on this
        // call.
        if (text.IndexOf("  ") > -1)
        {
            text = text.Replace("  ", " ");
            titleBar.inputField.text = text;
        }
        else
        {
            // Old hints are cleared on every other change, so text shorter than three characters
            // leaves the hint list empty.
            titleBar.clearCells();

            if (text.Length >= 3)
            {
                // Results can still have other item types, which the branch below handles.
                var list = SpellCheckerOnlyTree.instance.GetVariants(text, ItemType.ItemTypeSymptome, 0.5f);

                //пишем, что не найдено
                if (list.Count == 0)
                {
                    // Tapping the "nothing found" row logs an event and opens a full drug search
                    // for the raw text.
                    titleBar.showNothingFound(() =>
                    {
                        var pms = new Dictionary<string, object>()
                        {
                            { "search_type", "symptom_search" },
                            { "event_type", "nothig_found" },
                            {"search_keyword", text }
                        };
                        Analitycs.sendEvent("Search_start", pms);

                        titleBar.clearSearches();
                        titleBar.clearCells();

                        DrugListWin.showForFullSearch(text);
                    });
                }

                foreach (ItemInfo ii in list)
                {
                    titleBar.addCell(ii, text, (ItemInfo ii2) =>
                    {
                        //идты дальше
                        if (ii2.itemType == ItemType.ItemTypeSymptome)
                        {
                            var pms = new Dictionary<string, object>()
                            {
                                { "search_type", "symptom_search" },
                                { "event_type", "hint_tap" },
                                { "clicked_element", ii2.ItemName },
                                { "clicked_element_type", ii2.itemType},
                                {"search_keyword", text }
                            };
                            Analitycs.sendEvent("Search_start", pms);

                            addSymptForSearch(ii2.ItemName);
                            titleBar.clearSearches();
                        }
                        else
                        {
                            SearchProcess(ii2, "symptom_search", text);
                        }
                    });
                }
            }
        }
    }

    /// <summary>
    /// Отменить выбор симптома
    /// </summary>
    public void dropClicked()
    {
        // With nothing picked there is nothing to undo, which is why active can call this at any
        // time.
        if (choisenSimp.Count == 0)
        {
            return;
        }

        // Cleared first so that MoveInputField and setPlaceholder below see zero picks.
        choisenSimp.Clear();

        // Every picked button but the first is on this list, animating or not, and slides out here.
        foreach(var createdBtn in createdChoisenBtns)
        {

            //запускаем анимацию удаления элемента
            var animEl = new AnimatedObject(createdBtn.rt, AnimationController.animTime,
                () =>
                {
                    PrefabWorkController.Push(createdBtn.gameObject);
                });

            animEl.setPosAnimationParam(new Vector2(0, createdBtn.rt.anchoredPosition.y), new Vector2(btnsBackground.rect.width, createdBtn.rt.anchoredPosition.y));
            AnimationController.instance.Add(animEl);
        }

        createdChoisenBtns.Clear();

        // The suggestions fade out, and the base list fades in 0.8 s later.
        RemoveAllBtns();

        ShowBtnsBackground(false);
        // With zero picks the search area returns to y 0 and the scroll top to -135.
        MoveInputField();
        CreateBaseVar(0.8f);

        setPlaceholder();
    }

    public void goClicked()
    {
        if(choisenSimp.Count == 0)
        {
            return;
        }

        string searchText = string.Empty;

        // Joins the names with ", ", so A, B and C give "A, B, C".
        for (int i = 0; i < choisenSimp.Count; i++)
        {
            if (i > 0) searchText += ", ";
            searchText += choisenSimp[i];
        }

        List<int> ids = new List<int>();
        // Ids are looked up by name and kept in the same order as the names.
        foreach (string s in choisenSimp)
        {
            ids.Add(DatabaseController.instance.getSymptomIdForName(s));
        }

        var pms = new Dictionary<string, object>()
        {
            { "search_type", "symptom_search" },
            { "from", "symptome_search" },
            { "search_keyword", searchText }
        };
        Analitycs.sendEvent("Search_start", pms);

        // The choisenSimp list object itself is passed along with the text and the ids.
        DrugListWin.showForSymptoms(searchText, ids, choisenSimp);
    }
}
