/*
 * Keeps a trigram index over stored items and ranks them against a typed query, with per-word
 * scoring identical to SpellCheckerOnlyTree's. createIndex builds only while the map is empty, and
 * recreateIndex starts a rebuild unconditionally. Both run createNameIndex on a worker thread
 * awaited by a WinManager coroutine, reloading items from Saves. GetVariants splits the query into
 * terms and picks candidates. It scores each candidate through computeItemCoeff and
 * computeWordCoeff, records searchWeight, and returns up to ten best.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Runtime.CompilerServices;

public class StorageSearchController
{
	private static StorageSearchController _instance = null;

	/// <summary>
	/// Replaced on each rebuild by the list from Saves; short queries score all of it.
	/// </summary>
	private List<StorageItem> items = new List<StorageItem>();

	/// <summary>
	/// Keys are taken as they appear in drugName and the category name, without case conversion. An
	/// item is added once per occurrence, so searches remove duplicates afterwards.
	/// </summary>
	private Dictionary<string, List<StorageItem>> ngrams = new Dictionary<string, List<StorageItem>>();

	bool namesIndexBuilt = false;
	private StorageSearchController() 
	{	
	}

	public static StorageSearchController instance
	{
		get 
		{
			if(_instance == null )
			{
				_instance = new StorageSearchController();
			}

			return _instance;
		}
	}

	public void recreateIndex()
	{
		WinManager.instance.StartCoroutine(createIndexes());
	}

	public void createIndex()
	{
		// Once the map has entries only recreateIndex rebuilds it.
		if (ngrams.Count != 0)
			return;
		WinManager.instance.StartCoroutine(createIndexes());
	}

	IEnumerator createIndexes()
	{
		yield return WinManager.instance.StartCoroutine (new ThreadTask (new EventDelegate (createNameIndex)).WaitFor ());
	}

	// The rebuild on the worker thread and the searches on the main thread take turns on the index.
	[MethodImpl(MethodImplOptions.Synchronized)]
	private void createNameIndex()
	{
		this.items.Clear();
		// The field is reassigned, so the index reflects what storage holds at build time.
		this.items = Saves.getStorageItems ();

		this.ngrams.Clear();
		namesIndexBuilt = false;

		foreach(StorageItem item in items)
		{
			if(string.IsNullOrEmpty(item.drugName))
				continue;
			item.initForSearch();

			for(var n = 0; n < item.drugName.Length - 2; n++)
			{
				var g = item.drugName[n].ToString() + item.drugName[n+1] + item.drugName[n+2];

				if(!g.Contains(" ") && !g.Contains(","))
				{
					if(!ngrams.ContainsKey(g))
						this.ngrams.Add(g,new List<StorageItem>());
					
					this.ngrams[g].Add(item);
				}
			}	

			// The unbraced if guards the whole loop; items without drugFullData contribute only
			// name trigrams.
			if(item.drugFullData != null)
			for(var n = 0; n < item.drugFullData.categoryName.Length - 2; n++)
			{
				var g = item.drugFullData.categoryName[n].ToString() + item.drugFullData.categoryName[n+1] + item.drugFullData.categoryName[n+2];

				if(!g.Contains(" ") && !g.Contains(","))
				{
					if(!ngrams.ContainsKey(g))
						this.ngrams.Add(g,new List<StorageItem>());

					this.ngrams[g].Add(item);
				}
			}
		}
		namesIndexBuilt = true;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	public List<StorageItem> GetVariants(string typo)
	{
		var argChars = new List<char[]>();
		var args = new List<string>();

		string[] parts = typo.ToLower().Split(new char[]{',',' '});
		for (int i = 0; i < parts.Length; i++) {
			string part = parts[i].Trim();
			if (part.Length > 2) {
				args.Add (part);
				argChars.Add (part.ToCharArray ());
			}
		}

		List< KeyValuePair<float, StorageItem>> sorted = new List<KeyValuePair<float, StorageItem>>();
		List<StorageItem> candidates = null;
		// The length test counts the whole query, spaces and commas included. Longer queries take
		// candidates from the trigram map, and shorter ones score every stored item.
		if( typo.Length > 5)
		{
			candidates = new List<StorageItem>();
			for(var n = 0; n < typo.Length - 2; n++)
			{
				var g = typo[n].ToString() + typo[n+1] + typo[n+2];

				if(!g.Contains(" ") && !g.Contains(",") && ngrams.ContainsKey(g))
				{
					candidates.AddRange(ngrams[g]);	
				}
			}
			candidates= candidates.Distinct().ToList();
		}
		else
			candidates = items;

		for (int i = 0; i < candidates.Count; i++)
		{
			if(string.IsNullOrEmpty(candidates[i].drugName))
				continue;
			// Reset first, so a candidate that scores zero does not keep a weight from an earlier
			// search.
			candidates[i].searchWeight = 0f;
			float hit = computeItemCoeff (candidates [i], args, argChars, typo.Length <= 5);

			if (hit > 0) {	
				candidates[i].searchWeight = hit;
				sorted.Add (new KeyValuePair<float, StorageItem> (hit, candidates [i]));
			}
		}

		// Sorts by score, highest first, and the loop below keeps at most ten.
		sorted.Sort(delegate(KeyValuePair<float, StorageItem> x, KeyValuePair<float, StorageItem> y) 
			{
				return y.Key.CompareTo(x.Key); });

		List<StorageItem> result = new List<StorageItem>();

		for (int i = 0; i < 10 && i < sorted.Count; i++) {
			result.Add (sorted [i].Value);
		}

		return result;
	}

	/// <summary>
	/// Per term, the best name score is weighted by term position (1.3 falling toward 1.0) and name
	/// position (1.7 falling toward 1.0). The best score over the plain NamesForSearchList strings
	/// uses only the term weight and adds 0.55 of it. Example: two four-letter terms, each with a
	/// best name score of 20, are both strong (above 6), adding 50 × 2 / 2 = 50.
	/// </summary>
	private  float computeItemCoeff(StorageItem item, List<string> args, List<char[]> argChars, bool charIntersect = true, bool log = false)
	{
		float result = 0f;
		int _matchCoeff1 = 0;
		int _matchCoeff3 = 0;

		for( int i = 0; i < argChars.Count; i++)
		{	
			float _coef = 1f + 0.3f * (argChars.Count - i) / argChars.Count;
			float wordHit = 0;
			
			string _wordLight = string.Empty;
			for (int j = 0; j < item.NameList.Count; j++) {
				float _coef1 = 1f + 0.7f * ((float)(item.NameList.Count - j) / item.NameList.Count);
				float hit = computeWordCoeff (item.NameList [j].ToLower (), args [i], argChars [i], charIntersect, false) * _coef * _coef1;
				
				if (hit > wordHit) {
					_wordLight = item.NameList [j];
					wordHit = hit;
				}
			}

			if (wordHit > args [i].Length * 1.5f) {
				_matchCoeff1++;
			}

			result += wordHit;

			float wordKeyHit = 0;

			string _key = string.Empty;
			foreach (string _namesForSearch in item.NamesForSearchList) {
				float hit = computeWordCoeff ( _namesForSearch.ToLower (), args [i], argChars [i], charIntersect, false) * _coef;
				if (hit > wordKeyHit) {
					_key = _namesForSearch;
					wordKeyHit = hit;
				}
			}

			if (wordKeyHit > args [i].Length * 1.5f) {
				_matchCoeff3++;
			}
			result += wordKeyHit * 0.55f;
		}

		if (_matchCoeff1 > 1) {
			result += 50f * _matchCoeff1 / args.Count;
		}

		if (_matchCoeff3 > 1) {
			result += 30f * _matchCoeff3 / args.Count;
		}

		return result;
	}

	/// <summary>
	/// Scores one word against one term: per-character position scores, trigram bonuses,
	/// containment and exact-match bonuses, then a length-based scale. Example: "dog" against
	/// "dogs" gives 8.9 from characters, 1.9 for "dog", 1.5 for containment at index 0, so 12.3 ×
	/// 1.25 = 15.375.
	/// </summary>
	private float computeWordCoeff(string word, string arg, char[] argChars, bool charIntersect = true, bool log = false)
	{	
		if (string.IsNullOrEmpty (word))
			return 0f;
		
		string  lowerWord = word.ToLower();

		var result = 0f;

		var wrongCharsCount = 0;

		for(int i = 0; i < argChars.Length; i++)
		{
			if(!lowerWord.Contains(argChars[i].ToString()))
			{	
				wrongCharsCount++;
				// For a five-letter term the limit is 3.5, so the fourth missing character returns
				// 0.
				if(wrongCharsCount >= (argChars.Length * 0.7f))
					return 0f;
			}
			else
			{
				float charCoef = 0;
				if(lowerWord.Length > i)
				{
					int prevIndex = Mathf.Clamp(i -1, 0 , lowerWord.Length -1);
					int nextIndex = Mathf.Clamp(i + 1, 0 , lowerWord.Length -1);

					if(lowerWord[i] == argChars[i])
					{	
						charCoef = 1.7f + 1.9f * (argChars.Length - i) / argChars.Length;
					}
					else if(lowerWord[nextIndex] == argChars[i] || lowerWord[prevIndex] == argChars[i] )
					{
						charCoef = 0.5f;
					}
				}

				if(!charIntersect)
				{	
					charCoef = 0.5f * charCoef ;
				}

				result += charCoef;
			}
		}
		for(int i = 0; i < argChars.Length - 2; i++)
		{
			var str = argChars[i].ToString() + argChars[i+1] + argChars[i+2];
			{
				if(lowerWord.Contains(str) && argChars[i] != ' ' && argChars[i+1] != ' ' && argChars[i+2] != ' ' )
				{	
					result += 0.7f + 1.2f * (argChars.Length - i) / argChars.Length;
				}	
			}
		}

		if(lowerWord.Contains(arg))
		{
			// A term found late in the word can make this negative, such as a four-letter term at
			// index 3 giving 2 - 7.5 = -5.5.
			result+=arg.Length * 0.5f - lowerWord.IndexOf(arg) * 2.5f ;
		}

		if(lowerWord.Equals(arg))
		{
			result +=  word.Length * 4.5f  ;
		}

		// Totals below a third of the term length count as no match; the rest are boosted by 1 +
		// 1/length.
		if(result >= argChars.Length / 3f )
			return result * ( 1 +  1 /(float)lowerWord.Length);
		
		return 0f;
	}
}
