using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
namespace NiceJson
{
	/// <summary>
	/// JSON object node. Keys are unique, and values may be null.
	/// </summary>
	[System.Serializable]
	public class JsonObject : JsonNode, IEnumerable
	{
		Dictionary<string, JsonNode> m_dictionary = new Dictionary<string, JsonNode>();
		
		/// <summary>
		/// Returns a Collection of Strings containing the keys
		/// </summary>
		public Dictionary<string, JsonNode>.KeyCollection Keys
		{
			get
			{
				return m_dictionary.Keys;
			}
		}
		
		/// <summary>
		/// Returns a Collection of JsonNodes containing the Values
		/// </summary>
		public Dictionary<string, JsonNode>.ValueCollection Values
		{
			get
			{
				return m_dictionary.Values;
			}
		}
		
		/// <summary>
		/// Gets or Sets a certain JsonNode based on it's string index
		/// </summary>
		public JsonNode this[string key]
		{
			get
			{
				// Reading an absent key throws KeyNotFoundException, so check ContainsKey first
				// when the key may be missing.
				return m_dictionary[key];
			}
			set
			{
				// Setting an existing key replaces its node, while Add below throws on a duplicate
				// key.
				m_dictionary[key] = value;
			}
		}
		
		/// <summary>
		/// Adds a KeyValuePair to this object
		/// </summary>
		public void Add(string key, JsonNode value)
		{
			// Throws ArgumentException if the key already exists. Use the indexer to overwrite.
			m_dictionary.Add(key, value);
		}

		/// <summary>
		/// Removes a KeyValuePair from this object
		/// </summary>
		public bool Remove(string key)
		{
			return m_dictionary.Remove(key);
		}

		/// <summary>
		/// Returns whether the object contains the key
		/// </summary>
		public bool ContainsKey(string key)
		{
			return m_dictionary.ContainsKey(key);
		}

		/// <summary>
		/// Returns whether the object contains the value
		/// </summary>
		public bool ContainsValue(JsonNode value)
		{
			return m_dictionary.ContainsValue(value);
		}
		
		/// <summary>
		/// Clears the complete object
		/// </summary>
		public void Clear()
		{
			m_dictionary.Clear();
		}

		/// <summary>
		/// Gets the amount of items in the object
		/// </summary>
		public int Count
		{
			get
			{
				return m_dictionary.Count;
			}
		}
		
		/// <summary>
		/// Returns an IEnumerator over the KeyValuePairs for Each-Looping
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			// Each item comes out as a boxed KeyValuePair<string, JsonNode>, so foreach callers
			// must cast it.
			foreach(KeyValuePair<string, JsonNode> jsonKeyValue in m_dictionary)
			{
				yield return jsonKeyValue;
			}
		}
		
        /// <summary>
		/// Returns a IEnumerator for Each-Looping
		/// </summary>
		/// <returns>The Enumerator.</returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		
		/// <summary>
		/// Returns the object serialized as a Json String
		/// </summary>
		public override string ToJsonString()
		{
			if(this.m_dictionary == null)
			{
				return STRING_LITERAL_NULL;
			}

			StringBuilder returnValue = new StringBuilder();

			returnValue.Append('{');
			
			// Pairs are written in dictionary enumeration order, which is not guaranteed to match
			// insertion order.
			foreach(string key in m_dictionary.Keys)
			{
				returnValue.Append('\"');
				returnValue.Append(EscapeString(key));
				returnValue.Append('\"');
				returnValue.Append(':');
				// A null value is written as the null literal rather than by calling ToJsonString
				// on it.
				if (m_dictionary[key] != null)
				{
					returnValue.Append(m_dictionary[key].ToJsonString());
				}
				else
				{
					returnValue.Append(STRING_LITERAL_NULL);
				}
				// Every pair gets a trailing comma and the last one is trimmed below, e.g.
				// {"a":1,"b":2, becomes {"a":1,"b":2}. For an empty object the last character is
				// '{', so nothing is removed and the result is {}.
				returnValue.Append(',');
			}
			
			// Remove the end comma
			if (returnValue[returnValue.Length - 1] == ',')
			{
				returnValue.Remove(returnValue.Length - 1, 1);
			}
			
			returnValue.Append('}');
			
			return returnValue.ToString();
		}
	}
}
