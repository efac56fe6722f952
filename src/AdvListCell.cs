/*
 * Shows an advertisement as a list row. AdvCellData holds the cached ad and predicts the row
 * height from the first image's aspect ratio. AdvListCell waits until layout gives it a width,
 * then shows the first sprite and resizes itself. It also wires a tap that logs analytics, reports
 * the click to the server and opens the ad link. Update cycles through the sprites when the ad has
 * more than one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AdvCellData : CellData
{
	public AdvCashedData acd;
	public int index;

	public AdvCellData(AdvCashedData _acd, float _posY, int i)
	{
		acd = _acd;
		posY = _posY;
		index = i;
	}
	public AdvCellData(AdvCashedData _acd)
	{
		acd = _acd;
	}

	public override float getCellHeight()
	{
		// Scales the first image to the container width minus 50 and adds 10. For example, a
		// 200x100 image in a 450-wide container gives 100*400/200+10 = 210.
		return  acd.images [0].rect.height * (WinManager.instance.winContainer.rect.width - 50) / acd.images [0].rect.width + 10;
	}
}

public class AdvListCell : CellBase
{
	public Image image;
	public AdvCellData data;
	public string place;
	public HystorySearchType searchType;
	public string searchText;
	public string advShowType;

	public AdvListCell () : base (CellType.AdvListCellType)
	{
	}

	public void setAdvData(AdvCellData _data)
	{
		data = _data;
		// The image stays transparent until useAdver assigns the sprite.
		image.color = new Color (1f, 1f, 1f, 0f);
		Invoke ("useAdver", 0.1f);
	}
	void useAdver()
	{
		timer = 0;
		// A width of 0 means layout has not sized the cell yet, and the height below is derived
		// from that width, so the method retries every 0.1 s.
		if (rt.rect.width == 0) {
			Invoke ("useAdver", 0.1f);
			return;
		}
		image.sprite = data.acd.images [0];
		image.color = new Color (1f, 1f, 1f);
		rt.sizeDelta = new Vector2 (rt.sizeDelta.x, data.acd.images [0].rect.height  * (rt.rect.width-10) / data.acd.images [0].rect.width + 10);

		setDelegate(delegate()
		{
			// The search context fields are sent only when advShowType is non-empty.
			if(advShowType.Length > 0)
			{
				Analitycs.sendEvent ("advertisment_click", new Dictionary<string, object> () {{"place", place}, {"searchType", searchType}, {"searchText", searchText}, {"advShowType", advShowType}, {"adv_id", data.acd.id}});
			}
			else
			{
				Analitycs.sendEvent ("advertisment_click", new Dictionary<string, object> () { { "place", place }, { "adv_id", data.acd.id } });
			}
			ServerConnector.increaseAdvClick(data.acd.id, delegate(bool s) {});
			Application.OpenURL(data.acd.link);
		});
	}
	float timer = 0;
	int frame = 0;
	public void Update()
	{
		// With a single image the ad stays static.
		if (data.acd.images.Count > 1) {
			timer += Time.deltaTime;
			// delay is in milliseconds. With 500, the frame advances every 0.5 s and wraps to 0
			// after the last image.
			if (timer >= data.acd.delay/1000f) {
				timer = 0;
				frame++;
				if (frame >= data.acd.images.Count) 
				{
					frame = 0;
				}
				image.sprite = data.acd.images[frame];
			}
		}
	}
}
