using UnityEngine;

/// <summary>
/// The score of the current round. MainControl adds each applied score to it and reads the total
/// for the result, high score, continue and exp checks.
/// </summary>
public class ScoreControl : MonoBehaviour
{
	private int total_score = 0;

	public void Reset()
	{
		total_score = 0;
	}

	public void AddScore(int add_score)
	{
		total_score += add_score;
	}

	public int GetTotalScore()
	{
		return total_score;
	}
}
