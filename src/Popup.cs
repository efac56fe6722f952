/*
 * Base for transparent popups that overlay the main menu, slide in from the top and out at the
 * bottom, and have no title bar. By default a popup closes itself through backClicked after
 * desapearTime seconds, which is 2. Subclasses that must stay open set isAutoHide to false.
 */
using UnityEngine;
using UnityEngine.UI;

public class Popup : Window
{
    public override bool isTranspirent { get { return true; } }

    public override eTranslation appearTranslation { get { return Window.eTranslation.TranslationTop; } }
    public override eTranslation disappearTranslation { get { return Window.eTranslation.TranslationBottom; } }

    public Button backBtn;

    protected float desapearTime = 2;
    float autoHideTimer = 0;
    protected bool isAutoHide = true;

    public Popup()
        : base()
    {
        isOverlayMainMenu = true;
    }

    protected override void checkVeryLongScreen()
    {
        
    }

    protected override void createTitleBar()
    {
		
    }

    public override void Update()
    {
        base.Update();
        if (isAutoHide)
        {
            // Time counts only in the working state, so the appear animation does not use up the
            // delay. Once the timer reaches the limit it stops counting, so backClicked fires only
            // once.
            if (autoHideTimer < desapearTime && windowFSM.GetState() == eWinState.WinStateWork)
            {
                autoHideTimer += Time.deltaTime;
                if (autoHideTimer >= desapearTime)
                    backClicked();
            } 
        }
    }
}
