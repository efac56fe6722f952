using UnityEngine;
using UnityEngine.UI;

public class ViewPhoto : Window
{
	public Image photoImg;

	protected override void createTitleBar() {
		//нет тайтл-бара
	}

	public void setPath(string path) {
		byte[] bytes = System.IO.File.ReadAllBytes (path);
		// The 1x1 size is only a placeholder. LoadImage resizes the texture to the decoded image.
		Texture2D texture = new Texture2D(1,1);
		texture.LoadImage(bytes);
		Sprite sprite = Sprite.Create (texture, new Rect (0, 0, texture.width, texture.height), new Vector2 (0.5f, 0.5f));
		photoImg.sprite = sprite;

		// Keeps the aspect ratio at the current width. A 1000 x 500 photo shown 400 wide gets a
		// height of 200.
		float height = photoImg.rectTransform.rect.width * texture.height / texture.width;
		photoImg.rectTransform.sizeDelta = new Vector2(photoImg.rectTransform.sizeDelta.x, height);
	}
}
