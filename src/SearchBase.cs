/*
 * Opens the right screen for a suggestion the user tapped in search, and logs a Search_start
 * analytics event for it. The item type picks the branch: categories, substances and symptoms each
 * open a drug list filtered that way. A drug opens either an analog list or its own info window,
 * depending on where the search came from. Item types with no case here do nothing.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Belbetra;

public class SearchBase : Window
{
	
    protected void SearchProcess(ItemInfo itemInfo, string searchFrom, string text)
    {
        switch (itemInfo.itemType)
        {
            case ItemType.ItemTypeCategory:

                // Each branch sends its own search_type; the hint_tap event_type marks a pick from
                // the suggestion list.
                Analitycs.sendEvent("Search_start", new Dictionary<string, object> {
                    {"search_type", "category_search"},
                    {"from", searchFrom},                
                    {"event_type", "hint_tap"},
                    {"clicked_element", itemInfo.ItemName},
                    {"clicked_element_type", itemInfo.itemType},
                    {"search_keyword", text}
                });

                DrugListWin.showForCategories(itemInfo, text);
                break;
            case ItemType.ItemTypeDrug:
                //Добавляем событие для определения эффективности
                UserExpiriensNotifScheduler.instance.searchDrugEvent(itemInfo.ItemName, itemInfo.ItemId);

                // Only the analog search source leads to analogs; any other source opens the drug
                // itself.
                if (searchFrom.Equals("analog_search"))
                {
                    // Событие "Начало поиска", тип поиска аналог, способ поиска "выбор из вариантов"
                    Analitycs.sendEvent("Search_start", new Dictionary<string, object> {
                        {"search_type", "analog_search"},
                        {"event_type", "hint_tap"},
                        {"clicked_element", itemInfo.ItemName},             //Имя препарата
                        {"clicked_element_type", itemInfo.itemType},        //Тип препарата
                        {"search_keyword", text}
                    });

                    DrugListWin.showForAnalogs(itemInfo.ItemId, text, HystorySearchType.AnalogBySubstance);
                }
                else
                {
                    // setDrugData must run before the two getDrugData calls below, which read the
                    // category name for the event and the history entry.
                    DrugInfoWin drugInfoWin = WinManager.instance.PushWin(WinType.WinTypeDrugInfoWin).GetComponent<DrugInfoWin>();
                    drugInfoWin.setDrugData(itemInfo.ItemId, "main_win");
                    Analitycs.sendEvent("Search_start", new Dictionary<string, object> {
                            {"search_type", "drug"},
                            {"from", searchFrom},
                            {"clicked_element", itemInfo.ItemName},
                            {"clicked_element_type", itemInfo.itemType},
                            {"event_type", "hint_tap"},
                            {"category", drugInfoWin.getDrugData().categoryName},
                            {"search_keyword", text}
                        });

                    // Кладем элемент в историю поиска профиля
                    Saves.addSearchForActiveProfile(new SearchData(HystorySearchType.ByDrug,
                                                                    itemInfo.ItemName,
                                                                    drugInfoWin.getDrugData().categoryName,
                                                                    1));
                }
                break;
            case ItemType.ItemTypeSubstance:
                Analitycs.sendEvent("Search_start", new Dictionary<string, object>
                {
                    {"search_type", "substances_search"},
                    {"from", searchFrom},
                    {"clicked_element", itemInfo.ItemName},
                    {"clicked_element_type", itemInfo.itemType},
                    {"event_type", "hint_tap"},
                    {"search_keyword", text}
                });
                DrugListWin.showForSubstances(itemInfo.ItemId, itemInfo.ItemName);
                break;
            case ItemType.ItemTypeSymptome:
                Analitycs.sendEvent("Search_start", new Dictionary<string, object> {
                    {"search_type", "symptom_search"},
                    {"from", searchFrom},
                    {"clicked_element", itemInfo.ItemName},
                    {"clicked_element_type", itemInfo.itemType},
                    {"event_type", "hint_tap"},
                    {"search_keyword", text}
                });
				
                // The single symptom is passed as one-element lists of ids and names.
                DrugListWin.showForSymptoms(itemInfo.ItemName, new List<int> { itemInfo.ItemId }, new List<string> { itemInfo.ItemName });
                break;
        }
    }
}
