/*
 * Declares the row classes that SQLite4Unity3d maps to the drug reference tables, along with two
 * small holders that are not mapped to any table. Each mapped class names its table with the Table
 * attribute and has a parameterless constructor. Its properties match the table's columns by name,
 * so rows can be read into it and written from it. Link classes such as SymptDrugLink and
 * StopSymptomLink hold only foreign ids, which tie drugs, symptoms and symptomatics together.
 * DrugFormFullData and FormUseFrequncy live only in memory and bundle values that callers have
 * already loaded.
 */
using UnityEngine;

/// <summary>
/// Sits in the global namespace, outside Belbetra, and has no members other than an empty
/// constructor.
/// </summary>
public class DatabaseTables
{
    public DatabaseTables()
    {
    }
}
namespace Belbetra
{
	///<summary>
	/// Data for drug form  with manufacter
	///</summary>
	public class DrugFormFullData
	{

		/// <summary>
		/// drugData and manData hold one drug together with one of its manufacturer/form rows, as
		/// references to objects loaded elsewhere.
		/// </summary>
		public DrugMidleData drugData;
		public ManufacturerLinkFullData manData;

		/// <summary>
		/// The three search counters and searchData are stored exactly as passed; nothing in this
		/// class reads them or derives anything from them.
		/// </summary>
		public int searchOverlap;
        public int searchQueueNum;
        public int searchQueueLength;
        public ItemInfo searchData;

        /// <summary>
        /// Copies each argument into its field without validation, so null references are kept as
        /// they are.
        /// </summary>
        public DrugFormFullData(DrugMidleData _drugData, 
                                ManufacturerLinkFullData _manData,
                                ItemInfo _searchData,
                                int _searchOverlap,
                                int _searchQueueNum,
                                int _searchQueueLength )
		{
			searchOverlap = _searchOverlap;
			drugData = _drugData;
            searchData = _searchData;
			manData = _manData;
            searchQueueNum = _searchQueueNum;
            searchQueueLength = _searchQueueLength;
		}

	}

	
	/// <summary>
	/// Pairs a form's id and name with a count; the parameterless constructor leaves FormName null
	/// and both integers at 0.
	/// </summary>
	public class FormUseFrequncy
	{
		public FormUseFrequncy()
		{
		}

		public FormUseFrequncy(string _FormName, int _FormId, int __count)
		{
			FormName = _FormName;
			FormId = _FormId;
			_count = __count;
		}
		public string FormName { get; set; }
		public int FormId { get; set; }
		/// <summary>
		/// Public property despite the leading underscore; the three-argument constructor fills it
		/// from __count.
		/// </summary>
		public int _count { get; set; }
	}
}
namespace Belbetra
{
	///<summary>
	/// Base symptomatics
	///</summary>
	[SQLite4Unity3d.Table("Symptoms")]
	public class Symptom
	{
		/// <summary>
		/// Declares only the values 3 and 4. SymptomeType below is a plain int, so values outside
		/// this enum, such as the 1 and 2 its comment lists, are stored without any cast.
		/// </summary>
		public enum Type
		{
			CRITICAL = 3,
			DEADLY = 4
		}

		public Symptom()
		{
		}

		/// <summary>
		/// With AutoIncrement, SQLite assigns the id on insert and sqlite-net writes it back into
		/// this property.
		/// </summary>
		[SQLite4Unity3d.PrimaryKey]
		[SQLite4Unity3d.AutoIncrement]
		public int SymptomeId { get; set; }
		
		/// <summary>
		/// MaxLength becomes the declared column size when the table is created; SQLite does not
		/// enforce declared lengths, so longer strings are still stored.
		/// </summary>
		[SQLite4Unity3d.MaxLength(255)]
	 	public string SymptomName { get; set; }

		[SQLite4Unity3d.MaxLength(2048)]
		public string SymptomNamesForSearch { get; set; }

		public int SymptomeType { get; set; } 	// 1- base/ 2-addition
	}

	///<summary>
	///	from table Substances
	///</summary>
	[SQLite4Unity3d.Table("Substances")]
	public class Substance
	{
		public Substance()
		{
		}

		[SQLite4Unity3d.PrimaryKey]
		[SQLite4Unity3d.AutoIncrement]
		public int SubstanceId { get; set; }
		
		[SQLite4Unity3d.MaxLength(255)]
	 	public string SubstanceName { get; set; }
		[SQLite4Unity3d.MaxLength(2048)]
	 	public string SubstanceNamesForSearch { get; set; }
	}

	///<summary>
	///	from Forms table
	///</summary>
	[SQLite4Unity3d.Table("Forms")]
	public class Form
	{
		public Form()
		{
		}

		[SQLite4Unity3d.PrimaryKey]
		[SQLite4Unity3d.AutoIncrement]
		public int FormId { get; set; }
		
		[SQLite4Unity3d.MaxLength(255)]
	 	public string FormName { get; set; }

		/// <summary>
		/// Read back under the alias FormImgName by the manufacturer-link join queries in
		/// DrugMidleData and ManufacturerLinkFullData.
		/// </summary>
		[SQLite4Unity3d.MaxLength(255)]
		public string FormImgName { get; set; }

	}

	///<summary>
	///	from Dosages table
	///</summary>
	///
	[SQLite4Unity3d.Table("Dosages")]
	public class Dosage
	{
		public Dosage()
		{
		}

		[SQLite4Unity3d.PrimaryKey]
		[SQLite4Unity3d.AutoIncrement]
		public int DosageId { get; set; }
		
		[SQLite4Unity3d.MaxLength(255)]
	 	public string DosageName { get; set; }
	}

	///<summary>
	///	from Packages table
	///</summary>
	///
	[SQLite4Unity3d.Table("Packages")]
	public class Package
	{
		public Package()
		{
		}

		[SQLite4Unity3d.PrimaryKey]
		[SQLite4Unity3d.AutoIncrement]
		public int PackageId { get; set; }
		
		[SQLite4Unity3d.MaxLength(255)]
	 	public string PackageName { get; set; }

	}

	///<summary>
	///	from Registrations table
	///</summary>
	///
	[SQLite4Unity3d.Table("Registrations")]
	public class Registration
	{
		public Registration()
		{
		}

		[SQLite4Unity3d.PrimaryKey]
		[SQLite4Unity3d.AutoIncrement]
		public int RegistrationId { get; set; }
		
		[SQLite4Unity3d.MaxLength(2048)]
	 	public string RegistrationName { get; set; }
	}

	///<summary>
	///	from Manufacturers table
	///</summary>
	///
	[SQLite4Unity3d.Table("Manufacturers")]
	public class Manufacturer
	{

		public Manufacturer()
		{
		}
		
		[SQLite4Unity3d.PrimaryKey]
		[SQLite4Unity3d.AutoIncrement]
		public int ManufacturerId { get; set; }
		
		[SQLite4Unity3d.MaxLength(255)]
	 	public string ManufacturerName { get; set; }
	}

	///<summary>
	///	from Categories
	///</summary>
	///
	[SQLite4Unity3d.Table("Categories")]
	public class Category
	{
		public Category()
		{
		}

		

		[SQLite4Unity3d.PrimaryKey]
		[SQLite4Unity3d.AutoIncrement]
		public int CategoryId { get; set; }

		[SQLite4Unity3d.MaxLength(512)]
	 	public string CategoryName { get; set; }

		/// <summary>
		/// ItemInfo(Category) passes this value on as NamesForSearch and replaces null with an
		/// empty string.
		/// </summary>
		[SQLite4Unity3d.MaxLength(4096)]
		public string CategoryNamesForSearch { get; set; }

		[SQLite4Unity3d.MaxLength(256)]
		public string icon_name { get; set; }

		/// <summary>
		/// Stored as an int rather than a bool; no range is enforced here.
		/// </summary>
		public int IsPopular { get; set; }
	}

	///<summary>
	///	from Drugs
	///</summary>
	///
	[SQLite4Unity3d.Table("Drugs")]
	public class Drug
	{
		public Drug()
		{
		}

		/// <summary>
		/// Copies the listed columns only. DietarySupplement, Homeopathy and Psychoactive are not
		/// copied and keep their default false. DrugFullData's lists and RegistrationName are
		/// dropped because Drug has no columns for them.
		/// </summary>
		public Drug(DrugFullData df)
		{
			DrugId = df.DrugId;
			Name = df.Name;
			Info = df.Info;
			Gender = df.Gender;
			MinCost = df.MinCost;
			ImgData = df.ImgData;
			NamesForSearch = df.NamesForSearch;
		}
		[SQLite4Unity3d.PrimaryKey]
		[SQLite4Unity3d.AutoIncrement]
		public int DrugId { get; set; }

		[SQLite4Unity3d.MaxLength(512)]
		public string Name { get; set; }

		[SQLite4Unity3d.MaxLength(4096)]
		public string NamesForSearch { get; set; }

		
		[SQLite4Unity3d.MaxLength(4096)]
		public string Info { get; set; }

		public int Gender { get; set; }
		
		public float MinCost { get; set; }
		
		public bool ImgData { get; set; }

		public bool DietarySupplement { get; set; }
		public bool Homeopathy { get; set; }
		public bool Psychoactive { get; set; }
	}

	///<summary>
	///	Symptomatics
	///</summary>
	///
	[SQLite4Unity3d.Table("Symptomatics")]
	public class Symptomatic
	{
		public Symptomatic()
		{
		}
		[SQLite4Unity3d.Indexed]
		[SQLite4Unity3d.PrimaryKey]
		[SQLite4Unity3d.AutoIncrement]
		public int SymptomaticId { get; set; }

		/// <summary>
		/// Indexed so that symptomatics can be looked up by their base symptom; StopSymptomLink and
		/// AddSymptomLink point back here through SymptomaticId.
		/// </summary>
		[SQLite4Unity3d.Indexed]
		public int BaseSymptomeId { get; set; }
		
		public bool byPrescriptionOnly { get; set; }
	}

	///<summary>
	///	from table SymptDrugLinks
	///</summary>
	[SQLite4Unity3d.Table("SymptDrugLinks")]
	public class SymptDrugLink
	{
		public SymptDrugLink()
		{
		}

		/// <summary>
		/// uid is a surrogate key. No unique constraint covers SymptomeId and DrugId, so the same
		/// pair can appear more than once. DrugMidleData reads SymptType 1 as base symptoms and 2
		/// as addition symptoms.
		/// </summary>
		[SQLite4Unity3d.PrimaryKey]
		[SQLite4Unity3d.AutoIncrement]
		public int uid { get; set; }
		
		[SQLite4Unity3d.Indexed]
		public int SymptomeId { get; set; }
		
		[SQLite4Unity3d.Indexed]
		public int DrugId { get; set; }

		[SQLite4Unity3d.Indexed]
		public int SymptType { get; set; }
	}

	///<summary>
	///	from table StopSymptomLinks
	///</summary>
	[SQLite4Unity3d.Table("StopSymptomLinks")]
	public class StopSymptomLink
	{
		public StopSymptomLink()
		{
		}

		[SQLite4Unity3d.PrimaryKey]
		[SQLite4Unity3d.AutoIncrement]
		public int uid { get; set; }

		/// <summary>
		/// StopSymptomLink and AddSymptomLink have the same shape: each row ties one symptomatic to
		/// one symptom, and many rows per side are allowed.
		/// </summary>
		[SQLite4Unity3d.Indexed]
		public int SymptomaticId { get; set; }
		
		[SQLite4Unity3d.Indexed]
		public int SymptomeId { get; set; }
	}

	///<summary>
	///	from Symptomatics table AddSymptomLinks
	///</summary>
	[SQLite4Unity3d.Table("AddSymptomLinks")]
	public class AddSymptomLink
	{
		public AddSymptomLink()
		{
		}

		[SQLite4Unity3d.PrimaryKey]
		[SQLite4Unity3d.AutoIncrement]
		public int uid { get; set; }
		
		[SQLite4Unity3d.Indexed]
		public int SymptomaticId { get; set; }
		
		[SQLite4Unity3d.Indexed]
		public int SymptomeId { get; set; }
	}

	///<summary>
	///	from table RegionCostCoefs
	///</summary>
	///
	[SQLite4Unity3d.Table("RegionCostCoefs")]
	public class RegionCostCoef
	{
		public RegionCostCoef()
		{
		}

		[SQLite4Unity3d.PrimaryKey]
		[SQLite4Unity3d.AutoIncrement]
		[SQLite4Unity3d.Indexed]
		public int RegionCostCoefId { get; set; }
		
		/// <summary>
		/// Both text columns are indexed in addition to the key.
		/// </summary>
		[SQLite4Unity3d.MaxLength(255)]
		[SQLite4Unity3d.Indexed]
	 	public string RegionName { get; set; }
		
		[SQLite4Unity3d.MaxLength(2048)]
		[SQLite4Unity3d.Indexed]
		public string RegionInfo { get; set; }

		/// <summary>
		/// The numbered Norm/Psychoactive pairs and their Opt counterparts are plain floats;
		/// nothing in this class combines or checks them.
		/// </summary>
		public float NormCoef1 { get; set; }
		public float PsychoactiveCoef1 { get; set; }
		public float NormCoef2 { get; set; }
		public float PsychoactiveCoef2 { get; set; }
		public float NormCoef3 { get; set; }
		public float PsychoactiveCoef3 { get; set; }

		public float NormOptCoef1 { get; set; }
		public float PsychoactiveOptCoef1 { get; set; }
		public float NormOptCoef2 { get; set; }
		public float PsychoactiveOptCoef2 { get; set; }
		public float NormOptCoef3 { get; set; }
		public float PsychoactiveOptCoef3 { get; set; }


	}

	
}
