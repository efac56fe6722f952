/*
 * Window listing stored messages, rebuilt on every activation. fill hands the old cells to
 * PrefabWorkController.Push, sorts the messages and stacks one cell per message in the scroll
 * content. Tapping a cell marks its message viewed, saves it, opens the popup for its message_type
 * and rebuilds the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Belbetra;
using System;


public class MailBox : Window {
	public RectTransform scroll;
	List<MailBoxCell> mailBoxCells = new List<MailBoxCell>();

	public MailBox() : base(){}

	public override void Start (){
		base.Start ();
		titleBar.hideInputField ();
		titleBar.setTitle (Localization.localize ("str_mail_box"));
	}

	public override void active (){
		base.active ();
		fill ();

		MainMenu.instance.activeMailBox ();
	}

	void fill(){
		foreach( MailBoxCell cell in mailBoxCells){
			PrefabWorkController.Push( cell.gameObject );
		}
		mailBoxCells.Clear ();

		List<MessageInfo> messageInfos = Saves.getMessages();

		// Unread messages come first, since false sorts before true, then oldest first by
		// createTime within each group.
		messageInfos.Sort(delegate(MessageInfo lho, MessageInfo rho) {
			if (lho.viewed == rho.viewed)
				return lho.createTime.CompareTo(rho.createTime);
			return lho.viewed.CompareTo(rho.viewed);
		});

		// Cells start 10 units from the top with 10 units between them; the content height adds
		// 100 to the final posY.
		int posY = 10;
		foreach ( MessageInfo message in messageInfos )
		{
			GameObject go = PrefabWorkController.Instantiate("Prefabs/elements/MailBoxCell");
			MailBoxCell cell = go.GetComponent<MailBoxCell>();
			mailBoxCells.Add(cell);
			cell.setMessageInfo(message);
			cell.setDelegate(delegate {
				message.viewed = true;
				Saves.addOrUpdateMessage(message);
				if(message.message_type.Equals("user_exp")) {
					UserExpiriensNotifScheduler.instance.ShowPopup(message);
				} else if(message.message_type.Equals("server_push")) {
					MailPushPopup.push(message);
				} else if(message.message_type.Equals("info_push")) {
					InfoPushesConfig.instance.ShowInfoPopup(message);
				}
				fill();
			});
			go.transform.SetParent(scroll.gameObject.transform, false);
			cell.rt.anchoredPosition = new Vector2(0, -posY);
			posY += (int)cell.rt.sizeDelta.y + 10;
		}
		scroll.sizeDelta = new Vector2( scroll.sizeDelta.x, posY + 100 );
	}
}
