using UnityEngine;
using System.Text.RegularExpressions;

public class Utility  {


    public static bool CheckIsUrlFormat(string strValue)
    {
        // The pattern is anchored, so it must match the whole string.
        return CheckIsFormat(@"^(http://)?([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?$", strValue);
    }

    public static bool CheckIsFormat(string strRegex, string strValue)
    {
        // Null, empty or whitespace-only input is rejected before any regex is built.
        if (strValue != null && strValue.Trim() != string.Empty)
        {
            Regex re = new Regex(strRegex);
            return re.IsMatch(strValue);
        }
        return false;
    }
}
