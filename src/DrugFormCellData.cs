/*
 * Holds the state of one drug row in a list: the drug, an optional maker and form link, search hit
 * data, a sort weight and the list of other makers shown when the row is expanded. Both
 * constructors set their own search fields and then call initialize, which works out the
 * law-adjusted minimum cost and then the weight. loadForms rebuilds forms, and getCellHeight adds
 * 50 per form while isActive is set.
 */
using System.Collections.Generic;
using Belbetra;
using UnityEngine;

/// <summary>
/// Returns a sort key for a row; initialize calls it last, so drug, man, view type and RealMinCost
/// are already set when it reads them.
/// </summary>
public delegate float PredicatDelegate(DrugFormCellData data);

public class DrugFormCellData : CellData
{
    public DrugMidleData drug;
    public ManufacturerLinkFullData man;

    /// <summary>
    /// Null when the row did not come from search. The second constructor never sets it.
    /// DrugListCell uses it to add the snippet line and 23 units of height.
    /// </summary>
    public ItemInfo searchInfo;
    public List<ManufacturerLinkFullData> forms = new List<ManufacturerLinkFullData>();
    public DrugListCellViewType viewType;
    public float sortingWeight;
    public DrugListCell cell;

    /// <summary>
    /// A value of -1 means no rating; DrugListCell.setDrug shows the stars only when this is 0 or
    /// more.
    /// </summary>
    public float   starCount = -1f;
    public int     searchOverlap;
    public int     searchQueueNum;
    public int     searchQueueLength;
    public bool    isActive = false;

    #region constructors
    public DrugFormCellData(DrugFormFullData dffd, float _posY = 0, DrugListCellViewType _viewType = DrugListCellViewType.DrugListCellViewTypeDopInfo, PredicatDelegate pDel = null)
        {
            searchInfo = dffd.searchData;
            searchOverlap = dffd.searchOverlap;
            searchQueueNum = dffd.searchQueueNum;
            searchQueueLength = dffd.searchQueueLength;

            initialize(dffd.drugData, dffd.manData, _posY, _viewType, pDel);
        }

    public DrugFormCellData(DrugMidleData _drug, ManufacturerLinkFullData _man, float _posY = 0f,
        DrugListCellViewType _viewType = DrugListCellViewType.DrugListCellViewTypeDopInfo, PredicatDelegate pDel = null, int _searchOverlap = 0)
        {
            searchOverlap = _searchOverlap;

            initialize(_drug, _man, _posY, _viewType, pDel);
        }
    #endregion

    void initialize(DrugMidleData _drug, ManufacturerLinkFullData _man, float _posY = 0f, DrugListCellViewType _viewType = DrugListCellViewType.DrugListCellViewTypeDopInfo, PredicatDelegate pDel = null)
    {
        drug = _drug;
        man = _man;

        posY = _posY;
        viewType = _viewType;
        // With a maker, the cost uses its ImportantDrug flag and its MinCost. Without one, the row
        // counts as not important and the drug's own MinCost is used. The active profile's region
        // is passed in both cases.
        _realMinCost = LawController.ComputeRealCost
        (
            (man != null) ? man.ImportantDrug : false, 
            drug.Psychoactive, 
            (man != null) ? man.MinCost : drug.MinCost, 
            Saves.getActiveProfile().regionData
        );

        sortingWeight = 0f;
        if (pDel != null)
        {
            sortingWeight = pDel(this);
        }
    }

    public override float getCellHeight()
    {
        // For example, a row with no badge and no search line, active with 3 forms, is 105 + 3 ×
        // 50 = 255 high.
        return DrugListCell.getCellHeightFor(this) + (isActive ? forms.Count * 50 : 0);
    }

    public void loadForms()
    {
        // Makers are loaded lazily, and only when none are cached but some exist. A row without a
        // maker has no form to load them for.
        if (man != null && drug.ManufacturerNames.Count == 0 && drug.manufacturersCount > 0)
        {
            drug.LoadManufacturersForForm(man.FormId);
        }

        // The list is rebuilt on each call, so entries from an earlier call do not stay.
        forms.Clear();

        if (man != null)
        {
            foreach (var el in drug.ManufacturerNames)
            {
                if (man.FormId == el.FormId)
                {
                    // Keeps the other package, dosage or maker variants of this row's form, and
                    // skips the one entry that matches this row's own link.
                    if (man.PackageId != el.PackageId || man.DosageId != el.DosageId || man.ManufacturerId != el.ManufacturerId)
                        forms.Add(el);
                }
            }
        }

        // Cheapest first, by the raw MinCost and not the law-adjusted cost.
        forms.Sort((ManufacturerLinkFullData lho, ManufacturerLinkFullData rho) =>
        {
            return lho.MinCost.CompareTo(rho.MinCost);
        });
    }

    #region RealMinCost
    public float RealMinCost{get{return _realMinCost;}}
    /// <summary>
    /// initialize sets this, and RealMinCost returns it.
    /// </summary>
    public float _realMinCost;
    #endregion
}
