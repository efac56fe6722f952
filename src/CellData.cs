/// <summary>
/// Base for a list row's data: a y position, and a height that is 0 unless overridden.
/// </summary>
public class CellData
{
	public float posY;

    public virtual float getCellHeight()
    {
        return 0f;
    }
}
