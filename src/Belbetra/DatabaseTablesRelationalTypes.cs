/*
 * Defines the in-memory shapes that read the drug database through the shared connection held by
 * DatabaseController.instance. They also define the search tokens built from item names. ItemInfo
 * turns an item's name, search phrases and info text into lowercase word lists, and compares items
 * by id alone. DrugSmallData, DrugMidleData and DrugFullData form a chain: each level loads more
 * related rows (categories, symptoms, substances, manufacturer links, registration) onto the
 * object a query returned. Mapped link classes and the flattened SubstanceLinkFullData and
 * ManufacturerLinkFullData receive join results, whose column aliases must match their property
 * names.
 */
using System;
using System.Collections.Generic;


namespace Belbetra
{
	/// <summary>
	/// No explicit values are given, so members run from ItemTypeDrug = 0 to ItemTypeFullSearch =
	/// 4; inserting a member shifts every later value.
	/// </summary>
	public enum ItemType
	{
		ItemTypeDrug,
		ItemTypeSubstance,
		ItemTypeSymptome,
		ItemTypeCategory,
		ItemTypeFullSearch
	}

	// for search by manufacturres
	public class ManufacturerSearchData 
	{
		/// <summary>
		/// Both references are stored as passed, with no copy and no null check.
		/// </summary>
		public ManufacturerLink manufacturerLink;
		public ItemInfo itemInfo;

		public ManufacturerSearchData(ManufacturerLink _manufacturerLink, ItemInfo _itemInfo)
		{
			manufacturerLink = _manufacturerLink;
			itemInfo = _itemInfo;

		}
	}
	
	/// <summary>
	/// Equality and the hash code use ItemId only, so a drug and a category with the same id
	/// compare equal. HashSet and Dictionary pick this up through the default comparer.
	/// </summary>
	public class ItemInfo : IEquatable<ItemInfo>
	{
		/// <summary>
		/// Starts at 0 and is not read or changed by any method of this class.
		/// </summary>
		public float searchWeight = 0;
		/// <summary>
		/// Empty strings let the parsing methods run without a null check. ItemId stays 0 and
		/// itemType stays ItemTypeDrug, the enum's zero value.
		/// </summary>
		public ItemInfo()
		{
			ItemName = string.Empty;
			NamesForSearch = string.Empty;
			Info = string.Empty;
		}
        /// <summary>
        /// Info is left null here, so initInfoForSearches throws until Info is assigned.
        /// </summary>
        public ItemInfo(Category cat)
        {
			initItemInfo(cat.CategoryId, cat.CategoryName, cat.CategoryNamesForSearch, ItemType.ItemTypeCategory);
        }
		/// <summary>
		/// Like the Category constructor, this leaves Info null; only initNamesForSearches is
		/// usable right away.
		/// </summary>
		public ItemInfo(int _ItemId, string _ItemName, string _NamesForSearch, ItemType _itemType)
		{
			initItemInfo(_ItemId, _ItemName, _NamesForSearch, _itemType);
		}

		public int ItemId { get; set; }
		public string ItemName { get; set; }
		public string NamesForSearch { get; set; }
		public string ItemNameForLight { get; set; }
		public string NamesForSearchLight { get; set; }
		public string Info { get; set; }
        public ItemType itemType { get; set; }
		/// <summary>
		/// Keys are trimmed, lowercased phrases from NamesForSearch, plus the literal key "info"
		/// for words from Info; each value lists the words longer than two characters.
		/// </summary>
		public Dictionary<string, List<string>> NamesForSearchList = new Dictionary<string, List<string>>();
		/// <summary>
		/// Receives the words of ItemName that are longer than two characters; repeated parsing
		/// appends to the list instead of clearing it.
		/// </summary>
		public List<string> NameList = new List<string>(); 

		/// <summary>
		/// Only NamesForSearch is guarded against null; a null name is kept and makes
		/// ParceNameForSearch throw.
		/// </summary>
		private void initItemInfo(int _ItemId, string _ItemName, string _NamesForSearch, ItemType _itemType)
		{
			ItemId = _ItemId;
			itemType = _itemType;
			ItemName = _ItemName;
			NamesForSearch = _NamesForSearch;
			if (NamesForSearch == null)
	            NamesForSearch = string.Empty;
		}
		
		/// <summary>
		/// The object initializer runs the parameterless constructor first, so NamesForSearch stays
		/// empty while ItemName and Info take the passed values, null included.
		/// </summary>
		public static ItemInfo createForDrugInfoSearch(int _ItemId, string _ItemName, string _Info)
		{
            return new ItemInfo
            {
                ItemId = _ItemId,
                itemType = ItemType.ItemTypeDrug,
                ItemName = _ItemName,
                Info = _Info
            };
		}

		/// <summary>
		/// Fills NameList and the "info" bucket; Info must be non-null.
		/// </summary>
		public void initInfoForSearches()
		{
			ParceNameForSearch();
			ParceInfoForSearch();
		}

        /// <summary>
        /// Fills NameList and the phrase buckets. Neither init method clears the earlier results,
        /// so calling one twice duplicates every token.
        /// </summary>
        public void initNamesForSearches()
        {
            ParceNameForSearch();
            ParceNamesForSearch();
        }

        /// <summary>
        /// Splits on commas and spaces and keeps tokens longer than two characters. For example,
        /// "Aspirin C, 500" gives "aspirin", "c", "" and "500", and only "aspirin" and "500" are
        /// kept. ToLower uses the current culture.
        /// </summary>
        void ParceNameForSearch()
		{
			string[] splitWords = ItemName.ToLower().Split(new char[]{',',' '});
			for (int i = 0; i < splitWords.Length; i++)
			{
				string worrd = splitWords[i].Trim();

				if (worrd.Length > 2)
				{
                    NameList.Add(worrd);
				}
			}
		}
        /// <summary>
        /// Each comma-separated phrase becomes a key holding its own words. For example,
        /// "Acetylsalicylic acid, ASA" gives "acetylsalicylic acid" → [acetylsalicylic, acid] and
        /// "asa" → [asa]. A phrase with no word longer than two characters gets no key, and a
        /// repeated phrase appends to the same list.
        /// </summary>
        void ParceNamesForSearch()
        {
			string[] splitWords = NamesForSearch.ToLower().Split(new char[]{','});
			for (int i = 0; i < splitWords.Length; i++)
			{
				string words = splitWords[i].Trim();
				
				string[] sp = words.Split(new char[]{' '});
				for (int j = 0; j < sp.Length;j++)
				{
					string worrd = sp[j].Trim();

					if (worrd.Length > 2)
					{
						if (!NamesForSearchList.ContainsKey(words))
							NamesForSearchList.Add(words, new List<string>());
						NamesForSearchList[words].Add(worrd);
					}
				}
			}
        }


		/// <summary>
		/// Splits on spaces only and then strips punctuation from both ends, so "(adults)." becomes
		/// "adults" while "anti-inflammatory" keeps its inner hyphen. A NamesForSearch phrase that
		/// is literally "info" shares this bucket.
		/// </summary>
		void ParceInfoForSearch()
		{
			string[] splitWords = Info.ToLower().Split(new char[]{' '});
			for (int i = 0; i < splitWords.Length; i++)
			{
				string worrd = splitWords[i].Trim(new char[]{' ', ',', '-', ')', '(', '.', '!', '?'});
				if (worrd.Length > 2)
				{
					if (!NamesForSearchList.ContainsKey("info"))
						NamesForSearchList.Add("info", new List<string>());
					NamesForSearchList["info"].Add(worrd);
				}
			}

		}



		/// <summary>
		/// Two ItemInfo instances are equal when their ItemId values match, whatever their type or
		/// names; null is never equal.
		/// </summary>
		public bool Equals(ItemInfo other)
		{
			if (ReferenceEquals(other, null))
				return false;
			
			if (ReferenceEquals(this, other))
				return true;
			
			return ItemId.Equals(other.ItemId);
		}
		
		
		/// <summary>
		/// Matches Equals by hashing ItemId alone, so equal items land in the same hash bucket.
		/// </summary>
		public override int GetHashCode()
		{
			return ItemId.GetHashCode();
		}
	}

	
	/// <summary>
	/// The property names match Drugs columns, so a "SELECT * FROM Drugs" query into this type or a
	/// subclass fills them by name.
	/// </summary>
	public class DrugSmallData
	{
		public DrugSmallData()
		{
		}

		public int DrugId { get; set; }
		public string Name { get; set; }
		public string Info { get; set; }
		public int Gender { get; set; }
		public float MinCost { get; set; }
		public bool ImgData { get; set; }
		public bool DietarySupplement { get; set; }
        public bool Homeopathy { get; set; }
        public bool Psychoactive { get; set; }

        /// <summary>
        /// Returns every ManufacturerLinks row for this DrugId across all forms; no form filter is
        /// applied. DrugId is passed as a bound parameter.
        /// </summary>
        public List<ManufacturerLink> LoadManufacturersForForm()
		{
			SQLite4Unity3d.SQLiteConnection conn = DatabaseController.instance.conn;

			return conn.Query<ManufacturerLink>("SELECT * FROM ManufacturerLinks "
                                    + " WHERE DrugId=? "
                                    , DrugId);
		}
	}

    public class DrugMidleData : DrugSmallData
    {

        /// <summary>
        /// Set only by LoadCountManufacturersForForm and read by manufacturersCount while
        /// ManufacturerNames is empty.
        /// </summary>
        int _manufacturersCount = 0;

		
		///<summary>
		///	Main categories names for this drug 
		///</summary>
		public List<Category> CategoryNames = new List<Category>();
		
		/// <summary>
		/// Falls back to an empty string when no categories are loaded; categoryId below returns -1
		/// in the same case.
		/// </summary>
		public string categoryName
		{
			get {
					if (CategoryNames.Count > 0)
							return CategoryNames[0].CategoryName;
						
					return string.Empty;
			}
		}
		
		public int categoryId
		{
			get {
					if (CategoryNames.Count > 0)
							return CategoryNames[0].CategoryId;
						
					return -1;
			}
		}


		///<summary>
		///	Main namowe for this drug 
		///</summary>
		public string MainSubstName = string.Empty;
		
		///<summary>
		///	All substances for this drug 
		///</summary>
		public List<SubstanceLinkFullData> SubstanceNames = new List<SubstanceLinkFullData>();
		
		///<summary>
		///	Additional symptoms for this drug 
		///</summary>
		public List<Symptom> additionSymptoms = new List<Symptom>();
		///<summary>
		///	Main symptoms for this drug 
		///</summary>
		public List<Symptom> baseSymptoms = new List<Symptom>();
		
		/// <summary>
		/// Reads the first base symptom, so the result depends on the row order of the symptom
		/// query.
		/// </summary>
		public string baseSymptomName
		{
			get {
					if (baseSymptoms.Count > 0)
							return baseSymptoms[0].SymptomName;
						
					return string.Empty;
			}
		}
		
		public int baseSymptomId
		{
			get {
					if (baseSymptoms.Count > 0)
							return baseSymptoms[0].SymptomeId;
						
					return -1;
			}
		}

		///<summary>
		///	Manufacturers for selected form  for search engine
		///</summary>
		public List<ManufacturerLinkFullData> ManufacturerNames = new List<ManufacturerLinkFullData>();

		/// <summary>
		/// The loaded list wins over the stored count. For example, after
		/// LoadCountManufacturersForForm stores 3 with no rows loaded, this returns 3; after
		/// LoadManufacturersForForm loads 2 rows, it returns 2.
		/// </summary>
		public int manufacturersCount
		{
			get {
					if (ManufacturerNames.Count > 0)
							return ManufacturerNames.Count;
						
					return _manufacturersCount;
			}
		}
		#region midleData
		/// <summary>
		/// drugId is formatted into the SQL text. The drug must exist, because indexing [0] into an
		/// empty result throws instead of returning null, unlike getDrugFullData.
		/// </summary>
		public static DrugMidleData getDrugMidleData(int drugId)
	    {
            SQLite4Unity3d.SQLiteConnection conn = DatabaseController.instance.conn;
	        DrugMidleData df = conn.Query<DrugMidleData>(string.Format("SELECT * FROM Drugs WHERE DrugId={0}", drugId)).ToArray()[0];
	        df.LoadMidleData();
	        return df;
	    }

		/// <summary>
		/// Replaces CategoryNames and baseSymptoms. MainSubstName is set from the first Priority 1
		/// substance and is left unchanged when there is none. SubstanceNames and additionSymptoms
		/// are not loaded here.
		/// </summary>
		public void LoadMidleData()
		{
            SQLite4Unity3d.SQLiteConnection conn = DatabaseController.instance.conn;
			// Cats
			CategoryNames = conn.Query<Category>("SELECT * FROM Categories JOIN CategoryLinks USING (CategoryId) WHERE DrugId=?",
				DrugId);
			
            // Only the name and id columns are selected, so each Symptom's SymptomNamesForSearch
            // stays null and its SymptomeType stays 0.
            baseSymptoms = conn.Query<Symptom>(
				@"SELECT sympt.SymptomName as SymptomName, 
				 		sympt.SymptomeId as SymptomeId 
				 FROM Symptoms sympt 
				 JOIN SymptDrugLinks sdl ON sdl.SymptomeId = sympt.SymptomeId 
				 WHERE sdl.DrugId=? AND sdl.SymptType=?",
                DrugId, 1); // 1 - base symptom

			// Substance	
            List<SubstanceLinkFullData> substances = conn.Query<SubstanceLinkFullData>(
				@"SELECT subst.SubstanceName as SubstanceName, 
						subst.SubstanceId as SubstanceId, 
						sl.Priority as Priority, 
						sl.DrugId as DrugId 
				FROM Substances subst 
				JOIN SubstanceLinks sl ON sl.SubstanceId = subst.SubstanceId 
				WHERE sl.Priority=1 AND sl.DrugId=?",
				DrugId);
			
			// mainname
			if (substances.Count > 0)
				MainSubstName = substances[0].SubstanceName;
								
		}

		/// <summary>
		/// Loads substances of every priority, replacing SubstanceNames; MainSubstName is not
		/// touched.
		/// </summary>
		public void LoadSubstancesData()
		{

            SQLite4Unity3d.SQLiteConnection conn = DatabaseController.instance.conn;
            SubstanceNames = conn.Query<SubstanceLinkFullData>(
                                @"SELECT subst.SubstanceName as SubstanceName, 
						subst.SubstanceId as SubstanceId, 
						sl.Priority as Priority, 
						sl.DrugId as DrugId 
				FROM Substances subst 
				JOIN SubstanceLinks sl ON sl.SubstanceId = subst.SubstanceId 
				WHERE sl.DrugId=?",
                                DrugId);
		}

		/// <summary>
		/// Replaces additionSymptoms with the SymptType 2 links; as with the base symptoms, only
		/// the name and id are filled.
		/// </summary>
		public void LoadAddSymptData()
		{
            SQLite4Unity3d.SQLiteConnection conn = DatabaseController.instance.conn;
            additionSymptoms = conn.Query<Symptom>(
                                    @"SELECT sympt.SymptomName as SymptomName, 
				 		sympt.SymptomeId as SymptomeId 
				 FROM Symptoms sympt 
				 JOIN SymptDrugLinks sdl ON sdl.SymptomeId = sympt.SymptomeId 
				 WHERE sdl.DrugId=? AND sdl.SymptType=?",
                                                            DrugId, 2); // 2 - addition symptom (stops)

		}


		/// <summary>
		/// Stores the number of link rows for this drug and form without loading them, so
		/// manufacturersCount can answer cheaply.
		/// </summary>
		public void LoadCountManufacturersForForm(int formId)
		{
            SQLite4Unity3d.SQLiteConnection conn = DatabaseController.instance.conn;
			_manufacturersCount = conn.ExecuteScalar<int>(@"SELECT COUNT(manl.FormId) as count 
			 FROM ManufacturerLinks manl
			 WHERE DrugId=? AND manl.FormId=?",
				DrugId, formId);

		}

		/// <summary>
		/// LEFT JOINs keep link rows whose manufacturer, form, dosage or package row is missing;
		/// the matching name fields are then null. The result replaces ManufacturerNames.
		/// </summary>
		public void LoadManufacturersForForm( int formId)
		{
			SQLite4Unity3d.SQLiteConnection conn = DatabaseController.instance.conn;
			ManufacturerNames = conn.Query<ManufacturerLinkFullData>(@"SELECT man.ManufacturerName as ManufacturerName, 
					   form.FormName as FormName,
					   form.FormImgName as FormImgName,
					   dos.DosageName as DosageName,
					   pack.PackageName as PackageName, 
					   manl.ManufacturerId as ManufacturerId, 
					   manl.FormId as FormId, 
					   manl.DosageId as DosageId, 
					   manl.PackageId as PackageId, 
					   manl.MinCost as MinCost,
					   manl.DrugId as DrugId,
					   manl.barcode as barcode,
					   manl.itsExactBarcode as itsExactBarcode,
					   manl.ruNumber as ruNumber,
					   manl.OnlyForRecipe as OnlyForRecipe,
					   manl.Age as Age,
					   manl.AgeMonth as AgeMonth,
					   manl.Sugar as Sugar,
					   manl.ImpactOnAttention as ImpactOnAttention,
					   manl.Alcohol as Alcohol,
					   manl.allowedWhisPregnancy as allowedWhisPregnancy,
					   manl.ImportantDrug as ImportantDrug,
                       manl.linkToStore as linkToStore,
					   manl.RemoveFromSell as RemoveFromSell
			 FROM ManufacturerLinks manl
			 LEFT JOIN Manufacturers man ON man.ManufacturerId = manl.ManufacturerId
			 LEFT JOIN Forms form ON form.FormId = manl.FormId
			 LEFT JOIN Dosages dos ON dos.DosageId = manl.DosageId
			 LEFT JOIN Packages pack ON pack.PackageId = manl.PackageId
			 WHERE DrugId=? AND manl.FormId=?",
				DrugId, formId);
		}


		#endregion
    }
	
	
	/// <summary>
	/// Adds RegistrationName and NamesForSearch, which SELECT * on Drugs fills by column name;
	/// everything else is loaded by getDrugFullData.
	/// </summary>
	public class DrugFullData : DrugMidleData
	{
		public DrugFullData()
		{
		}

		public string RegistrationName { get; set; }
		public string NamesForSearch { get; set; }

        /// <summary>
        /// Returns null when no Drugs row matches, then loads every relation onto the row. drugId
        /// is formatted into the first query, and later queries use df.DrugId.
        /// </summary>
        public static DrugFullData getDrugFullData(int drugId)
        {
            
                    SQLite4Unity3d.SQLiteConnection conn = DatabaseController.instance.conn;
                var l = conn.Query<DrugFullData>(string.Format("SELECT * FROM Drugs WHERE DrugId={0}", drugId));
                if (l.Count == 0)
                    return null;
                DrugFullData df = l[0];
                
                // Cats
                df.CategoryNames = conn.Query<Category>("SELECT * FROM Categories INNER JOIN CategoryLinks USING (CategoryId) WHERE DrugId=?",
                    df.DrugId);
                
                    // Base (SymptType 1) and addition (SymptType 2) symptoms differ only in the
                    // bound type value.
                    df.baseSymptoms = conn.Query<Symptom>(
                        @"SELECT sympt.SymptomName as SymptomName, 
				 		sympt.SymptomeId as SymptomeId 
				 FROM Symptoms sympt 
				 INNER JOIN SymptDrugLinks sdl ON sdl.SymptomeId = sympt.SymptomeId 
				 WHERE sdl.DrugId=? AND sdl.SymptType=?",
                        df.DrugId, 1); // 1 - base symptom
                    df.additionSymptoms = conn.Query<Symptom>(
                        @"SELECT sympt.SymptomName as SymptomName, 
				 		sympt.SymptomeId as SymptomeId 
				 FROM Symptoms sympt 
				 INNER JOIN SymptDrugLinks sdl ON sdl.SymptomeId = sympt.SymptomeId 
				 WHERE sdl.DrugId=? AND sdl.SymptType=?",
                        df.DrugId, 2); // 2 - addition symptom
                // Loads substances of every priority; the loop below derives MainSubstName from
                // them.
                df.SubstanceNames = conn.Query<SubstanceLinkFullData>(
                                        @"SELECT subst.SubstanceName as SubstanceName, 
						subst.SubstanceId as SubstanceId, 
						sl.Priority as Priority, 
						sl.DrugId as DrugId 
				FROM Substances subst 
				INNER JOIN SubstanceLinks sl ON sl.SubstanceId = subst.SubstanceId 
				WHERE sl.DrugId=?",
                                df.DrugId);

                // Every Priority 1 row overwrites the previous one, so the last match wins,
                // whereas LoadMidleData takes the first.
                foreach (SubstanceLinkFullData sl in df.SubstanceNames)
                {
                    if (sl.Priority == 1)
                    {
                        df.MainSubstName = sl.SubstanceName;
                    }
                }

                // INNER JOINs on Manufacturers and Forms drop link rows whose manufacturer or form
                // is missing, while dosage and package stay LEFT JOINs. This differs from
                // LoadManufacturersForForm.
                string command = @"SELECT man.ManufacturerName as ManufacturerName, 
					   form.FormName as FormName,
					   form.FormImgName as FormImgName,
					   dos.DosageName as DosageName,
					   pack.PackageName as PackageName, 
					   manl.ManufacturerId as ManufacturerId, 
					   manl.FormId as FormId, 
					   manl.DosageId as DosageId, 
					   manl.PackageId as PackageId, 
					   manl.MinCost as MinCost,
					   manl.DrugId as DrugId,
					   manl.barcode as barcode,
					   manl.itsExactBarcode as itsExactBarcode,
					   manl.ruNumber as ruNumber,
					   manl.OnlyForRecipe as OnlyForRecipe,
					   manl.Age as Age,
					   manl.AgeMonth as AgeMonth,
					   manl.Sugar as Sugar,
					   manl.ImpactOnAttention as ImpactOnAttention,
					   manl.Alcohol as Alcohol,
					   manl.allowedWhisPregnancy as allowedWhisPregnancy,
					   manl.linkToStore as linkToStore,
					   manl.ImportantDrug as ImportantDrug,
					   manl.RemoveFromSell as RemoveFromSell
			 FROM ManufacturerLinks manl
			 INNER JOIN Manufacturers man ON man.ManufacturerId = manl.ManufacturerId
			 INNER JOIN Forms form ON form.FormId = manl.FormId
			 LEFT JOIN Dosages dos ON dos.DosageId = manl.DosageId
			 LEFT JOIN Packages pack ON pack.PackageId = manl.PackageId
			 WHERE DrugId=" + df.DrugId;

			
				List<ManufacturerLinkFullData> manLinks = conn.Query<ManufacturerLinkFullData>(command);
				
				// Appends to the list, which is empty on a freshly queried object, and does not
				// filter by form.
				foreach (ManufacturerLinkFullData manLink in manLinks)
				{
					df.ManufacturerNames.Add(manLink);	
				}

				
				List<Registration> registrations = conn.Query<Registration> ("SELECT * FROM Registrations JOIN RegistrationLinks USING (RegistrationId) WHERE DrugId=?",
					df.DrugId);
				
				// The last registration row wins; RegistrationName stays null when there is none.
				foreach (Registration registration in registrations)
				{
					df.RegistrationName = registration.RegistrationName;
				}
			
			return df;
        }
		
	}
	
	
	///<summary>
	///	from table CategoryLinks
	///</summary>
	///
	[SQLite4Unity3d.Table("CategoryLinks")]
	public class CategoryLink
	{
		
		/// <summary>
		/// Each row ties one category to one drug; this is the table the CategoryNames joins read
		/// through USING (CategoryId).
		/// </summary>
		public CategoryLink()
		{
		}

		[SQLite4Unity3d.PrimaryKey]
		[SQLite4Unity3d.AutoIncrement]
		public int uid { get; set; }

		[SQLite4Unity3d.Indexed]
		public int CategoryId { get; set; }
		[SQLite4Unity3d.Indexed]
		public int DrugId { get; set; }
	}

	///<summary>
	///	from table Category Closure
	///</summary>
	///
	[SQLite4Unity3d.Table("CategoryClosureTable")]
	public class CategoreyClosure
	{
		
		/// <summary>
		/// Each row pairs an ancestor category id with a descendant category id; both columns are
		/// indexed for lookups in either direction.
		/// </summary>
		public CategoreyClosure()
		{
		}

		[SQLite4Unity3d.PrimaryKey]
		[SQLite4Unity3d.AutoIncrement]
		public int uid { get; set; }

		[SQLite4Unity3d.Indexed]
		public int CategoryAncestorId { get; set; }

		[SQLite4Unity3d.Indexed]
		public int CategoryDescendantId { get; set; }
	}
	
	///<summary>
	///	 from table ManufacturerLinks
	///</summary>
	///
	[SQLite4Unity3d.Table("ManufacturerLinks")]
	public class ManufacturerLink
	{
		
		public ManufacturerLink()
		{
		}

        /// <summary>
        /// The uid column is indexed in addition to being the primary key.
        /// </summary>
        [SQLite4Unity3d.PrimaryKey]
        [SQLite4Unity3d.AutoIncrement]
        [SQLite4Unity3d.Indexed]
        public int uid { get; set; }

		/// <summary>
		/// The five foreign ids together identify a product variant; ManufacturerLinkFullData.Load
		/// looks rows up by exactly these five.
		/// </summary>
		[SQLite4Unity3d.Indexed]
		public int DrugId { get; set; }

		[SQLite4Unity3d.Indexed]
		public int ManufacturerId { get; set; }
        
        [SQLite4Unity3d.Indexed]
		public int FormId { get; set; }
        
        [SQLite4Unity3d.Indexed]
		public int DosageId { get; set; }
        
        [SQLite4Unity3d.Indexed]
		public int PackageId { get; set; }

		[SQLite4Unity3d.MaxLength(128)]
        public string barcode { get; set; }
		
		public bool itsExactBarcode { get; set; }
		
		[SQLite4Unity3d.MaxLength(128)]
        public string ruNumber { get; set; }
		
		public float MinCost { get; set; }
		
		public bool Sugar { get; set; }
		
		public bool ImpactOnAttention { get; set; }
		
		public bool Alcohol { get; set; }
		public bool allowedWhisPregnancy { get; set; }
		
		public int Age { get; set; }
		
		public int AgeMonth { get; set; }
		
		public bool OnlyForRecipe { get; set; }
		
		public bool RemoveFromSell { get; set; }
		
		/// <summary>
		/// Neither overlap nor ourMinCostUid is selected by the join queries into
		/// ManufacturerLinkFullData.
		/// </summary>
		public int overlap { get; set; }

        public string linkToStore { get; set; }
		public bool ImportantDrug { get; set; }
		public int ourMinCostUid { get; set; }
	}
	///<summary>
	///	from table RegistrationLinks
	///</summary>
	///
	[SQLite4Unity3d.Table("RegistrationLinks")]
	public class RegistrationLink
	{
		
		public RegistrationLink()
		{
		}

		[SQLite4Unity3d.PrimaryKey]
		[SQLite4Unity3d.AutoIncrement]
		public int uid { get; set; }

		[SQLite4Unity3d.Indexed]
		public int RegistrationId { get; set; }

		[SQLite4Unity3d.Indexed]
		public int DrugId { get; set; }
	}


	///<summary>
	///	from table SubstanceLinks
	///</summary>
	[SQLite4Unity3d.Table("SubstanceLinks")]
	public class SubstanceLink
	{
		
		public SubstanceLink()
		{
		}

		[SQLite4Unity3d.PrimaryKey]
		[SQLite4Unity3d.AutoIncrement]
		public int uid { get; set; }
		
		[SQLite4Unity3d.Indexed]
		public int SubstanceId { get; set; }
		
		[SQLite4Unity3d.Indexed]
		public int DrugId { get; set; }

		///<summary>
		///	 empty = 0
		///	 main substance = 1
		///	 simple no second = 2
		///	
		///</summary>
		public int Priority { get; set; }

	}
	
	/// <summary>
	/// Not mapped to a table; it is filled only through the aliased columns of the
	/// Substances/SubstanceLinks joins.
	/// </summary>
	public class SubstanceLinkFullData
	{
		public SubstanceLinkFullData()
		{
		}
		
		public int SubstanceId { get; set; }
		public string SubstanceName { get; set; }
		public int DrugId { get; set; }
		public int Priority { get; set; }
	}

	/// <summary>
	/// Man full data for Drug among all Forms
	/// </summary>
	public class ManufacturerLinkFullData
	{
		public ManufacturerLinkFullData()
		{
		}
		
		/// <summary>
		/// Property names must match the AS aliases in the join queries, because sqlite-net fills
		/// columns by name and leaves unmatched properties at their defaults.
		/// </summary>
		public int DrugId { get; set; }
		
		public int ManufacturerId { get; set; }
		
		public string ManufacturerName { get; set; }
		
		public int FormId { get; set; }
		
		public string FormName { get; set; }
		
		public string FormImgName { get; set; }
		
		public int DosageId { get; set; }
		
		public string DosageName { get; set; }
		
		public int PackageId { get; set; }
		
		public string PackageName { get; set; }
		
		public float MinCost { get; set; }
		
		public string barcode { get; set; }
		
		public bool itsExactBarcode { get; set; }
		
		public string ruNumber { get; set; }
		
		public bool OnlyForRecipe { get; set; }
		
		public int Age { get; set; }
		
		public int AgeMonth { get; set; }
		
		public bool Sugar { get; set; }
		
		public bool ImpactOnAttention { get; set; }
		
		public bool Alcohol { get; set; }
		public bool allowedWhisPregnancy { get; set; }
		public bool RemoveFromSell { get; set; }
		public string linkToStore { get; set; }
		public bool ImportantDrug { get; set; }

        /// <summary>
        /// Uses the link's five foreign ids and ignores uid, so when duplicate links share all five
        /// ids, the first row returned is used.
        /// </summary>
        public static ManufacturerLinkFullData Load(ManufacturerLink ml)
        {
            return Load(ml.DrugId, ml.FormId, ml.DosageId, ml.PackageId, ml.ManufacturerId);
        }

		/// <summary>
		/// The format arguments are ordered drugId, formId, manId, DosageId, PackageId, which
		/// differs from the parameter order; {2} is the manufacturer.
		/// </summary>
		public static ManufacturerLinkFullData Load(int drugId, int formId, int DosageId, int PackageId, int manId)
		{
            SQLite4Unity3d.SQLiteConnection conn = DatabaseController.instance.conn;
			string command = string.Format(@"SELECT man.ManufacturerName as ManufacturerName, 
					   form.FormName as FormName,
					   form.FormImgName as FormImgName,
					   dos.DosageName as DosageName,
					   pack.PackageName as PackageName, 
					   manl.ManufacturerId as ManufacturerId, 
					   manl.FormId as FormId, 
					   manl.DosageId as DosageId, 
					   manl.PackageId as PackageId, 
					   manl.MinCost as MinCost,
					   manl.DrugId as DrugId,
					   manl.barcode as barcode,
					   manl.itsExactBarcode as itsExactBarcode,
					   manl.ruNumber as ruNumber,
					   manl.OnlyForRecipe as OnlyForRecipe,
					   manl.Age as Age,
					   manl.AgeMonth as AgeMonth,
					   manl.Sugar as Sugar,
					   manl.ImpactOnAttention as ImpactOnAttention,
					   manl.Alcohol as Alcohol,
					   manl.allowedWhisPregnancy as allowedWhisPregnancy,
					   manl.RemoveFromSell as RemoveFromSell,
					   manl.ImportantDrug as ImportantDrug,
					   manl.linkToStore as linkToStore
			 FROM ManufacturerLinks manl
			 LEFT JOIN Manufacturers man ON man.ManufacturerId = manl.ManufacturerId
			 LEFT JOIN Forms form ON form.FormId = manl.FormId
			 LEFT JOIN Dosages dos ON dos.DosageId = manl.DosageId
			 LEFT JOIN Packages pack ON pack.PackageId = manl.PackageId
			 WHERE manl.DrugId={0} AND manl.FormId={1} AND manl.ManufacturerId={2} AND manl.DosageId={3} AND manl.PackageId={4} ",
				drugId, formId, manId, DosageId, PackageId);
			List<ManufacturerLinkFullData> manLinkList = conn.Query<ManufacturerLinkFullData>(command);
            // Returns null when no row matches; when several rows match, the first one returned is
            // used, because the query has no ORDER BY.
            if (manLinkList.Count == 0)
                return null;
            return manLinkList[0];
		}
	}
}
