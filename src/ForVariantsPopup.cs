/*
 * Shows a popup with a title and four labeled choices, highlighting the one passed as active. push
 * instantiates the prefab and hands every argument to init. A tap runs the inherited backClicked,
 * highlights the tapped choice, then calls the delegate with that choice's index, 0 to 3.
 */
using UnityEngine;
using UnityEngine.UI;

public class ForVariantsPopup : Popup
{
    public Text titleLabel;

    public Text firstLabel;
    public Text secondLabel;
    public Text therdLabel;
    public Text fourthLabel;

    public Image firstImage;
    public Image secondImage;
    public Image therdImage;
    public Image fourthImage;

    private BtnNumberClickDelegate del;

    public static ForVariantsPopup push(BtnNumberClickDelegate _del, string title, string first, string second, string therd, string fourth, int active)
    {
        ForVariantsPopup win = WinManager.instance.PushWin("Prefabs/popup/ForVariantsPopup").GetComponent<ForVariantsPopup>();

        win.init(_del, title, first, second, therd, fourth, active);

        return win;
    }

    private void init(BtnNumberClickDelegate _del, string title, string first, string second, string therd, string fourth, int active)
    {
        del = _del;
        titleLabel.text = title;

        firstLabel.text  = first;
        secondLabel.text = second;
        therdLabel.text  = therd;
        fourthLabel.text = fourth;

        // Only 0 to 3 highlight a choice. Any other value leaves all four with the prefab's
        // colors.
        switch (active)
        {
            case 0:
                firstActive();
                break;
            case 1:
                secondActive();
                break;
            case 2:
                therdActive();
                break;
            case 3:
                fourthActive();
                break;

        }
    }

    /// <summary>
    /// Resets all four choices to a white background with blue text. Each xxxActive method calls
    /// this first, so exactly one choice ends up inverted.
    /// </summary>
    private void dropBtns()
    {
        firstImage.color = new Color(1, 1, 1);
        secondImage.color = new Color(1, 1, 1);
        therdImage.color = new Color(1, 1, 1);
        fourthImage.color = new Color(1, 1, 1);

        firstLabel.color = WinManager.getBlueColor();
        secondLabel.color = WinManager.getBlueColor();
        therdLabel.color = WinManager.getBlueColor();
        fourthLabel.color = WinManager.getBlueColor();
    }

    public override void Start()
    {
        base.Start();

        isAutoHide = false;
    }

    public void firstClicked()
    {
        // The delegate is called last, after the popup's own handling and the highlight, with the
        // choice's zero-based index.
        backClicked();
        firstActive();
        del(0);
    }

    public void secondClicked()
    {
        backClicked();
        secondActive();
        del(1);
    }

    public void therdClicked()
    {
        backClicked();
        therdActive();
        del(2);
    }

    public void fourthClicked()
    {
        backClicked();
        fourthActive();
        del(3);
    }

    /// <summary>
    /// The chosen option is shown inverted: blue background, white text.
    /// </summary>
    private void firstActive()
    {
        dropBtns();
        firstImage.color = WinManager.getBlueColor();
        firstLabel.color = new Color(1, 1, 1);
    }

    private void secondActive()
    {
        dropBtns();
        secondImage.color = WinManager.getBlueColor();
        secondLabel.color = new Color(1, 1, 1);
    }

    private void therdActive()
    {
        dropBtns();
        therdImage.color = WinManager.getBlueColor();
        therdLabel.color = new Color(1, 1, 1);
    }

    private void fourthActive()
    {
        dropBtns();
        fourthImage.color = WinManager.getBlueColor();
        fourthLabel.color = new Color(1, 1, 1);
    }
}
