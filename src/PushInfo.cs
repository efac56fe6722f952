/// <summary>
/// Row type for the SQLite table PushInfos, with an auto-incremented integer key and length-capped
/// type and text columns.
/// </summary>
[SQLite4Unity3d.Table("PushInfos")]
public class PushInfo{
		
	[SQLite4Unity3d.PrimaryKey, SQLite4Unity3d.AutoIncrement]
	public int id{get;set;}

	[SQLite4Unity3d.MaxLength(256)]
	public string push_type{get;set;}

	[SQLite4Unity3d.MaxLength(512)]
	public string push_text{get;set;}

	public int repeats {get;set;}

	public bool is_date_free {get;set;}

	public int time_minutes {get;set;}

	public PushInfo()
	{
	}
}
