/// <summary>
/// The windows WinManager.PushWin(WinType) opens; each maps to the prefab "Prefabs/windows/" plus
/// the name without the "WinType" prefix.
/// </summary>
public enum WinType
{
	WinTypeSearchPage,
	WinTypeAnalogSearches,
	WinTypeCategorySearches,
	WinTypeSymptomeSearches,
	WinTypeDrugListWin,
	WinTypeSearchFilterWin,
	WinTypeDrugInfoWin,
	WinTypeFavorites,
	WinTypeLoader,
	WinTypeMailBox,
	WinTypePhotoWin,
	WinTypeProfileChoiseRegion,
	WinTypeProfileEdit,
	WinTypeProfiles,
	WinTypeQRCodeWin,
	WinTypeReminderEditWin,
	WinTypeRemindersWin,
	WinTypeSettings,
	WinTypeStorageItemWin,
	WinTypeViewPhoto,
	WinTypeVideoWin
}
