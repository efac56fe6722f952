/*
 * Shows one message in the mailbox list: its text as the title, and a preview of at most 150
 * characters taken from full_text, or from text when full_text is empty. Unread messages get bold
 * labels and the green state color, read ones normal labels and red; updateInfo can be called
 * again to refresh after viewed changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class MailBoxCell : CellBase
{
	public Text nameLabel;
	public Text infoLabel;
	public Image stateImg;

	private MessageInfo messageInfo;

	public MailBoxCell() : base(CellType.MailBoxCellType) {}

	public void setMessageInfo(MessageInfo _messageInfo)
	{
		this.messageInfo = _messageInfo;

		updateInfo();
	}
	public void updateInfo()
	{
		this.nameLabel.text = messageInfo.text;

        if(messageInfo.full_text.Length > 0)
        {
            if(messageInfo.full_text.Length > 150)
                this.infoLabel.text = messageInfo.full_text.Substring(0,150);
            else
                this.infoLabel.text = messageInfo.full_text;
        }
        else
        {
            if(messageInfo.text.Length > 150)
                this.infoLabel.text = messageInfo.text.Substring(0, 150);
            else
                this.infoLabel.text = messageInfo.text;
        }

		this.nameLabel.fontStyle = this.messageInfo.viewed ? FontStyle.Normal : FontStyle.Bold;
		this.infoLabel.fontStyle = this.messageInfo.viewed ? FontStyle.Normal : FontStyle.Bold;
		this.stateImg.color = this.messageInfo.viewed ? WinManager.getRedColor() : WinManager.getGreenColor();
	}
}
