/*
 * Formats an integer with a comma every three digits.
 */
using UnityEngine;

public static class UICommon {
	// 数値を三桁ごとに","付きで取得する
	public static string GetCommaDelimitedStr(int num)
	{
		string valstr = num.ToString();
		string retstr = string.Empty;
		
		if(valstr.Length > 3){
			// Builds the string from the right in 3-digit groups. Example with 1234567: i=3 gives
			// ",567", i=6 gives ",234,567", and i=9 passes the length, so the leading "1" is
			// prepended for "1,234,567".
			for(int i = 3; i < valstr.Length + 3; i += 3){
				if( i < valstr.Length){
					retstr = "," + valstr.Substring(valstr.Length - i,3) + retstr;
				}else{
					retstr = valstr.Substring(0,valstr.Length - (i - 3)) + retstr;
				}
			}
		}else{
			retstr = valstr;
		}
		return retstr;
	}
}
