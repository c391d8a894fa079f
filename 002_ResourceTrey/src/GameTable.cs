/*
 * Plain data records: a reward type with an amount and an optional percent, a streak count with a
 * percent, and a time in seconds paired with a score.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;	
public class RewardTable
{
	public RewardCard.Reward type;
	public int value;
	public int percent;

	/// <summary>
	/// percent defaults to 0 when omitted, as in the ad balloon's rewards.
	/// </summary>
	public RewardTable(RewardCard.Reward _type, int _value, int _percent = 0)
	{
		type = _type;
		value = _value;
		percent = _percent;
	}
}

public class StreakTable
{
	public int streak;
	public float percent;

	public StreakTable(int _streak, float _percent)
	{
		streak = _streak;
		percent = _percent;
	}
}

public class TimeTable
{
	public float second;
	public int score;

	public TimeTable(float _second, int _score)
	{
		second = _second;
		score = _score;
	}
}
