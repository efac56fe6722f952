/*
 * Shows a server-sent mail message as a popup with a title, body text, an image and a button that
 * opens the message link. push first asks WinManager for a stored sprite of the message image. If
 * none comes back, it downloads the image, writes it under the persistent data folder, saves the
 * new path in the message record and calls push again with the updated message. setData fills the
 * popup, tells the server the mail was opened and sizes the image. click reports the click and
 * opens the link.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class MailPushPopup : Popup
{
    public Text    titleLabel;
    public Text    textLabel;
    public Image   img;
    public Text    btnLabel;
    private MessageInfo mi;

    public override Window.eTranslation appearTranslation { get { return Window.eTranslation.TranslationTop;   } }
    public override Window.eTranslation disappearTranslation { get { return Window.eTranslation.TranslationBottom;} }

    public override void Start()
    {
        base.Start();
        // Popup turns auto-hide on by default; switching it off keeps this popup open until the
        // user closes it.
        isAutoHide = false;
    }

    public static void push(MessageInfo mi)
    {
        Sprite sprite = WinManager.getSpriteFromPath("mail_" + mi.server_id,mi.imgPath);
        if (sprite == null)
        {
            // Every Loader.Push is matched by the Loader.Pull in the callback, which runs whether
            // or not bytes arrived. When the download fails, no popup is shown.
            Loader.Push ();
            ServerConnector.loadImage (mi.imgUrl,(byte[] res)=>{
                Loader.Pull();
                if (res != null)
                {
                    Directory.CreateDirectory(Application.persistentDataPath + "/mail/");
                    mi.imgPath = Application.persistentDataPath + "/mail/" + mi.id.ToString() + ".jpg";
                    Saves.addOrUpdateMessage(mi);
                    File.WriteAllBytes(mi.imgPath,res);
                    MailPushPopup.push(mi);
                }
            });
            return;
        }
        MailPushPopup mailPushPopup = WinManager.instance.PushWin("Prefabs/popup/MailPushPopup").GetComponent<MailPushPopup>();
        mailPushPopup.setData(mi,sprite);
    }

	void setData(MessageInfo _mi,Sprite sprite)
    {
        mi = _mi;
        ServerConnector.mailOpened (mi.server_id, (bool b) => {});
        
        titleLabel.text = mi.text;
        textLabel.text = mi.full_text;
        img.sprite = sprite;
        // Keeps the shown width and derives the height from the sprite's aspect ratio. For
        // example, a 400x200 sprite in a 300-wide image gets a height of 300 * 200 / 400 = 150.
        img.rectTransform.sizeDelta = new Vector2 (img.rectTransform.sizeDelta.x,sprite.rect.height * img.rectTransform.rect.width / sprite.rect.width);
        btnLabel.text = mi.button_text;
	}

    public void click()
    {
        ServerConnector.mailClicked (mi.server_id, (bool s) => {});
        Application.OpenURL(mi.link);
    }
}
