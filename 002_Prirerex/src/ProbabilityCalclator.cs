/*
 * Random checks: DetectFromPercent succeeds with the given percent chance, and DetermineFromDict
 * picks a key with chance proportional to its weight.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class ProbabilityCalclator
{
    public static bool DetectFromPercent(int percent)
    {
        return DetectFromPercent((float)percent);
    }
    /// <summary>
    /// Scales the percent to an integer by its decimal places in invariant text. For example, 12.5
    /// has one place, giving max 1000 and target 125, so a roll in 0..999 succeeds when it is below
    /// 125.
    /// </summary>
    public static bool DetectFromPercent(float percent)
    {
        var decimalCount = 0;
        // 少数部の桁数の算出
        if (percent.ToString(CultureInfo.InvariantCulture).IndexOf(".") > 0)
        {
            decimalCount = percent.ToString(CultureInfo.InvariantCulture).Split('.')[1].Length;
        }

        var baseVal = (int)Mathf.Pow(10, decimalCount);

        var max = 100 * baseVal;
        var target = (int)(baseVal * percent);

        return UnityEngine.Random.Range(0, max) < target;
    }

    public static T DetermineFromDict<T>(Dictionary<T, int> targetDict)
    {
        var newDict = new Dictionary<T, float>();
        foreach(var pair in targetDict)
        {
            newDict.Add(pair.Key, (float)pair.Value);
        }
        return DetermineFromDict<T>(newDict);
    }

    public static T DetermineFromDict<T>(Dictionary<T, float> targetDict)
    {
        float sum = 0.0f;
        foreach (float val in targetDict.Values)
        {
            sum += val;
        }

        // ランダムに選択
        float rand = UnityEngine.Random.Range(0.0f, sum);
        // Subtracting the weights in enumeration order picks the first key that drives rand below
        // 0. If none does, as with all-zero weights, an error is logged and the first key is
        // returned; an empty dictionary throws at that indexing.
        foreach (var pair in targetDict)
        {
            rand -= pair.Value;
            if (rand < 0.0f)
            {
                Debug.Log("Key:" + pair.Key.ToString() + " を選択");
                return pair.Key;
            }
        }

        Debug.LogError("抽選ができませんでした");
        return new List<T>(targetDict.Keys)[0];
    }
}
