/*
 * Read-only query layer over a bundled SQLite catalogue of drugs, forms, categories, substances,
 * symptoms and regional cost coefficients. A single shared instance opens the connection on first
 * access. Opening first copies a zipped database from streaming assets into persistent storage if
 * the file is missing or the stored version check asks for it. Lookup methods turn names into ids.
 * Symptom methods split the entered symptoms into base and additional ids, find the matching
 * Symptomatic rows and derive suggestions from them. Drug searches are iterators over deferred
 * queries that keep, for each drug and form, the cheapest manufacturer row allowed for the active
 * profile's age.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SQLite4Unity3d;
using System.IO;

namespace Belbetra
{
	/// <summary>
	/// Every query goes through the one connection held here. None of the shown methods write to
	/// the database.
	/// </summary>
	public class DatabaseController
	{
		/// <summary>
		/// Set once by the constructor and opened read-only. All queries below depend on it.
		/// </summary>
		public SQLiteConnection conn;

		/// <summary>
		/// Reading DatabasePath runs the extract step before the connection opens, so the file
		/// exists when SQLite opens it. The third argument is sqlite-net's storeDateTimeAsTicks
		/// flag.
		/// </summary>
		private DatabaseController()
		{
            conn = new SQLiteConnection(DatabasePath, SQLiteOpenFlags.ReadOnly, true);	
		}

		/// <summary>
		/// Returns the path of the database in persistent storage, extracting it there first when
		/// needed. Each read may do the extraction, but the constructor reads it only once.
		/// </summary>
		private string DatabasePath
		{
			get
			{
				// The returned path uses this name, so the unzipped archive is expected to place a
				// file with this name in persistent storage.
				string dbName = "belbetraDB.db3";
				// Extraction happens when Utils.isGreatVersion reports true for the app version
				// against Saves.dbVersion, or when the database file is absent. Otherwise the
				// existing file is reused.
				if (Utils.isGreatVersion(Application.version, Saves.dbVersion) || !File.Exists(Application.persistentDataPath + "/"+dbName))
				{
					WWW wwwOpenFile = new WWW(Application.streamingAssetsPath + "/belbetraDB.zip");
					// Blocks the calling thread until the streaming-assets read finishes. On
					// Android that folder sits inside the package, so it can't be read through
					// File.
					while (!wwwOpenFile.isDone){ }
					// On error the message is only logged, and the steps below still run with
					// whatever bytes the request holds.
					if (!string.IsNullOrEmpty(wwwOpenFile.error))
					{
						Debug.LogError("Can't read " + wwwOpenFile.error);
					}

					var filePath = Application.persistentDataPath+"/belbetraDB.zip";
				    // The archive goes to disk first because ZipUtil.Unzip takes a file path. The
				    // temporary zip is deleted right after extraction.
				    File.WriteAllBytes(filePath, wwwOpenFile.bytes);

				    ZipUtil.Unzip(filePath, Application.persistentDataPath);
				    File.Delete(filePath);

					// Recording the current app version is what stops the next launch from
					// extracting again, as long as the file still exists.
					Saves.dbVersion = Application.version;
				}

				return Application.persistentDataPath + "/" + dbName;

			}
		}

        /// <summary>
        /// Created lazily by the instance getter and kept for the life of the process.
        /// </summary>
        private static DatabaseController _instance = null;

		/// <summary>
		/// The first read builds the controller, which opens the connection and may extract the
		/// database. The check-then-create is not locked.
		/// </summary>
		public static DatabaseController instance ///< свойство
		{
			get 
			{
				if(_instance == null) 
				{
					_instance = new DatabaseController();
				}

				return _instance;
			}
		}

		public void StartDB()
		{
		}

		/// <summary>
		/// Doubles each single quote so a name can sit inside a quoted SQL literal. For example,
		/// O'Brien becomes O''Brien.
		/// </summary>
		private string escapeStr(string str)
		{
			return str.Replace("'", "''");
		}


		//Получить все формы из базы
		public List<Form> getAllForms()
		{
			return conn.Query<Form>("SELECT * FROM Forms");
		}

		//Получить названия всех регионов из базы
		public List<string> getAllRegionsNames()
		{
			// Only RegionName is selected, so the other fields of each RegionCostCoef stay at
			// their defaults. The names come back in the database's row order.
			List<string> ccRegions  = new List<string>();

			List<RegionCostCoef> tmpccRegions = conn.Query<RegionCostCoef>("SELECT RegionName FROM RegionCostCoefs");
			foreach (RegionCostCoef rg in tmpccRegions) {
				ccRegions.Add(rg.RegionName);
			}

			return ccRegions;
		}

		//Получить все популярные категории из базы
		public List<Category> getPopCategories()
		{
			// Any positive IsPopular value counts as popular.
			return conn.Query<Category>("SELECT * FROM Categories WHERE IsPopular>0");
		}

		/// <summary>
		/// Ids of zero or below return null without a query. An id with no row also returns null.
		/// </summary>
		public RegionCostCoef getRegionCCForId(int rccId)
		{
			if (rccId <= 0)
				return null;

			List<RegionCostCoef> regins = conn.Query<RegionCostCoef>(string.Format("SELECT * FROM RegionCostCoefs WHERE RegionCostCoefId={0}", rccId));

			if (regins.Count == 0)
				return null;

			return regins[0];
		}

		//получить короткие данные для препата
		//- имя, инфо, фид, пол, мин. цена, картинка
		public DrugSmallData getDrugSmallDataForId(int drugId)
		{
			// Reads a handful of Drugs columns into DrugSmallData. DISTINCT and the DrugId filter
			// leave at most the rows for that one id, and the first is returned.
			List<DrugSmallData> datas = conn.Query<DrugSmallData>(string.Format(
				"SELECT DISTINCT d.Name as Name, "+ //0
					" d.DrugId as DrugId, "+        //1
					" d.Info as Info, "+            //2
					" d.Gender as Gender, "+        //3
					" d.MinCost as MinCost, "+      //4
					" d.ImgData as ImgData, " +     //5
					" d.DietarySupplement as DietarySupplement, " + //6
					" d.Homeopathy as Homeopathy, " +               //7
					" d.Psychoactive as Psychoactive " +             //8
				"FROM Drugs d "+
				"WHERE d.DrugId= {0}", drugId
			));

			if (datas.Count == 0)
			{
				// A missing drug gives an object whose DrugId is -1 rather than null, so callers
				// must test the id.
				return new DrugSmallData() { DrugId = -1 };
			}

			return datas[0];
		}

		/// <summary>
		/// Keeps the input order and length. Null or empty names become -1, which is kept in the
		/// list and compared like any other id.
		/// </summary>
		private List<int> symptStrToIds(List<string> symptoms)
		{
			List<int> ids = new List<int>();

			for (int i=0; i<symptoms.Count; i++)
			{
				ids.Add(getSymptomIdForName(symptoms[i]));
			}

			return ids;
		}

		/// <summary>
		/// Resolves the name to an id first. A name with no id gives an id that is compared as is.
		/// </summary>
		public bool isItBaseSymptome(string symptom)
		{
			return isItBaseSymptome(getSymptomIdForName(symptom));
		}

		public bool isItBaseSymptome(int sid)
		{
			// The WHERE repeats the join condition, so only symptoms used as BaseSymptomeId by at
			// least one Symptomatic are counted. The result is 0 or 1.
			string strCommand = string.Format(
				"SELECT "+
				" COUNT (DISTINCT sympt.SymptomeId) "+ //0
				"  FROM Symptoms sympt "+
				"LEFT JOIN Symptomatics symptic "+
				" ON symptic.BaseSymptomeId = sympt.SymptomeId "+
				"WHERE symptic.BaseSymptomeId = sympt.SymptomeId "+
				"AND sympt.SymptomeId = {0} ", 
				sid);

			int nameCount = conn.ExecuteScalar<int>(strCommand);

			return nameCount > 0;
		}

		/// <summary>
		/// A name with no Symptoms row counts as not critical. Only the CRITICAL and DEADLY types
		/// return true.
		/// </summary>
		public bool isItCriticalSymptomes(string sympt)
		{
			Symptom symptom = getSymptomByName(sympt);

			if (symptom == null)
				return false;

			return symptom.SymptomeType == (int) Symptom.Type.CRITICAL || symptom.SymptomeType == (int) Symptom.Type.DEADLY;
		}

		/// <summary>
		/// Finds the symptomatics matching the entered list, then checks whether sympt is one of
		/// their stop symptoms. An empty entered list is always false.
		/// </summary>
		public bool isItStopSymptomes (List<string> symptoms, string sympt)
		{
			
			if (symptoms.Count == 0)
				return false;

			List<int> symptIds   = symptStrToIds (symptoms);
			List<int> baseSymptIds = new List<int> ();

			// Moves base symptoms out of symptIds into baseSymptIds. The i-- after RemoveAt makes
			// the next pass look at the element that slid into slot i. For example, with [5,7,9]
			// where 5 is a base symptom, the list becomes [7,9] and 7 is checked next.
			for (int i = 0; i < symptIds.Count; i++) {
				if (isItBaseSymptome (symptIds[i])) {
					baseSymptIds.Add (symptIds[i]);
					symptIds.RemoveAt (i);
					i--;
				}
			}
			List<Symptomatic> symptomatics = getSymptomaticsForSymptoms (baseSymptIds, symptIds);

			int symptId = getSymptomIdForName (sympt);
			// Runs one StopSymptomLinks query per symptomatic and returns on the first match.
			foreach (Symptomatic symptomatic in symptomatics) {

				List<StopSymptomLink> stopSymptoms = conn.Query<StopSymptomLink> (
					                                     "SELECT * FROM StopSymptomLinks WHERE SymptomaticId=?", 
					                                     symptomatic.SymptomaticId);

				foreach (StopSymptomLink stopSymptom in stopSymptoms) {
					if (symptId == stopSymptom.SymptomeId) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Finds every symptomatic that lists any entered symptom as an additional symptom, then
		/// returns the Symptoms rows of those symptomatics' base symptoms.
		/// </summary>
		public List<Symptom> getBaseSymptomsForSymptoms(List<string> symptoms)
		{
			if (symptoms.Count == 0)
				return new List<Symptom> ();

			List<int> symptIds = symptStrToIds(symptoms);

			string str = string.Format (
				"SELECT DISTINCT " +
				" ss.SymptomaticId as SymptomaticId, "+    //0
				" ss.BaseSymptomeId as BaseSymptomeId, "+  //1
				" ss.byPrescriptionOnly as byPrescriptionOnly "+ //2
				" FROM Symptomatics ss "+
				"LEFT JOIN AddSymptomLinks asl "+
				"ON ss.SymptomaticId = asl.SymptomaticId "+
				"WHERE  (");

			// Builds asl.SymptomeId=a OR asl.SymptomeId=b, and so on. The empty-list check above
			// keeps the parentheses from being empty.
			for(int i=0; i<symptIds.Count;i++)
			{
				str += string.Format(" asl.SymptomeId={0} ", symptIds[i]);

				if (i < symptIds.Count - 1)
				{
					str += " OR ";
				}
			}

			str += " )";

			List<Symptomatic> symptomatics = conn.Query<Symptomatic>(str);

			// No matching symptomatic means no base symptoms. Returning here also avoids a WHERE
			// with no condition.
			if (symptomatics.Count == 0)
				return new List<Symptom> ();

			string symptomsQuery = "SELECT * FROM Symptoms WHERE ";

			// Several symptomatics can share a base symptom. The repeated OR terms still return
			// each Symptoms row once.
			for (int i = 0; i < symptomatics.Count; i++) {
				if (i != 0) {
					symptomsQuery += " OR ";
				}
				symptomsQuery += string.Format (" SymptomeId = {0} ", symptomatics [i].BaseSymptomeId);
			}

			return conn.Query<Symptom> (symptomsQuery);
		}

		/// <summary>
		/// Suggests up to countSympt further symptoms, ranked by how many matching symptomatics
		/// mention them.
		/// </summary>
		public List<Symptom> getAddSymptomsForSymptoms(List<string> symptoms, int countSympt)
		{
			if (symptoms.Count == 0)
				return new List<Symptom> ();

			List<int> symptIds = symptStrToIds(symptoms);

			List<int> baseSymptIds = new List<int>();
			for (int i = 0; i < symptIds.Count; i++)
			{
				if (isItBaseSymptome(symptIds[i])) {
					baseSymptIds.Add (symptIds [i]);
					symptIds.RemoveAt (i);
					i--;
				}
			}
			List<Symptomatic> symptomatics = getSymptomaticsForSymptoms(baseSymptIds, symptIds);

			Dictionary<int, int> addSymptomsDict = new Dictionary<int, int>();
			// With no base symptom entered, the suggestions are base symptoms of the matched
			// symptomatics. Those already in the entered list are skipped.
			if (baseSymptIds.Count == 0)
			{
				foreach(Symptomatic symptomatic in symptomatics)
				{
					if (!symptIds.Contains(symptomatic.BaseSymptomeId))
					{
						if (addSymptomsDict.ContainsKey(symptomatic.BaseSymptomeId))
						{
							addSymptomsDict[symptomatic.BaseSymptomeId]++;
						}
						else
						{
							addSymptomsDict.Add(symptomatic.BaseSymptomeId, 1);
						}
					}
				}
			}
			else
			{
				// With a base symptom entered, the suggestions are the additional symptoms of each
				// matched symptomatic that weren't entered. Each one is counted once per
				// symptomatic listing it.
				foreach(Symptomatic symptomatic in symptomatics)
				{
					List<AddSymptomLink> addSymptoms = conn.Query<AddSymptomLink>("SELECT * FROM AddSymptomLinks WHERE SymptomaticId=?", symptomatic.SymptomaticId);

					foreach(AddSymptomLink addSymptom in addSymptoms)
					{
						if (!symptIds.Contains(addSymptom.SymptomeId) && !baseSymptIds.Contains(addSymptom.SymptomeId))
						{
							if (addSymptomsDict.ContainsKey(addSymptom.SymptomeId))
							{
								addSymptomsDict[addSymptom.SymptomeId]++;
							}
							else
							{
								addSymptomsDict.Add(addSymptom.SymptomeId, 1);
							}
						}
					}
				}
			}

			List<KeyValuePair<int,int>> sortedAddSymptomsDict = new List<KeyValuePair<int, int>> (addSymptomsDict);

			// Sorts by count, highest first. List.Sort is not stable, so the order of ties is not
			// fixed.
			sortedAddSymptomsDict.Sort (delegate(KeyValuePair<int, int> pair1,
			                  KeyValuePair<int, int> pair2) {
				return pair2.Value.CompareTo(pair1.Value);
			});
			if (sortedAddSymptomsDict.Count == 0)
			{
				return new List<Symptom> ();
			}

			string str = "SELECT * FROM Symptoms WHERE ";
			// Takes the ids of the first countSympt entries. For example, with counts {12:3, 20:2,
			// 15:1} and countSympt 2, ids 12 and 20 are queried. The rows come back in the
			// database's order, not in ranked order.
			for (int i = 0; i < countSympt && i < sortedAddSymptomsDict.Count; i++)
			{
				if (i != 0)
				{
					str += " OR ";
				}
				str += string.Format (" SymptomeId = {0} ", sortedAddSymptomsDict[i].Key);
			}

			return conn.Query<Symptom>(str);
		}

		//получить симптоматики для введенных симптомов
		private List<Symptomatic> getSymptomaticsForSymptoms(List<string> symptoms)
		{
			List<int> symptIds = symptStrToIds(symptoms);

			List<int> baseSymptIds = new List<int> ();

			for (int i = 0; i < symptIds.Count; i++) {
				if (isItBaseSymptome (symptIds[i])) {
					baseSymptIds.Add (symptIds[i]);
					symptIds.RemoveAt (i);
					i--;
				}
			}
			return getSymptomaticsForSymptoms (baseSymptIds, symptIds);
		}

		//получить симптоматики для введенных симптомов
		private List<Symptomatic> getSymptomaticsForSymptoms(List<string> baseSymptoms, List<string> addSymptoms)
		{
			List<int> baseSymptIds = symptStrToIds(baseSymptoms);
			
			List<int> addSymptIds  = symptStrToIds(addSymptoms);

			return getSymptomaticsForSymptoms(baseSymptIds, addSymptIds);
		}

		//получить симптоматики для введенных симптомов
		private List<Symptomatic> getSymptomaticsForSymptoms(List<int> baseSymptoms, List<int> addSymptoms)
		{
			if (addSymptoms.Count == 0 && baseSymptoms.Count == 0)
				return new List<Symptomatic> ();

			List<Symptomatic> symptomatics;


			// With no base symptom, candidates come only from the first additional id. The filter
			// below then checks the rest.
			if (baseSymptoms.Count == 0) {
				symptomatics = getSymptomaticsForAddOrStopSymptome (addSymptoms [0]);
			} else {
				symptomatics = getSymptomaticsForBaseSymptome (baseSymptoms);
			}

			//находим ту симптоматику, в которую входят все симптомы или допсимптомы которые мы ввели
			List<Symptomatic> resSymptomatics = new List<Symptomatic>();
			foreach(Symptomatic symptomatic in symptomatics)
			{
				// Counts how many entered additional ids this candidate lists, either as an
				// additional or as a stop symptom.
				int overlap = 0;

				List<AddSymptomLink> addSymptomLinks = conn.Query<AddSymptomLink>("SELECT * FROM AddSymptomLinks WHERE SymptomaticId=?", symptomatic.SymptomaticId);

				foreach(AddSymptomLink addSymptom in addSymptomLinks)
				{
					if (addSymptoms.Contains(addSymptom.SymptomeId))
					{
						overlap++;
					}
				}


				//dopSympts может содержать симптом типа STOP
				List<StopSymptomLink> stopSymptoms = conn.Query<StopSymptomLink>("SELECT * FROM StopSymptomLinks WHERE SymptomaticId=?", symptomatic.SymptomaticId);

				foreach(StopSymptomLink stopSymptom in stopSymptoms)
				{ 
					if (addSymptoms.Contains(stopSymptom.SymptomeId))
					{
						overlap++;
					}
				}

				// если все допсимптомы и стоп симтомы совпадают, добавляем эту симптоматику
				if (overlap == addSymptoms.Count) {
					resSymptomatics.Add(symptomatic);
				}

			}	

			return resSymptomatics;
		}

		/// <summary>
		/// Counts ManufacturerLinks rows per form for the given drugs. A drug with several rows in
		/// one form adds each of them to that form's _count.
		/// </summary>
		public List<FormUseFrequncy> getMostCommon(List<ManufacturerFindedData> drugs)
		{
			string strCommand =
				"SELECT ml.FormId as FormId, "+          //0
				" f.FormName as FormName, "+             //1
				" COUNT(ml.FormId) as _count "+            //2
				"FROM ManufacturerLinks ml "+
				"LEFT JOIN Forms f "+
				"ON f.FormId = ml.FormId "+
				"WHERE ml.DrugId in (";

			for(int i=0; i<drugs.Count; i++)
			{
				// Ids go straight into the IN list, read from each entry's ml.DrugId.
				strCommand += drugs [i].ml.DrugId.ToString ();

				if (i < drugs.Count - 1) {
					strCommand += ", ";
				}
			}

			strCommand += " ) GROUP BY ml.FormId";

			return conn.Query<FormUseFrequncy>(strCommand);
		}

        /// <summary>
        /// Returns the distinct ids of the given drugs that pass the Drugs flag filters, in the
        /// database's order.
        /// </summary>
        public List<int> getDrugIdsWhisFilter(List<ManufacturerFindedData> drugs, bool showWithDietarySupplement, bool showWithHomeopathy, bool showWithPsychoactive)
        { 
            string strCommand =
                "SELECT DISTINCT DrugId FROM Drugs WHERE DrugId in ( ";

            for (int i = 0; i < drugs.Count; i++)
            {
                strCommand += drugs[i].ml.DrugId;

                if (i < drugs.Count - 1) {
                    strCommand += ", ";
                }
            }

            strCommand += " ) ";

            // Each flag that is false adds a column=0 condition. A flag that is true leaves that
            // column unfiltered.
            if (!showWithDietarySupplement) {
                strCommand += string.Format(" AND DietarySupplement=0 ");
            }

            if (!showWithHomeopathy){
                strCommand += string.Format(" AND Homeopathy=0 ");
            }

            if (!showWithPsychoactive){
                strCommand += string.Format(" AND Psychoactive=0 ");
            }


            List<int> drugIds = new List<int>();
            List<Drug> drugsFinded = conn.Query<Drug> (strCommand);

            foreach (Drug drug in drugsFinded)
            {
                 drugIds.Add(drug.DrugId);
            }

            return drugIds;
        }

	    /// <summary>
	    /// Categories whose CategoryNamesForSearch contains the lower-cased text. Being an
	    /// iterator, none of this runs, including reading the profile age, until the caller starts
	    /// enumerating.
	    /// </summary>
	    public IEnumerable<ManufacturerLink> getDrugsForTextInCategoryI(string text)
	    {
	        string command = string.Format(
	            "SELECT " +
	            "ml.DrugId as DrugId, " + //0;
	            "ml.FormId as FormId, " + //1
	            "ml.MinCost as MinCost, " + //2
	            "ml.ManufacturerId as ManufacturerId, " + //3
	            "ml.DosageId as DosageId, " + //4
	            "ml.PackageId as PackageId, " + //5
	            "ml.barcode as barcode, " + //6
	            "ml.itsExactBarcode as itsExactBarcode, " + //7
	            "ml.ruNumber as ruNumber, " + //8
	            "ml.OnlyForRecipe as OnlyForRecipe, " + //9
	            "ml.Age as Age," + // 10
	            "ml.AgeMonth as AgeMonth, " + // 11
	            "ml.Sugar as Sugar, " + // 12
	            "ml.ImpactOnAttention as ImpactOnAttention, " + // 13
	            "ml.Alcohol as Alcohol, " + //14
	            "ml.allowedWhisPregnancy as allowedWhisPregnancy, " + // 15
	            "ml.linkToStore as linkToStore, " + // 16
	            "ml.ImportantDrug as ImportantDrug, "+ // 17
	            "ml.RemoveFromSell as RemoveFromSell "+ // 18
	            "FROM ManufacturerLinks ml "+
	            "LEFT JOIN CategoryLinks sdl "+
	            "ON ml.DrugId = sdl.DrugId " +
	            "LEFT JOIN Categories cat " +
	            "ON sdl.CategoryId = cat.CategoryId "+
	            "LEFT JOIN (select min(MinCost) as minvalue, DrugId, FormId from ManufacturerLinks GROUP BY DrugId, FormId) r " +
	            "ON ml.DrugId = r.DrugId AND ml.FormId = r.FormId AND ml.MinCost = r.minvalue " +
	            "WHERE cat.CategoryNamesForSearch LIKE ? AND ml.Age<={0} AND ml.MinCost = r.minvalue " +
	            "GROUP BY ml.DrugId, ml.FormId "
	            ,
	            Saves.getActiveProfile().age
	        );

	        // The pattern is bound as a parameter, with % on both sides for a substring match.
	        var _dbcm = conn.CreateCommand(command, "%" + text.ToLower() + "%");

	        // Rows are read from SQLite as the caller enumerates, so the connection stays busy
	        // until the enumeration ends.
	        var d = _dbcm.ExecuteDeferredQuery<ManufacturerLink>();

	        foreach (ManufacturerLink cl in d)
	        {
	            yield return cl;
	        }
	    }

	    /// <summary>
	    /// Runs one cheapest-row query per ItemInfo and pairs each row with its source item.
	    /// </summary>
	    public IEnumerable<ManufacturerSearchData> getDrugsForIdI(List<ItemInfo> result)
	    {
	        for (int i = 0; i < result.Count;)
	        {
	            string command = "SELECT " +
	                             "ml.DrugId as DrugId, " + //0;
	                             "ml.FormId as FormId, " + //1
	                             "ml.MinCost as MinCost, " + //2
	                             "ml.ManufacturerId as ManufacturerId, " + //3
	                             "ml.DosageId as DosageId, " + //4
	                             "ml.PackageId as PackageId, " + //5
	                             "ml.barcode as barcode, " + //6
	                             "ml.itsExactBarcode as itsExactBarcode, " + //7
	                             "ml.ruNumber as ruNumber, " + //8
	                             "ml.OnlyForRecipe as OnlyForRecipe, " + //9
	                             "ml.Age as Age," + // 10
	                             "ml.AgeMonth as AgeMonth, " + // 11
	                             "ml.Sugar as Sugar, " + // 12
	                             "ml.ImpactOnAttention as ImpactOnAttention, " + // 13
	                             "ml.Alcohol as Alcohol, " + //14
	                             "ml.allowedWhisPregnancy as allowedWhisPregnancy, " + // 15
	                             "ml.linkToStore as linkToStore, " + // 16
	                             "ml.ImportantDrug as ImportantDrug, " + // 17
	                             "ml.RemoveFromSell as RemoveFromSell " + // 18
	                             "FROM ManufacturerLinks ml " +
	                             "LEFT JOIN (select min(MinCost) as minvalue, DrugId, FormId from ManufacturerLinks GROUP BY DrugId, FormId) r " +
	                             "ON ml.DrugId = r.DrugId AND ml.FormId = r.FormId AND ml.MinCost = r.minvalue " +
	                             "WHERE (";


	            // The item id is appended as a number, inside parentheses that the next line
	            // closes.
	            command += " ml.DrugId = " + result[i].ItemId;

	            command += string.Format(" ) AND ml.Age<={0} AND ml.MinCost = r.minvalue GROUP BY ml.DrugId, ml.FormId ",
	                Saves.getActiveProfile().age);

	            var _dbcm = conn.CreateCommand(command);

	            var d = _dbcm.ExecuteDeferredQuery<ManufacturerLink>();

	            foreach (ManufacturerLink cl in d)
	            {
	                yield return new ManufacturerSearchData(cl, result[i]);
	            }
	            // The index moves on only after all rows of the current item are yielded, so
	            // result[i] stays the item the rows belong to.
	            i++;
	        }
	    }

	    /// <summary>
	    /// Cheapest row per drug and form for drugs linked to the category, limited by the active
	    /// profile's age.
	    /// </summary>
	    public IEnumerable<ManufacturerLink> getDrugsForCategoryI(int categoryId)
	    {
            string command = string.Format(
                "SELECT " +
                "ml.DrugId as DrugId, " + //0;
                "ml.FormId as FormId, " + //1
                "ml.MinCost as MinCost, " + //2
                "ml.ManufacturerId as ManufacturerId, " + //3
                "ml.DosageId as DosageId, " + //4
                "ml.PackageId as PackageId, " + //5
                "ml.barcode as barcode, " + //6
                "ml.itsExactBarcode as itsExactBarcode, " + //7
                "ml.ruNumber as ruNumber, " + //8
                "ml.OnlyForRecipe as OnlyForRecipe, " + //9
                "ml.Age as Age," + // 10
                "ml.AgeMonth as AgeMonth, " + // 11
                "ml.Sugar as Sugar, " + // 12
                "ml.ImpactOnAttention as ImpactOnAttention, " + // 13
                "ml.Alcohol as Alcohol, " + //14
                "ml.allowedWhisPregnancy as allowedWhisPregnancy, "+ // 15
                "ml.linkToStore as linkToStore, " + // 16
                "ml.ImportantDrug as ImportantDrug, " + // 17
                "ml.RemoveFromSell as RemoveFromSell " + // 18
                "FROM ManufacturerLinks ml " +
                "LEFT JOIN CategoryLinks cl " +
                "ON ml.DrugId = cl.DrugId " +
                "LEFT JOIN (select min(MinCost) as minvalue, DrugId, FormId from ManufacturerLinks GROUP BY DrugId, FormId) r " +
                "ON ml.DrugId = r.DrugId AND ml.FormId = r.FormId AND ml.MinCost = r.minvalue " +
                "WHERE cl.CategoryId={0} AND ml.Age<={1} AND ml.MinCost = r.minvalue " +
                "GROUP BY ml.DrugId, ml.FormId ",
                categoryId, Saves.getActiveProfile().age
            );

            // Logs the full SQL on every enumeration.
            Debug.Log("getDrugsForCategoryI command = " + command);

            var _dbcm = conn.CreateCommand(command);

            var d = _dbcm.ExecuteDeferredQuery<ManufacturerLink>();

            foreach (ManufacturerLink cl in d) 
            {
                yield return cl;
            }

	    }

		/// @note 0 - без ограничений, 1 - с сильным перекрыванием, 2 - со слабым
        public IEnumerable<ManufacturerLink> getDragsForSymptomsI (List<int> sympts, int strongOverlap = 0, int drugId = -1)
		{
			if (sympts.Count > 0) 
			{
			    // The inner query counts the SymptDrugLinks rows per drug over the given symptoms
			    // (overlapS). It keeps drugs other than drugId whose count passes the threshold,
			    // then joins back to ManufacturerLinks by uid. The outer SELECT also returns
			    // overlapS as overlap.
			    string query = "SELECT " +
			                         "ml.DrugId as DrugId, " + //0;
			                         "ml.FormId as FormId, " + //1
			                         "minCost.overlapS as overlap, "+ //minCost.overlapS 
			                         "ml.MinCost as MinCost, " + //2
			                         "ml.ManufacturerId as ManufacturerId, " + //3
			                         "ml.DosageId as DosageId, " + //4
			                         "ml.PackageId as PackageId, " + //5
			                         "ml.barcode as barcode, " + //6
			                         "ml.itsExactBarcode as itsExactBarcode, " + //7
			                         "ml.ruNumber as ruNumber, " + //8
			                         "ml.OnlyForRecipe as OnlyForRecipe, " + //9
			                         "ml.Age as Age," + // 10
			                         "ml.AgeMonth as AgeMonth, " + // 11
			                         "ml.Sugar as Sugar, " + // 12
			                         "ml.ImpactOnAttention as ImpactOnAttention, " + // 13
			                         "ml.Alcohol as Alcohol, " + //14
			                         "ml.allowedWhisPregnancy as allowedWhisPregnancy, "+ // 15
			                         "ml.linkToStore as linkToStore, " + // 16
			                         "ml.ImportantDrug as ImportantDrug, "+ // 17
			                         "ml.RemoveFromSell as RemoveFromSell "+ // 18
				                 "FROM ManufacturerLinks ml "+
			                 "INNER JOIN (" +
                             "SELECT " +
                             "ml2.DrugId as DrugId, " + //0;
                             "ml2.FormId as FormId, " + //1
                             "ml2.ourMinCostUid as ourMinCostUid, "+ //2 
			                 "sympt.overlapS as  overlapS "+
							"FROM ManufacturerLinks ml2 "+
							" INNER JOIN (select DrugId, COUNT ( DrugId ) as overlapS FROM " +
							" (select DrugId from SymptDrugLinks WHERE ";
				query+=" SymptomeId in ( ";
							for (int i=0; i < sympts.Count;i++)
							{
								query += sympts[i].ToString();
								if (i < sympts.Count -1)
								{
									query += ", ";
								}
							}

				// Allowed SymptType values: one symptom takes (1) for mode 1, (2,3) for mode 2 and
				// (1,2,3) otherwise. Several symptoms take (1,2) for mode 1 and (1,2,3) otherwise,
				// mode 2 included.
				if (sympts.Count == 1)
				{
					if (strongOverlap == 1)
					{
						query += " ) AND SymptType in (1) ";
					}
					else if (strongOverlap == 2)
					{
						query += " ) AND SymptType in (2, 3) ";
					}
					else
					{
						query += " ) AND SymptType in (1, 2, 3) ";
					}
				}
				else
				{
					if (strongOverlap == 1)
					{
						query += " ) AND SymptType in (1, 2) ";
					}
					else
					{
						query += " ) AND SymptType in (1, 2, 3) ";
					}
				}
				query +=" ) GROUP BY DrugId ) sympt ";

                    query +=" ON ml2.DrugId = sympt.DrugId WHERE";
					
					// Modes 0 and 1 need overlapS > Count-1, so every given symptom must match.
					// Mode 2 needs only overlapS > 0. For example, with [3,8] in mode 1 a drug
					// needs two matching rows, while in mode 2 one is enough. The default drugId
					// of -1 excludes only DrugId -1.
					query += string.Format(" NOT ml2.DrugId = {0} AND sympt.overlapS > {1} ", drugId, strongOverlap <= 1 ? sympts.Count - 1 : 0);

				// Grouping by ourMinCostUid, DrugId and FormId gives one row per referenced
				// cheapest row.
				query += " GROUP BY ml2.ourMinCostUid, ml2.DrugId, ml2.FormId ";

                query += " ) minCost ";
                query += " ON ml.uid = minCost.ourMinCostUid  ";

                // The age limit applies to the row the uid points to, not to the ml2 rows that
                // were counted.
                query += string.Format(" WHERE ml.Age<={0}", Saves.getActiveProfile().age);

        			Debug.Log("getDragsForSymptomsI 1 " + DateTime.UtcNow + " query = " + query);

			    
			    var _dbcm = conn.CreateCommand(query);

			    var d = _dbcm.ExecuteDeferredQuery<ManufacturerLink>();

			    foreach (ManufacturerLink cl in d)
			    {
			        yield return cl;
			    }

				Debug.Log("getDragsForSymptomsI 2 " + DateTime.UtcNow);
			}
		}
		
		//функция возвращает аналоги по симптоматике
		/// @note сначала делается поиск по симптоматике с сильным перекрыванием, если нашо забит лимит поиск прерывается
		public IEnumerable<ManufacturerLink> getAnalogsForDrugBySymptI(int drugId)
		{
			List<Symptom> sympts = getBaseSymptomeForDrugId (drugId);

			if (sympts.Count > 0)
            { 

                List<int> sympIds = new List<int>();
                foreach (Symptom symp in sympts)
                {
                    sympIds.Add(symp.SymptomeId);
                }

                int count = 0;
                // The weak query finds the strong one's rows again; each drug form is given once.
                HashSet<long> found = new HashSet<long>();
			    foreach(ManufacturerLink cl in getDragsForSymptomsI(sympIds, 1, drugId))
			    {
			        count++;
			        // The key packs DrugId into the high 32 bits and FormId into the low 32 bits.
			        // The uint cast stops a negative FormId from filling the high bits. For
			        // example, drug 5 and form 2 give 21474836482.
			        found.Add(((long)cl.DrugId << 32) | (uint)cl.FormId);
			        yield return cl;
			    }

				// The 30 counts only strong rows.
				if (count < 30)
			    { 
			        foreach(ManufacturerLink cl in getDragsForSymptomsI(sympIds, 2, drugId))
			        { 
			            if (found.Add(((long)cl.DrugId << 32) | (uint)cl.FormId))
			                yield return cl;
			        }
				}
			}
		}

        /// <summary>
        /// Cheapest row per drug and form for drugs containing the named substance, limited by
        /// profile age. A null or empty name gives id -1.
        /// </summary>
        public IEnumerable<ManufacturerLink> getDrugsDataForSubstanseI(string subst)
        {
            int substId = getSubstanceIdForName(subst);

			string command = string.Format(
                "SELECT " +
                "ml.DrugId as DrugId, " + //0;
                "ml.FormId as FormId, " + //1
                "ml.MinCost as MinCost, " + //2
                "ml.ManufacturerId as ManufacturerId, " + //3
                "ml.DosageId as DosageId, " + //4
                "ml.PackageId as PackageId, " + //5
                "ml.barcode as barcode, " + //6
                "ml.itsExactBarcode as itsExactBarcode, " + //7
                "ml.ruNumber as ruNumber, " + //8
                "ml.OnlyForRecipe as OnlyForRecipe, " + //9
                "ml.Age as Age," + // 10
                "ml.AgeMonth as AgeMonth, " + // 11
                "ml.Sugar as Sugar, " + // 12
                "ml.ImpactOnAttention as ImpactOnAttention, " + // 13
                "ml.Alcohol as Alcohol, " + //14
                "ml.allowedWhisPregnancy as allowedWhisPregnancy, "+ // 15
                "ml.linkToStore as linkToStore, " + // 16
                "ml.ImportantDrug as ImportantDrug, " + // 17
                "ml.RemoveFromSell as RemoveFromSell " + // 18
                "FROM ManufacturerLinks ml " +
                "LEFT JOIN SubstanceLinks sl " +
                "ON ml.DrugId = sl.DrugId " +
                "LEFT JOIN (select min(MinCost) as minvalue, DrugId, FormId from ManufacturerLinks GROUP BY DrugId, FormId) r " +
                "ON ml.DrugId = r.DrugId AND ml.FormId = r.FormId " +
                "AND r.minvalue = ml.MinCost " +
                "WHERE sl.SubstanceId={0} AND ml.Age<={1} AND r.minvalue = ml.MinCost " +
                "GROUP BY ml.DrugId, ml.FormId ",
				substId, Saves.getActiveProfile().age
            );

            var _dbcm = conn.CreateCommand(command);

            var d = _dbcm.ExecuteDeferredQuery<ManufacturerLink>();

            foreach (ManufacturerLink cl in d)
            {
                yield return cl;
            }
        }

        /// <summary>
        /// Drugs sharing substances with drugId, excluding drugId itself, one cheapest row per drug
        /// and form. It yields nothing when the drug has no substances.
        /// </summary>
        public IEnumerable<ManufacturerLink> getAnalogsForDrugBySubstI(int drugId)
		{
			List<Substance> substs = getSubstancesForDrug(drugId);

			if (substs.Count != 0)
			{
				string query =
									   "SELECT " +
                                       "ml.DrugId as DrugId, " + //0;
                                       "ml.FormId as FormId, " + //1
                                       "ml.MinCost as MinCost, " + //2
                                       "ml.ManufacturerId as ManufacturerId, " + //3
                                       "ml.DosageId as DosageId, " + //4
                                       "ml.PackageId as PackageId, " + //5
                                       "ml.barcode as barcode, " + //6
                                       "ml.itsExactBarcode as itsExactBarcode, " + //7
                                       "ml.ruNumber as ruNumber, " + //8
                                       "ml.OnlyForRecipe as OnlyForRecipe, " + //9
                                       "ml.Age as Age," + // 10
                                       "ml.AgeMonth as AgeMonth, " + // 11
                                       "ml.Sugar as Sugar, " + // 12
                                       "ml.ImpactOnAttention as ImpactOnAttention, " + // 13
                                       "ml.Alcohol as Alcohol, " + //14
                                       "ml.allowedWhisPregnancy as allowedWhisPregnancy, "+ // 15
                                       "ml.linkToStore as linkToStore, " + // 16
                                       "ml.ImportantDrug as ImportantDrug, " + // 17
                                       "ml.RemoveFromSell as RemoveFromSell " + // 18
                                       "FROM ManufacturerLinks ml " +
                                       "LEFT JOIN SubstanceLinks subl " +
                                       "ON ml.DrugId = subl.DrugId " +
                                       "LEFT JOIN (select min(MinCost) as minvalue, DrugId, FormId from ManufacturerLinks GROUP BY DrugId, FormId ) r " +
                                       "ON ml.DrugId = r.DrugId AND ml.FormId = r.FormId AND ml.MinCost = r.minvalue " +
                                       " WHERE ";
						
						query += string.Format(" NOT ml.DrugId = {0} AND ml.Age<={1} AND ml.MinCost = r.minvalue ", drugId, Saves.getActiveProfile().age);

						//находим субстанции которые являются главными и ищем препараты только с ними
						//если таковых не нашлось, отправляем исходные субстанции
						List<Substance> mainSubst = getBaseSubstancesForDrug(drugId);

						// If the drug has Priority 1 substances, only those are matched. Otherwise
						// all its substances are matched.
						if (mainSubst.Count > 0)
						{
							
							query += " AND ( subl.SubstanceId in (";
							for (int i = 0; i < mainSubst.Count; i++)
							{
								query += mainSubst[i].SubstanceId;
								if (i < mainSubst.Count - 1)
								{
									query += ", ";
								}
							}
							query += " ) )";
							query += " GROUP BY ml.FormId, ml.DrugId";
						}
						else
						{
							query += " AND ( subl.SubstanceId in (";
							for (int i = 0; i < substs.Count; i++)
							{
								query += substs[i].SubstanceId;
								if (i < substs.Count - 1)
								{
									query += ", ";
								}
							}
							query += " ))";
							query += " GROUP BY ml.FormId, ml.DrugId";
						}


		        var _dbcm = conn.CreateCommand(query);

		        var res = _dbcm.ExecuteDeferredQuery<ManufacturerLink>();

				foreach (ManufacturerLink ml in res)
				{
					yield return ml;
				}
			}
		}

		/// <summary>
		/// Lowest MinCost among the category's drugs. Any exception from the query returns 0.
		/// </summary>
		public float getMinCostForCategory(int categoryId)
		{
			string comand = string.Format(
				"select min(MinCost) as MinCost "+
				"FROM ("+
				"SELECT "+
				"ml.MinCost as MinCost "+
				"FROM ManufacturerLinks ml "+
				"LEFT JOIN CategoryLinks cl "+
				"ON ml.DrugId = cl.DrugId "+
				"WHERE cl.CategoryId={0}"+
				")",categoryId);
			try {
				return conn.ExecuteScalar<float>(comand);
			}
			catch(Exception) {
				
			}
			return 0;
		}

		/// <summary>
		/// Lowest MinCost among drugs sharing the drug's main substances, or all its substances
		/// when none is marked Priority 1. Unlike getAnalogsForDrugBySubstI, it doesn't exclude the
		/// drug itself and applies no age limit.
		/// </summary>
		public float getMinCostSubstAnalog(int drugId)
		{
			string comand = "select min(MinCost) as MinCost " +
				"FROM ("+
						"SELECT "+
                        "ml.MinCost as MinCost "+
                        "FROM ManufacturerLinks ml "+
                        "LEFT JOIN SubstanceLinks sl "+
                        "ON ml.DrugId = sl.DrugId "+
                        "WHERE ";

			List<Substance> mainSubst = getBaseSubstancesForDrug(drugId);

			if (mainSubst.Count > 0)
			{
				
				comand += " sl.SubstanceId in (";
				for (int i = 0; i < mainSubst.Count; i++)
				{
					comand += mainSubst[i].SubstanceId;
					if (i < mainSubst.Count - 1)
					{
						comand += ", ";
					}
				}
				// The two closing brackets end both the IN list and the FROM subquery.
				comand += " ))";
			}
			else
			{
			    List<Substance> substs = getSubstancesForDrug(drugId);
				comand += " sl.SubstanceId in (";
				for (int i = 0; i < substs.Count; i++)
				{
					comand += substs[i].SubstanceId;
					if (i < substs.Count - 1)
					{
						comand += ", ";
					}
				}
				comand += " ))";
			}

			// Any exception here, as above, returns 0.
			try {
				return conn.ExecuteScalar<float> (comand);
			}
			catch(Exception) {
				
			}
			return 0;
		}

        public List<ItemInfo> getAllDiscriptionTexts()
        {
            // Drugs with a NULL Info are also left out, since comparing NULL with '' yields NULL.
            return conn.Query<ItemInfo>("SELECT DrugId as ItemId, Name as ItemName, Info FROM Drugs WHERE NOT Info=''");
        }

        //полнотекстовый поиск, substr
        public List<ItemInfo> getAllSearchableText()
        {
            List<ItemInfo> results = new List<ItemInfo>();


            var _dbcm = conn.CreateCommand("SELECT CategoryId as ItemId, CategoryName as ItemName, CategoryNamesForSearch as NamesForSearch FROM Categories");

            var d = _dbcm.ExecuteDeferredQuery<ItemInfo>();

            foreach (ItemInfo cl in d)
            {
                cl.itemType= ItemType.ItemTypeCategory;
                results.Add(cl);
            }

            var _dbcm2 = conn.CreateCommand("SELECT DrugId as ItemId, Name as ItemName, NamesForSearch as NamesForSearch FROM Drugs");

            var d2 = _dbcm2.ExecuteDeferredQuery<ItemInfo>();

            foreach (ItemInfo cl in d2)
            {
                cl.itemType = ItemType.ItemTypeDrug;
                results.Add(cl);
            }


            var _dbcm3 = conn.CreateCommand("SELECT SymptomeId as ItemId, SymptomName as ItemName, SymptomNamesForSearch as NamesForSearch FROM Symptoms");

            var d3 = _dbcm3.ExecuteDeferredQuery<ItemInfo>();

            foreach (ItemInfo cl in d3)
            {
                cl.itemType = ItemType.ItemTypeSymptome;
                results.Add(cl);
            }

            var _dbcm4 = conn.CreateCommand("SELECT SubstanceId as ItemId, SubstanceName as ItemName, SubstanceNamesForSearch as NamesForSearch FROM Substances");

            var d4 = _dbcm4.ExecuteDeferredQuery<ItemInfo>();

            foreach (ItemInfo cl in d4)
            {
                cl.itemType = ItemType.ItemTypeSubstance;
                results.Add(cl);
            }

            return results;
        }


		/// <summary>
		/// Takes the cheapest row with this exact barcode and loads its full data. It returns null
		/// when no row has the barcode.
		/// </summary>
		public ManufacturerLinkFullData getManufacturerLinkFullDataForBarcode(string barcode)
        {

			List<ManufacturerLink> list = conn.Query<ManufacturerLink> (
				                              "SELECT * FROM ManufacturerLinks WHERE barcode=? " +
				                              "ORDER BY MinCost ASC LIMIT 1 ", barcode);

			if (list.Count > 0) {
				return ManufacturerLinkFullData.Load (list [0]);
			}

            return null;
        }


        public Substance getSubstanceForId(int id)
        {
            // The id is compared as a quoted literal.
            List<Substance> res = conn.Query<Substance>("SELECT * FROM Substances WHERE SubstanceId='" + id + "'");

            if (res.Count > 0)
            {
                return res[0];
            }

            return null;
        }

        public Substance getSubstanceForName(string name)
        {
            List<Substance> res = conn.Query<Substance>("SELECT * FROM Substances WHERE SubstanceName=?", name);

            if (res.Count > 0)
            {
                return res[0];
            }

            return null;
        }



        /// <summary>
        /// Looks up ancestors in the closure table and returns the first row SQLite yields. If
        /// several ancestors are listed, which one comes first depends on row order.
        /// </summary>
        public Category getParentCategorieForCategory(int categoryId)
		{
			List<Category> parents = conn.Query<Category>("SELECT * FROM Categories cat JOIN CategoryClosureTable cct ON " +
				"(cat.CategoryId = cct.CategoryAncestorId) WHERE CategoryDescendantId=?", categoryId);

			if (parents.Count == 0)
				return null;

			return parents[0];
		}

        /// <summary>
        /// Returns every descendant the closure table lists for the ancestor.
        /// </summary>
        public List<Category> getCategoriesForAncestor(int ancestor)
        {
            return conn.Query<Category>("SELECT * FROM Categories cat JOIN CategoryClosureTable cct ON " +
                "(cat.CategoryId = cct.CategoryDescendantId) WHERE CategoryAncestorId=?", ancestor);
        }

		/// <summary>
		/// Symptomatics that list the symptom as an additional or a stop symptom. DISTINCT folds
		/// the duplicates the two joins produce.
		/// </summary>
		public List<Symptomatic> getSymptomaticsForAddOrStopSymptome(int SymptomeId)
		{
			string str = string.Format (
				             "SELECT DISTINCT " +
				             " ss.SymptomaticId as SymptomaticId, " + //0
				             " ss.BaseSymptomeId as BaseSymptomeId, " + //1
				             " ss.byPrescriptionOnly as byPrescriptionOnly " + //2
				             " FROM Symptomatics ss "+
				             "LEFT JOIN AddSymptomLinks asl "+
				             "ON ss.SymptomaticId = asl.SymptomaticId "+
				             "LEFT JOIN StopSymptomLinks ssl "+
				             "ON ss.SymptomaticId = ssl.SymptomaticId "+
				             "WHERE asl.SymptomeId={0} OR ssl.SymptomeId={0}", SymptomeId);

			return conn.Query<Symptomatic>(str);
		}

		/// <summary>
		/// Builds BaseSymptomeId=a OR BaseSymptomeId=b, and so on. getSymptomaticsForSymptoms calls
		/// it only with a non-empty list.
		/// </summary>
		public List<Symptomatic> getSymptomaticsForBaseSymptome(List<int> SymptomeIds)
		{
			string str = "SELECT DISTINCT * FROM Symptomatics WHERE (";

			for (int i = 0; i < SymptomeIds.Count; i++)
			{
				str += string.Format ("BaseSymptomeId={0}" ,SymptomeIds [i]);
				if (i < SymptomeIds.Count - 1)
				{
					str += " OR ";
				}
			}
			str += " )";

			return conn.Query<Symptomatic>(str);
		}

		public List<Substance> getSubstancesForDrug(int DrugId)
		{
			// Only the name and id of each Substance are filled.
			string str = "SELECT DISTINCT "+
				" sub.SubstanceName as SubstanceName, " + //0
				" sub.SubstanceId as SubstanceId " + //1
				"FROM Substances sub " +
				"LEFT JOIN SubstanceLinks sl "+
				"ON sub.SubstanceId = sl.SubstanceId "+
				"WHERE sl.DrugId=? ";

			return conn.Query<Substance> (str, DrugId);
		}

		public List<Substance> getBaseSubstancesForDrug(int DrugId)
		{
			// Same as getSubstancesForDrug, limited to links with Priority 1. The substance
			// searches above treat these as the drug's main substances.
			string str = "SELECT DISTINCT "+
                        " sub.SubstanceName as SubstanceName, " + //0
                        " sub.SubstanceId as SubstanceId " + //1
                        "FROM Substances sub " +
                        "LEFT JOIN SubstanceLinks sl "+
                        "ON sub.SubstanceId = sl.SubstanceId "+
                        "WHERE sl.DrugId=? AND sl.Priority=1";
				
			return conn.Query<Substance> (str, DrugId);
		}

		public List<Symptom> getBaseSymptomeForDrugId(int DrugId)
		{
			// Symptoms linked to the drug with SymptType 1. Only the name and id are filled.
			string str = "SELECT DISTINCT "+
                        " sym.SymptomName as SymptomName, " + //0
                        " sym.SymptomeId as SymptomeId " + //1
                        "FROM SymptDrugLinks sdl "+
                        " LEFT JOIN Symptoms sym "+
                        "ON sym.SymptomeId = sdl.SymptomeId "+
                        "WHERE sdl.DrugId=? AND sdl.SymptType=1";

			return conn.Query<Symptom> (str, DrugId);
		}

		public List<Category> getCategoriesForDrugId(int DrugId)
		{
            // Only the id, name and icon name of each Category are filled.
            string str = "SELECT DISTINCT "+
                        " cat.CategoryId as CategoryId, "+
                        " cat.CategoryName as CategoryName, "+
                        " cat.icon_name as icon_name "+
                        "FROM Categories cat "+
                        " LEFT JOIN CategoryLinks cl "+
                        "ON cat.CategoryId = cl.CategoryId "+
                        "WHERE cl.DrugId=?";

			return conn.Query<Category> (str, DrugId);
		}

		/// <summary>
		/// Null or empty names return -1 without a query. Apostrophes are replaced with spaces
		/// before the name is put into the quoted literal, so O'Brien is looked up as O Brien.
		/// </summary>
		public int getDrugIdForName(string Name = null)
		{
			if (Name == null) {
				return -1;
			}

			if (Name.Length == 0) {
				return -1;
			}

			return (conn.ExecuteScalar<int> (
				string.Format("SELECT DrugId FROM Drugs WHERE Name='{0}'", Name.Replace('\'', ' '))
			));
		}

		/// <summary>
		/// Null or empty names return -1. The name itself is bound as a parameter.
		/// </summary>
		public int getRegionCCIdForName(string Name = null)
		{
			if (Name == null) {
				return -1;
			}

			if (Name.Length == 0) {
				return -1;
			}

			return (conn.ExecuteScalar<int> (
				"SELECT RegionCostCoefId FROM RegionCostCoefs WHERE RegionName=?", Name
			));
		}

		/// <summary>
		/// Null or empty names return null, and a name with no row also returns null.
		/// </summary>
		public RegionCostCoef getRegionCCForName(string Name = null)
		{
			if (Name == null) {
				return null;
			}

			if (Name.Length == 0) {
				return null;
			}

            List<RegionCostCoef> regins = conn.Query<RegionCostCoef>("SELECT * FROM RegionCostCoefs WHERE RegionName=?", Name);

            if (regins.Count == 0)
                return null;

            return regins[0];
		}


		public Category getCategoryForName(string Name = null)
		{
			if (Name == null) {
				return null;
			}

			if (Name.Length == 0) {
				return null;
			}

			List<Category> cats = conn.Query<Category> (
				"SELECT * FROM Categories WHERE CategoryName=?", Name);

			if (cats.Count == 0)
				return null;

			return cats[0];
		}

		/// <summary>
		/// Null or empty names return -1. Otherwise the result is the scalar of the first matching
		/// row.
		/// </summary>
		public int getCategoryIdForName(string Name = null)
		{
			if (Name == null) {
				return -1;
			}

			if (Name.Length == 0) {
				return -1;
			}

			return (conn.ExecuteScalar<int> (
				"SELECT CategoryId FROM Categories WHERE CategoryName=?", Name
			));
		}

		/// <summary>
		/// Null or empty names return -1. escapeStr doubles quotes so the name fits in the quoted
		/// literal.
		/// </summary>
		public int getSubstanceIdForName(string Name = null)
		{
			if (Name == null) {
				return -1;
			}

			if (Name.Length == 0) {
				return -1;
			}

			return (conn.ExecuteScalar<int> (
				string.Format("SELECT SubstanceId FROM Substances WHERE SubstanceName='{0}'", escapeStr(Name))
			));
		}

		/// <summary>
		/// Same pattern as getSubstanceIdForName. The symptom methods above rely on it to turn
		/// entered names into ids.
		/// </summary>
		public int getSymptomIdForName(string Name = null)
		{
			if (Name == null ) {
				return -1;
			}

			if (Name.Length == 0) {
				return -1;
			}

			return (conn.ExecuteScalar<int> (
				string.Format("SELECT SymptomeId FROM Symptoms WHERE SymptomName='{0}'", escapeStr(Name))
			));
		}

		/// <summary>
		/// The first row for the exact name, or null when there is none.
		/// </summary>
		public Symptom getSymptomByName(string name)
		{
			List<Symptom> symptoms = conn.Query<Symptom> ("SELECT * FROM Symptoms WHERE SymptomName =? ", name);

			if (symptoms.Count == 0)
				return null;

			return symptoms [0];
		}

		/// <summary>
		/// The first row for the id, or null when there is none.
		/// </summary>
		public Symptom getSymptomById(int id)
		{
			List<Symptom> symptoms = conn.Query<Symptom> ("SELECT * FROM Symptoms WHERE SymptomeId =? ", id);

			if (symptoms.Count == 0)
				return null;

			return symptoms [0];
		}
	}
}
