/*
 * Builds trigram indexes over searchable item names and descriptions, and ranks items against a
 * typed query with fuzzy scoring. createIndex runs the name build and then the description build
 * on worker threads, each awaited by a coroutine hosted on WinManager. GetVariants scores names
 * synchronously and returns up to ten items. GetVariantsFullSearch is a coroutine that waits for
 * the description index, scores description keys and appends up to thirty items to the caller's
 * list. Both split the query on commas and spaces into lower-cased terms longer than two
 * characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Runtime.CompilerServices;

public class SpellCheckerOnlyTree
{
	private static SpellCheckerOnlyTree _instance = null;

	/// <summary>
	/// Every item loaded by the name build; GetVariants scans all of them when the query is five
	/// characters or shorter.
	/// </summary>
	private List<Belbetra.ItemInfo> words = new List<Belbetra.ItemInfo>();

	/// <summary>
	/// Maps each three-character sequence without a space or comma, taken from the lower-cased name
	/// and from NamesForSearch, to the items containing it. An item is added once per occurrence,
	/// so searches remove duplicates afterwards.
	/// </summary>
	private Dictionary<string, List<Belbetra.ItemInfo>> ngrams = new Dictionary<string, List<Belbetra.ItemInfo>>();
	/// <summary>
	/// The same mapping built from lower-cased description text; only GetVariantsFullSearch reads
	/// it.
	/// </summary>
	private Dictionary<string, List<Belbetra.ItemInfo>> infoNgrams = new Dictionary<string, List<Belbetra.ItemInfo>>();

	/// <summary>
	/// Each build sets its flag false when it starts and true when it finishes; the full search
	/// polls infoIndexBuilt.
	/// </summary>
	bool infoIndexBuilt = false, namesIndexBuilt = false;
	private SpellCheckerOnlyTree() 
	{	
	}

	public static SpellCheckerOnlyTree instance
	{
		get 
		{
			if(_instance == null )
			{
				_instance = new SpellCheckerOnlyTree();
			}

			return _instance;
		}
	}

	public void createIndex()
	{
		// Once the name build has loaded items, later calls return without rebuilding.
		if (this.words.Count != 0)
			return;
		
		WinManager.instance.StartCoroutine(createIndexes());
	}

	IEnumerator createIndexes()
	{
		// The second yield starts the description build only after the name build's task has
		// finished.
		yield return WinManager.instance.StartCoroutine (new ThreadTask (new EventDelegate (createNameIndex)).WaitFor ());
		yield return WinManager.instance.StartCoroutine (new ThreadTask (new EventDelegate (createInfoIndex)).WaitFor ());
	}


	// The build on the worker thread and the searches on the main thread take turns on the index.
	[MethodImpl(MethodImplOptions.Synchronized)]
	private void createNameIndex()
	{
		this.words.Clear();
		this.words.AddRange(Belbetra.DatabaseController.instance.getAllSearchableText());

		this.ngrams.Clear();
		namesIndexBuilt = false;

		foreach(Belbetra.ItemInfo wr in words)
		{
			if(string.IsNullOrEmpty(wr.ItemName))
				continue;
			wr.initNamesForSearches();
			string str = wr.ItemName.ToLower();

			// Stopping at Length - 2 keeps n+2 in range, so a name shorter than three characters
			// adds nothing. Example: "hello" gives hel, ell, llo.
			for(var n = 0; n < str.Length - 2; n++)
			{
				var g = str[n].ToString() + str[n+1] + str[n+2];

				// Sequences spanning a space or comma are skipped, so keys come from within single
				// words, matching how the query is split.
				if(!g.Contains(" ") && !g.Contains(","))
				{
					if(!ngrams.ContainsKey(g))
						this.ngrams.Add(g,new List<Belbetra.ItemInfo>());
					
					this.ngrams[g].Add(wr);
				}
			}	

			for(var n = 0; n < wr.NamesForSearch.Length - 2; n++)
			{
				var g = wr.NamesForSearch[n].ToString() + wr.NamesForSearch[n+1] + wr.NamesForSearch[n+2];

				if(!g.Contains(" ") && !g.Contains(","))
				{
					if(!ngrams.ContainsKey(g))
						this.ngrams.Add(g,new List<Belbetra.ItemInfo>());

					this.ngrams[g].Add(wr);
				}
			}
		}
		namesIndexBuilt = true;
	}

	private void createInfoIndex()
	{
		infoNgrams.Clear();
		infoIndexBuilt = false;
		// Description items are kept only through infoNgrams; the words field is left as the name
		// build set it.
		List<Belbetra.ItemInfo> words = Belbetra.DatabaseController.instance.getAllDiscriptionTexts();

		foreach(Belbetra.ItemInfo wr in words)
		{
			if(string.IsNullOrEmpty(wr.Info))
				continue;
				
			wr.initInfoForSearches();
			// Description trigrams are lower-cased, like names and the query's.
			for(var n = 0; n < wr.Info.Length - 2; n++)
			{
				var g = (wr.Info[n].ToString() + wr.Info[n+1] + wr.Info[n+2]).ToLower();

				if(!g.Contains(" ") && !g.Contains(","))
				{
					if(!infoNgrams.ContainsKey(g))
						this.infoNgrams.Add(g,new List<Belbetra.ItemInfo>());

					this.infoNgrams[g].Add(wr);
				}
			}

		}
		infoIndexBuilt = true;
	}

	public IEnumerator GetVariantsFullSearch(string typo, List<Belbetra.ItemInfo> result)
	{
		// Waits a frame at a time until the description build finishes, so a search started right
		// after createIndex does not read a half-built map.
		while(!infoIndexBuilt)
			yield return null;
		var _words = new List<Belbetra.ItemInfo>();

		// Candidates are items sharing at least one lower-cased query trigram with their
		// description.
		for(var n = 0; n < typo.Length - 2; n++)
		{
			var g = (typo[n].ToString() + typo[n+1] + typo[n+2]).ToLower();

			if(!g.Contains(" ") && !g.Contains(",") && infoNgrams.ContainsKey(g))
			{
				_words.AddRange(infoNgrams[g]);	
			}
		}
		// Yields between steps and every tenth item spread the work over frames.
		yield return new WaitForEndOfFrame();
		_words= _words.Distinct().ToList();
		yield return new WaitForEndOfFrame();
		List< KeyValuePair<float, Belbetra.ItemInfo>> sorted = new List<KeyValuePair<float, Belbetra.ItemInfo>>();


		var args = new List<string>();
		string[] _strs = typo.ToLower().Split(new char[]{',',' '});
		for (int i = 0; i < _strs.Length; i++) {
			string _typoToLower = _strs[i].Trim();
			if (_typoToLower.Length > 2) {
				args.Add (_typoToLower);
			}
		}
		for (int i = 0; i < _words.Count; i++)
		{
			if(string.IsNullOrEmpty(_words[i].Info))
				continue;
			float hit = computeItemInfoCoeff (_words [i], args, typo.Length <= 5);

			if(hit > 0)
			{	
				_words[i].searchWeight = hit;
				sorted.Add( new KeyValuePair<float, Belbetra.ItemInfo>(hit, _words[i]) );
			}

			if (i % 10 == 0)
				yield return new UnityEngine.WaitForEndOfFrame ();
		}

		// Sorts by score, highest first.
		sorted.Sort(delegate(KeyValuePair<float, Belbetra.ItemInfo> x, KeyValuePair<float, Belbetra.ItemInfo> y) 
			{
				return y.Key.CompareTo(x.Key); });
		
		yield return new WaitForEndOfFrame();
		// Appends the top thirty at most to the caller's list, which is the coroutine's only
		// output.
		for (int i = 0; i < 30 && i < sorted.Count; i++) 
		{
			result.Add (sorted [i].Value);

			if (i % 10 == 0)
				yield return new WaitForEndOfFrame ();
		}
	}

	/// <summary>
	/// For each query term, finds the best match by edit distance among all strings in
	/// NamesForSearchList and sums these over the terms. A string within distance 2 scores (2 -
	/// distance) × its length × a term weight, so distance 2 scores zero. The weight is 1 + 0.3 ×
	/// (terms - i) / terms, so it is 1.3 for the first term and falls toward 1.0. Example: with two
	/// terms, an exact match of the first term against a six-letter string scores 2 × 6 × 1.3 =
	/// 15.6.
	/// </summary>
	private  float computeItemInfoCoeff(Belbetra.ItemInfo word, List<string> args, bool charIntersect = true, bool log = false)
	{
		float result = 0f;
		word.NamesForSearchLight = string.Empty;
		for( int i = 0; i < args.Count; i++)
		{	
			float _coef = 1f + 0.3f * (args.Count - i) / args.Count;
			float _result = 0;
			foreach (KeyValuePair<string,List<string>> _key in word.NamesForSearchList) {
				for (int j = 0; j < _key.Value.Count; j++) {
					int _leven = levenshteinDistance (_key.Value [j].ToLower (), args [i]);

					if ( _leven <=2) {
						float _hit = (2 - _leven) * _key.Value [j].Length * _coef ;

						if (_hit > _result) {
							_result = _hit;
							// NamesForSearchLight, cleared above, collects strings whose score
							// beats the term's length.
							if (_result > args [i].Length) {
								word.NamesForSearchLight += " " + _key.Value [j];
							}
						}
					}

				}
			}
			result += _result;
		}
		return result;
	}


	/// <summary>
	/// Lower-cases the query, splits it into terms, picks candidates, scores each name with
	/// computeItemCoeff, applies the type and name bonuses, and returns the ten best.
	/// </summary>
	[MethodImpl(MethodImplOptions.Synchronized)]
	public List<Belbetra.ItemInfo> GetVariants(string typo, Belbetra.ItemType itemType = Belbetra.ItemType.ItemTypeFullSearch, float wrongTypeCoef = 0.5f)
	{
		typo = typo.ToLower();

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

		List< KeyValuePair<float, Belbetra.ItemInfo>> sorted = new List<KeyValuePair<float, Belbetra.ItemInfo>>();
		List<Belbetra.ItemInfo> _words = null;
		// The length test counts the whole query, spaces and commas included. Longer queries take
		// candidates from the name trigram map; shorter ones score every loaded item.
		if( typo.Length > 5)
		{
			_words = new List<Belbetra.ItemInfo>();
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
			if(string.IsNullOrEmpty(_words[i].ItemName))
				continue;
			// When wrongTypeCoef is below 0.01 and a specific type is requested, items of other
			// types are skipped rather than scored toward zero.
			if(wrongTypeCoef < 0.01f && _words[i].itemType != itemType && itemType != Belbetra.ItemType.ItemTypeFullSearch ) continue;
			float hit = computeItemCoeff (_words [i], args, argChars, typo.Length <= 5);

			if (itemType != Belbetra.ItemType.ItemTypeFullSearch && itemType != _words [i].itemType) {
				hit *= wrongTypeCoef;
			}

			// An exact name match adds 50, a name starting with the query adds 300 / name length,
			// and every scoring item adds 30 / name length. Example: query "cold" on name "cold"
			// with base 10 gives 10 + 50 + 75 + 7.5 = 142.5.
			if (hit > 0) {	
				if (_words [i].ItemName.ToLower ().Equals (typo)) {
					hit += 50;
				}

				if (_words [i].ItemName.ToLower ().IndexOf (typo) == 0) {
					hit += 300f / _words [i].ItemName.Length;
				} 

				hit += 30f / _words [i].ItemName.Length;

				sorted.Add (new KeyValuePair<float, Belbetra.ItemInfo> (hit, _words [i]));
			}
		}


		sorted.Sort(delegate(KeyValuePair<float, Belbetra.ItemInfo> x, KeyValuePair<float, Belbetra.ItemInfo> y) 
		{
			return y.Key.CompareTo(x.Key); });

		List<Belbetra.ItemInfo> result = new List<Belbetra.ItemInfo>();

		for (int i = 0; i < 10 && i < sorted.Count; i++) {
			result.Add (sorted [i].Value);
		}

		return result;
	}


	/// <summary>
	/// For each term, takes the best computeWordCoeff over NameList and the best over the
	/// NamesForSearchList strings. Name scores are weighted by term position (1.3 falling toward
	/// 1.0) and by name position (1.7 for the first name, falling toward 1.0); key scores use only
	/// the term weight and are then multiplied by 0.55. A term whose best score exceeds 1.5 × its
	/// length is a strong match. Two or more strong name matches add 50 × count / terms, and two or
	/// more strong key matches add 30 × count / terms.
	/// </summary>
	private  float computeItemCoeff(Belbetra.ItemInfo word, List<string> args, List<char[]> argChars, bool charIntersect = true, bool log = false)
	{
		float result = 0f;

		int _matchCoeff1 = 0;
		int _matchCoeff3 = 0;

		for( int i = 0; i < argChars.Count; i++)
		{	
			float _coef = 1f + 0.3f * (argChars.Count - i) / argChars.Count;
			float wordHit = 0;

			for (int j = 0; j < word.NameList.Count; j++) {
				float _coef1 = 1f + 0.7f * ((float)(word.NameList.Count - j) / word.NameList.Count);
				float hit = computeWordCoeff (word.NameList [j].ToLower (), args [i], argChars [i], charIntersect, false) * _coef * _coef1;

				if (hit > wordHit) {
					// The best name for the last term with a positive score is left in
					// ItemNameForLight.
					word.ItemNameForLight = word.NameList [j];
					wordHit = hit;
				}
			}

			if (wordHit > args [i].Length * 1.5f) {
				_matchCoeff1++;
			}

			result += wordHit;

			float wordKeyHit = 0;

			foreach (KeyValuePair<string,List<string>> _keys in word.NamesForSearchList) {
				foreach (string _namesForSearch in _keys.Value) {
					float hit = computeWordCoeff (_namesForSearch.ToLower (), args [i], argChars [i], charIntersect, false) * _coef;
					if (hit > wordKeyHit) {
						wordKeyHit = hit;

						// The half-length test uses integer division, so a five-letter term needs
						// a key score above 2 and above the name score.
						if (wordKeyHit > argChars [i].Length / 2 && wordKeyHit > wordHit) {
							word.NamesForSearchLight = _keys.Key;
						}
					}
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
	/// Scores one word against one term. A term character absent from the word counts as wrong, and
	/// 0 is returned once wrong characters reach 70% of the term length. A present character scores
	/// 1.7 + 1.9 × (len - i) / len at the same position and 0.5 one position off, halved when
	/// charIntersect is false. Each term trigram found in the word adds 0.7 + 1.2 × (len - i) /
	/// len. Containing the term adds 0.5 × its length minus 2.5 × its index, and an exact match
	/// adds 4.5 × length. Example: "cat" against "cat" gives 8.9 + 1.9 + 1.5 + 13.5 = 25.8, scaled
	/// by 4/3 to 34.4.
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
			result+=arg.Length * 0.5f - lowerWord.IndexOf(arg) * 2.5f ;
		}

		if(lowerWord.Equals(arg))
		{
			result +=  word.Length * 4.5f  ;
		}

		// Totals below a third of the term length count as no match; the rest get a 1 + 1/length
		// boost that favours short words.
		if(result >= argChars.Length / 3f )
			return result * ( 1 +  1 /(float)lowerWord.Length);
		
		return 0f;
	}

	/// <summary>
	/// Edit distance: each cell holds the fewest insertions, deletions or substitutions that turn
	/// the first i characters of s1 into the first j of s2. The comparison is case-sensitive, so
	/// callers pass lower-cased strings. Example: "kitten" to "sitting" is 3.
	/// </summary>
	public static int levenshteinDistance(string s1, string s2)
	{
		int[,] matrix = new int[s1.Length + 1, s2.Length + 1];

		// initilize the matrix with 0
		for (int i = 0; i < s1.Length + 1; i++)
			for (int j = 0; j < s2.Length + 1; j++)
				matrix[i, j] = 0;

		// fill in the first row of the matrix with sequence of digits from 1 to s1.Length
		for (int i = 1; i < s1.Length + 1; i++)
			matrix[i, 0] = i;

		// fill in the first column of the matrix with sequence of digits from 1 to s2.Length
		for (int j = 1; j < s2.Length + 1; j++)
			matrix[0, j] = j;

		for (int i = 1; i < s1.Length + 1; i++)
			for (int j = 1; j < s2.Length + 1; j++)
			{
				int m;
				if (s1[i - 1] == s2[j - 1])
					m = 0;
				else
					m = 1;

				// Deletion, insertion, or substitution, where a substitution costs nothing when
				// the characters match.
				matrix[i, j] = min3(matrix[i - 1, j] + 1, matrix[i, j - 1] + 1, matrix[i - 1, j - 1] + m);
			}

		return matrix[s1.Length, s2.Length];
	}

	private static int min3(int d1, int d2, int d3)
	{
		int min = d1;
		if (d2 < min)
			min = d2;
		if (d3 < min)
			min = d3;
		return min;
	}
}
