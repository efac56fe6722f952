using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Runtime.CompilerServices;

/// <summary>
/// Trigram search over the user's stored medicines, scored the same way as the drug name search.
/// </summary>
public class StorageSearchController
{
	private static StorageSearchController _instance = null;

	private List<StorageItem> words = new List<StorageItem>();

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
		// Starts a rebuild even when an index exists, for use after the stored items change.
		WinManager.instance.StartCoroutine(createIndexes());
	}

	public void createIndex()
	{
		// Nothing is rebuilt while the table holds any trigram; an empty storage leaves it empty,
		// so each call retries.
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
		this.words.Clear();
		// The list is replaced by the one from Saves rather than filled, so Clear before it
		// affects only the old list.
		this.words = Saves.getStorageItems ();

		this.ngrams.Clear();
		namesIndexBuilt = false;

		foreach(StorageItem wr in words)
		{
			if(string.IsNullOrEmpty(wr.drugName))
				continue;
			wr.initForSearch();

			for(var n = 0; n < wr.drugName.Length - 2; n++)
			{
				// Name trigrams keep their case here, while queries are lower-cased only when
				// split into words.
				var g = wr.drugName[n].ToString() + wr.drugName[n+1] + wr.drugName[n+2];

				if(!g.Contains(" ") && !g.Contains(","))
				{
					if(!ngrams.ContainsKey(g))
						this.ngrams.Add(g,new List<StorageItem>());
					
					this.ngrams[g].Add(wr);
				}
			}	

			// Category names also feed the table, so searching a category finds its stored drugs.
			if(wr.drugFullData != null)
			for(var n = 0; n < wr.drugFullData.categoryName.Length - 2; n++)
			{
				var g = wr.drugFullData.categoryName[n].ToString() + wr.drugFullData.categoryName[n+1] + wr.drugFullData.categoryName[n+2];

				if(!g.Contains(" ") && !g.Contains(","))
				{
					if(!ngrams.ContainsKey(g))
						this.ngrams.Add(g,new List<StorageItem>());

					this.ngrams[g].Add(wr);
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

		string[] _strs = typo.ToLower().Split(new char[]{',',' '});
		for (int i = 0; i < _strs.Length; i++) {
			string _typoToLower = _strs[i].Trim();
			if (_typoToLower.Length > 2) {
				args.Add (_typoToLower);
				argChars.Add (_typoToLower.ToCharArray ());
			}
		}

		List< KeyValuePair<float, StorageItem>> sorted = new List<KeyValuePair<float, StorageItem>>();
		List<StorageItem> _words = null;
		if( typo.Length > 5)
		{
			_words = new List<StorageItem>();
			for(var n = 0; n < typo.Length - 2; n++)
			{
				var g = typo[n].ToString() + typo[n+1] + typo[n+2];

				if(!g.Contains(" ") && !g.Contains(",") && ngrams.ContainsKey(g))
				{
					_words.AddRange(ngrams[g]);	
				}
			}
			_words= _words.Distinct().ToList();
		}
		else
			_words = words;

		for (int i = 0; i < _words.Count; i++)
		{
			if(string.IsNullOrEmpty(_words[i].drugName))
				continue;
			// Reset first so items that no longer match do not keep a weight from an earlier
			// search.
			_words[i].searchWeight = 0f;
			float hit = computeItemCoeff (_words [i], args, argChars, typo.Length <= 5);

			if (hit > 0) {	
				_words[i].searchWeight = hit;
				sorted.Add (new KeyValuePair<float, StorageItem> (hit, _words [i]));
			}
		}

		sorted.Sort(delegate(KeyValuePair<float, StorageItem> x, KeyValuePair<float, StorageItem> y) 
			{
				return y.Key.CompareTo(x.Key); });

		List<StorageItem> result = new List<StorageItem>();

		for (int i = 0; i < 10 && i < sorted.Count; i++) {
			result.Add (sorted [i].Value);
		}

		return result;
	}

	private  float computeItemCoeff(StorageItem word, List<string> args, List<char[]> argChars, bool charIntersect = true, bool log = false)
	{
		float result = 0f;
		int _matchCoeff1 = 0;
		int _matchCoeff3 = 0;

		for( int i = 0; i < argChars.Count; i++)
		{	
			float _coef = 1f + 0.3f * (argChars.Count - i) / argChars.Count;
			float wordHit = 0;
			
			string _wordLight = string.Empty;
			for (int j = 0; j < word.NameList.Count; j++) {
				float _coef1 = 1f + 0.7f * ((float)(word.NameList.Count - j) / (float)word.NameList.Count);
				float hit = computeWordCoeff (word.NameList [j].ToLower (), args [i], argChars [i], charIntersect, false) * _coef * _coef1;
				
				if (hit > wordHit) {
					_wordLight = word.NameList [j];
					wordHit = hit;
				}
			}

			if (wordHit > (float)args [i].Length * 1.5f) {
				_matchCoeff1++;
			}

			result += wordHit;

			float wordKeyHit = 0;

			string _key = string.Empty;
			// Unlike the drug search, these alternative names are a flat list with no key to
			// highlight.
			foreach (string _namesForSearch in word.NamesForSearchList) {
				float hit = computeWordCoeff ( _namesForSearch.ToLower (), args [i], argChars [i], charIntersect, false) * _coef;
				if (hit > wordKeyHit) {
					_key = _namesForSearch;
					wordKeyHit = hit;
				}
			}

			if (wordKeyHit > (float)args [i].Length * 1.5f) {
				_matchCoeff3++;
			}
			result += wordKeyHit * 0.55f;
		}

		if (_matchCoeff1 > 1) {
			result += 50f * _matchCoeff1 / (float)args.Count;
		}

		if (_matchCoeff3 > 1) {
			result += 30f * _matchCoeff3 / (float)args.Count;
		}

		return result;
	}

	private float computeWordCoeff(string word, string arg, char[] argChars, bool charIntersect = true, bool log = false)
	{	
		if (string.IsNullOrEmpty (word))
			return 0f;
		
		string  _typo = word.ToLower();

		var result = 0f;

		var wrongCharsCount = 0;

		for(int i = 0; i < argChars.Length; i++)
		{
			if(!_typo.Contains(argChars[i].ToString()))
			{	
				wrongCharsCount++;
				// Gives up once at least 70% of the query's characters are missing from the word.
				if(wrongCharsCount >= (argChars.Length * 0.7f))
					return 0f;
			}
			else
			{
				float charCoef = 0;
				if(_typo.Length > i)
				{
					int prevIndex = Mathf.Clamp(i -1, 0 , _typo.Length -1);
					int nextIndex = Mathf.Clamp(i + 1, 0 , _typo.Length -1);

					if(_typo[i] == argChars[i])
					{	
						charCoef = 1.7f + 1.9f * (argChars.Length - i) / argChars.Length;
					}
					else if(_typo[nextIndex] == argChars[i] || _typo[prevIndex] == argChars[i] )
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
				if(_typo.Contains(str) && argChars[i] != ' ' && argChars[i+1] != ' ' && argChars[i+2] != ' ' )
				{	
					result += 0.7f + 1.2f * (argChars.Length - i) / argChars.Length;
				}	
			}
		}

		if(_typo.Contains(arg))
		{
			result+=arg.Length * 0.5f - _typo.IndexOf(arg) * 2.5f ;
		}

		if(_typo.Equals(arg))
		{
			result +=  word.Length * 4.5f  ;
		}

		// Scores under a third of the query length drop to zero; others grow by 1 over word
		// length.
		if(result >= argChars.Length / 3f )
			return result * ( 1 +  1 /(float)_typo.Length);
		
		return 0f;
	}
}
