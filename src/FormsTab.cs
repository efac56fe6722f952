/*
 * Lists a drug's manufacturer forms in a recycled scroll list. show stores the drug and a tap
 * callback; factoryFill then builds one DrugFormCellData per manufacturer link, each with its y
 * offset, and creates only enough cells to cover the viewport. The two sort handlers reorder the
 * data, recompute the offsets, scroll to the top and rebind the live cells to rows 0 onward.
 * secondTabScrolled keeps live cells over the visible rows: it parks cells that leave the view and
 * binds parked or new cells to the rows next to the outermost live ones.
 */
using System.Collections.Generic;
using System;
using Belbetra;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Called with the manufacturer of a tapped row.
/// </summary>
public delegate void ShowMainCellWithManufacturerDel(Belbetra.ManufacturerLinkFullData data);

/// <summary>
/// A Max value means the next click of that sort goes descending; see the sort handlers.
/// </summary>
public enum SortingType
{
	None,
	AlphabetMax,
	AlphabetMin,
	CostMax,
	CostMin
}

public class FormsTab : MonoBehaviour
{
	public RectTransform rt;

	public ScrollRect    scroll;

    public Text          costBtnLabel;
	public Text          raitingBtnLabel;

    public Image         costBtnImg;
	public Image         raitingBtnImg;

    private DrugFullData drugData;

	/// <summary>
	/// One entry per manufacturer link, in display order. posY is the row's top offset from the
	/// content top.
	/// </summary>
	private List<DrugFormCellData> drugListDatas  = new List<DrugFormCellData>();

    /// <summary>
    /// drugListCells are bound and placed in the content. drugListCellsDisActive are parked to the
    /// side, and secondTabScrolled reuses them first.
    /// </summary>
    private List<CellBase>         drugListCells       = new List<CellBase>();
    private List<CellBase>         drugListCellsDisActive = new List<CellBase>();

	private ShowMainCellWithManufacturerDel showMainCellWithManufacturerDel;

    private SortingType sortingType = SortingType.None;

	public void show(DrugFullData _drugData, ShowMainCellWithManufacturerDel _showMainCellWithManufacturerDel)
	{

        drugData = _drugData;


        showMainCellWithManufacturerDel = _showMainCellWithManufacturerDel;

		factoryFill();
	}

	private void factoryFill()
	{
        drugListDatas.Clear();

        foreach (CellBase c in drugListCells)
        {
            PrefabWorkController.Push(c.gameObject);
        }
		drugListCells.Clear();

        float currentYPos = 0;

		for (int i = 0; i < drugData.ManufacturerNames.Count; ++i)
        {
			ManufacturerLinkFullData manufacturer= drugData.ManufacturerNames[i];
			DrugFormCellData cellData = new DrugFormCellData(drugData, manufacturer, currentYPos, DrugListCellViewType.DrugListCellViewTypeDopInfo);


            drugListDatas.Add(cellData);

            // Cells are created only for rows starting within the viewport height. With 150-tall
            // rows and a 600 viewport, rows at 0, 150, 300 and 450 get cells (470 < 600), and the
            // row at 600 does not. They stay unbound at (0, 0) until sortCostClicked below binds
            // them.
            if (Mathf.Abs(currentYPos + 20) < scroll.viewport.rect.height)
            {
                DrugListCell cell = CreateManufacturerCell(i);
                drugListCells.Add(cell);
            }

			currentYPos += DrugListCell.getCellHeightFor(drugData, manufacturer);
		}

        // The content height is the sum of row heights plus the 20-unit top margin also used in
        // setManCell.
        scroll.content.sizeDelta = new Vector2(scroll.content.sizeDelta.x, currentYPos + 20);

        // Resetting to None makes the next call sort by ascending cost and leave CostMax, so a
        // later cost click sorts descending.
        sortingType = SortingType.None;

        sortCostClicked();
	}

    private DrugListCell CreateManufacturerCell(int j)
    {
        GameObject obj = PrefabWorkController.Instantiate("Prefabs/elements/DrugListCellPref");

        DrugListCell resCell = obj.GetComponent<DrugListCell>();

        obj.transform.SetParent(scroll.content.transform, false);

        // The new cell sits at the content origin until setManCell gives it its real position.
        resCell.rt.anchoredPosition = new Vector2(0, 0);

        return resCell;
    }

    private void setManCell(DrugListCell drugListCell, int index)
    {
        // Indices past the data are ignored, so spare live cells keep their previous binding.
        if (index >= drugListDatas.Count)
        {
            return; 
        }

        ManufacturerLinkFullData mn = drugListDatas[index].man;

        drugListCell.setDrug(drugListDatas[index]);
        // Rows sit 20 units below their posY offset, matching the margin added to the content
        // height.
        drugListCell.rt.anchoredPosition = new Vector2(0, -drugListDatas[index].posY - 20);

        // The shown cost goes through the cost rule with this manufacturer's important flag and
        // minimum cost, while sorting uses the raw MinCost.
        float realCost = LawController.ComputeRealCost(mn.ImportantDrug, drugData.Psychoactive, mn.MinCost, Saves.getActiveProfile().regionData);

        drugListCell.setTitle(mn.ManufacturerName);
        drugListCell.setCostToLabel(realCost);
        // sortingIndex records the data row, which secondTabScrolled uses to find neighbouring
        // rows.
        drugListCell.sortingIndex = index;
        drugListCell.setArrowToBottom(false);

        // Form names longer than 13 characters that contain a space are cut to their first word.
        // For example, "Tablets coated film" shows as "Tablets..." above the dosage and package
        // line.
        if (mn.FormName.Length > 13 && mn.FormName.Contains(" "))
        {
            drugListCell.setForm(mn.FormName.Substring(0, mn.FormName.IndexOf(' ')) + "...\n" + mn.DosageName + " " + mn.PackageName);
        }
        else
        {
            drugListCell.setForm(mn.FormName + "\n" + mn.DosageName + " " + mn.PackageName);
        }

        drugListCell.setDelegate(() =>
        {
            showMainCellWithManufacturerDel(mn);
        });
     }

	public void sortRaitingClicked()
	{
        raitingBtnLabel.color = new Color(1, 1, 1);
        raitingBtnImg.color = new Color(0f, 183 / 255f, 241 / 255f);

        costBtnLabel.color = new Color(0f, 183 / 255f, 241 / 255f);
        costBtnImg.color = new Color(1, 1, 1);

        drugListDatas.Sort( delegate(DrugFormCellData cell1, DrugFormCellData cell2)
        {
            // The comparison reads sortingType before it is toggled below. From any state except
            // AlphabetMax the sort runs A to Z and sets AlphabetMax, so the next click sorts Z to
            // A and sets AlphabetMin.
            if (sortingType == SortingType.AlphabetMax)
            {
                return -cell1.man.ManufacturerName.CompareTo(cell2.man.ManufacturerName);
            }
            else
            {
                return cell1.man.ManufacturerName.CompareTo(cell2.man.ManufacturerName);
            }
        });

        float currentYPos = 0;
        // Offsets are rebuilt in the new order from the same per-row heights factoryFill used.
        for (int i = 0; i < drugListDatas.Count; ++i)
        {
            drugListDatas[i].posY = currentYPos;
            currentYPos += DrugListCell.getCellHeightFor(drugData, drugListDatas[i].man);
        }

        if (sortingType == SortingType.AlphabetMax)    sortingType = SortingType.AlphabetMin;
        else                                           sortingType = SortingType.AlphabetMax;

        // Scrolling to the top lets the live cells be rebound to rows 0 onward by their list
        // position.
        scroll.content.anchoredPosition = new Vector2(scroll.content.anchoredPosition.x, 0);

        for (int i = 0; i < drugListCells.Count; i++)
        {
            setManCell((DrugListCell)drugListCells[i], i);
        }
	}

	public void sortCostClicked()
	{
        costBtnLabel.color = new Color(1, 1, 1);
        costBtnImg.color = new Color(0f, 183 / 255f, 241 / 255f);

        raitingBtnLabel.color = new Color(0f, 183 / 255f, 241 / 255f);
        raitingBtnImg.color = new Color(1, 1, 1);

        drugListDatas.Sort( (DrugFormCellData cell1, DrugFormCellData cell2) =>
        {
            // Same toggle as the name sort: None or CostMin sort ascending and leave CostMax, and
            // CostMax sorts descending and leaves CostMin.
            if (sortingType == SortingType.CostMax)
            {
                return -cell1.man.MinCost.CompareTo(cell2.man.MinCost);
            }
            else
            {
                return cell1.man.MinCost.CompareTo(cell2.man.MinCost);
            }
        });

		float currentYPos = 0;
		for (int i = 0; i < drugListDatas.Count; ++i)
		{
			drugListDatas[i].posY = currentYPos;
			currentYPos += DrugListCell.getCellHeightFor(drugData, drugListDatas[i].man);
		}

		if (sortingType == SortingType.CostMax)    sortingType = SortingType.CostMin;
		else                                       sortingType = SortingType.CostMax;

        scroll.content.anchoredPosition = new Vector2(scroll.content.anchoredPosition.x, 0);

		for (int i = 0; i < drugListCells.Count; i++)
		{
			setManCell((DrugListCell)drugListCells[i], i);
		}
	}


	/// <summary>
	/// Cell recycling: cells scrolled fully above or below the viewport are parked off-screen and
	/// kept for reuse. Cells are added above the top cell and below the bottom cell until the
	/// viewport is covered, so a fast scroll fills in within the call.
	/// </summary>
	public void secondTabScrolled(Vector2 pos)
	{
		if (drugListDatas.Count == 0)
        {
            return; 
        }

        DrugListCell maxCell = null;
        DrugListCell minCell = null;

        float maxCellCellTopYPos    = float.MinValue;
        float minCellCellBottomYPos = float.MaxValue;

        // Content y grows as the list scrolls down, while cell tops are negative offsets from the
        // content top.
        float currentYScrollPos     = scroll.content.anchoredPosition.y;

        List<CellBase> cellsToRemove = new List<CellBase>();

        foreach (CellBase c in drugListCells)
		{
            float cellTopYPos = c.rt.anchoredPosition.y;
            float cellHeight  = c.rt.rect.height;

            // maxCell ends as the cell with the highest top edge, and minCell as the one with the
            // lowest bottom edge.
            if (cellTopYPos > maxCellCellTopYPos)
            {
                maxCell              = (DrugListCell)c;
                maxCellCellTopYPos   = cellTopYPos;
            }

            if (cellTopYPos - cellHeight < minCellCellBottomYPos)
            {
                minCellCellBottomYPos = cellTopYPos - cellHeight;
                minCell               = (DrugListCell)c;
            }

            // A cell is above the view when its bottom edge (-top plus height) is less than the
            // scroll position. At scroll 500, a cell with top -300 and height 150 ends at 450 and
            // is parked.
            if (-cellTopYPos + c.rt.sizeDelta.y < currentYScrollPos)
            {
                cellsToRemove.Add(c);
                drugListCellsDisActive.Add(c);
                // Both out-of-view cases move the cell the same way and add it to the pool. The
                // cell leaves drugListCells only after the scan, so the list is not changed while
                // it is being enumerated.
                c.rt.anchoredPosition = new Vector2(-1000 - Utils.RandomValue(0, 200), -Utils.RandomValue(0, 200));
                continue;
            }

            // A cell is below the view when its top lies past the scroll position plus the
            // viewport height.
            if (-cellTopYPos > scroll.viewport.rect.height + currentYScrollPos)
            {
                cellsToRemove.Add(c);
                drugListCellsDisActive.Add(c);
                c.rt.anchoredPosition = new Vector2(-1000 - Utils.RandomValue(0, 200), -Utils.RandomValue(0, 200));
                continue;
            }
		}

        // Reached when there were no live cells to inspect, so there is no row to extend from.
        if (maxCell == null || minCell == null)
        {
            return;
        }

        foreach (CellBase c in cellsToRemove)
        {
            drugListCells.Remove(c);
        }

        cellsToRemove.Clear();

        // A gap above the topmost cell is filled with the previous data rows, if any.
        while (-maxCellCellTopYPos > currentYScrollPos && maxCell.sortingIndex > 0)
		{
			if (maxCell.sortingIndex > 0)
			{
                DrugListCell newCell;

                // The oldest parked cell is reused first; a new one is created only when none is
                // parked.
                if (drugListCellsDisActive.Count > 0)
                {
                    newCell = (DrugListCell)drugListCellsDisActive[0];

                    drugListCellsDisActive.RemoveAt(0);
                }
                else
                {
                    newCell = CreateManufacturerCell(maxCell.sortingIndex - 1);
                }

                setManCell(newCell, maxCell.sortingIndex - 1);

                drugListCells.Add(newCell);
                maxCell = newCell;
                // The new cell's top becomes the edge the loop tests, so filling continues until
                // the viewport top is covered or row 0 is bound.
                maxCellCellTopYPos = newCell.rt.anchoredPosition.y;
            }
		}

		// A gap below the lowest cell is filled with the next data rows, if any.
		while (minCellCellBottomYPos > -currentYScrollPos - scroll.viewport.rect.height && minCell.sortingIndex < drugListDatas.Count - 1)
		{
			if (minCell.sortingIndex < drugListDatas.Count - 1)
			{
                DrugListCell newCell;

                if (drugListCellsDisActive.Count > 0)
                {
                    newCell = (DrugListCell)drugListCellsDisActive[0];

                    drugListCellsDisActive.RemoveAt(0);
                }
                else
                {
                    newCell = CreateManufacturerCell(minCell.sortingIndex + 1);
                }
                setManCell(newCell, minCell.sortingIndex + 1);
                drugListCells.Add(newCell);
                minCell = newCell;
                // The new cell's bottom becomes the edge the loop tests, so filling continues
                // until the viewport bottom is covered or the last row is bound.
                minCellCellBottomYPos = newCell.rt.anchoredPosition.y - newCell.rt.rect.height;
			}
		}
	}
}
