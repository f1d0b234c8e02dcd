/*
 * Helpers that build a shuffled array of indices and read a named text data file.
 */
using UnityEngine;
using System.IO;
using System.Text;

public class Util
{
	/// <summary>
	/// 改良シャッフル
	/// 0からlength-1までの添字をシャッフルした配列を返す
	/// </summary>
	public static int[] RandomShuffule(int length)
	{
		// Picks an index from 0 to length-2, since the int overload of Range excludes its max. The
		// next loop swaps each slot with it before the main shuffle.
		var rnd = Random.Range(0, length - 1);
		
		int[] rndList = new int[length];
		for (int i = 0; i < rndList.Length; i++)
		{
			rndList[i] = i;
		}
		for (int i = 0; i < rndList.Length; i++)
		{
			int randum = rndList[i];
			rndList[i] = rndList[rnd];
			rndList[rnd] = randum;
		}
		// Walks from the end, swapping each slot with one chosen by scaling Random.value by j+1
		// and truncating. For example, j=4 with a value of 0.5 gives index 2.
		for (int j = rndList.Length - 1; j > 0; j--)
		{
			int num = (int)(((float)j + 1f) * Random.value);
			int num2 = rndList[j];
			rndList[j] = rndList[num];
			rndList[num] = num2;
		}
		return rndList;
	}

	public static string LoadCSV(string strFileName)
	{
		string data = string.Empty;

		// With the local flag set, the file under Application.dataPath is read, and any exception
		// is logged and leaves the empty string as the result. Otherwise the text asset is loaded
		// from Resources under Database.
		if (GameSetting.READ_LOCAL_CSV)
		{
			//テキストファイルからストリームを作成します。
			FileInfo fi = new FileInfo(Application.dataPath + "/" + strFileName + ".txt");
			try
			{
				//ストリームを開く
				using (StreamReader sr = new StreamReader(fi.OpenRead(), Encoding.UTF8))
				{
					//すべて読み込む
					data = sr.ReadToEnd();
				}
			}
			catch (System.Exception e)
			{
				Debug.Log("例外が出た:" + e.ToString());
			}
		}
		else
		{
			data = (Resources.Load("Database/" + strFileName) as TextAsset).text;
		}

		return data;
	}
}
