/*
 * Base for JSON nodes: each node renders itself through ToJsonString, and EscapeString
 * backslash-escapes quotes, backslashes and control characters for JSON string output.
 */
using System;
using System.Text;
namespace NiceJson
{
	/// <summary>
	/// Base of the JSON nodes.
	/// </summary>
	[Serializable]
	public abstract class JsonNode
	{
		protected const string STRING_LITERAL_NULL = "null";
		protected const string STRING_LITERAL_TRUE = "true";
		protected const string STRING_LITERAL_FALSE = "false";

		public abstract string ToJsonString();

		protected static string EscapeString(string str)
		{
			StringBuilder sb = new StringBuilder(str.Length);
			foreach (char c in str)
			{
				switch (c)
				{
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				default:
					if (c < ' ')
						sb.Append("\\u").Append(((int)c).ToString("x4"));
					else
						sb.Append(c);
					break;
				}
			}
			return sb.ToString();
		}
	}
}
