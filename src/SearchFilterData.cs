/*
 * Holds the on or off state of each drug search filter and the chosen release form ids; the form
 * id list starts empty, not null.
 */
using System.Collections.Generic;

public class SearchFilterData
{
    public bool dietarySupplementChecked;
    public bool onlyForRecipeChecked;
    public bool homeopathyChecked;
    public bool impactOnAttentionChecked;
    public bool allowedWhisPregnancyChecked;
    public bool psychoactiveChecked;
    public bool alcoholChecked;
    public bool sugarChecked;

    //Формы выпуска
    public bool form1Checked;
    public bool form2Checked;
    public bool form3Checked;
    public List<int> formIds = new List<int>();
}
