/*
 * A value-type stopwatch that adds up elapsed time against a duration, advanced by an explicit
 * delta or by Unity's frame time. Because it is a struct, a copy advances separately from the
 * field it came from.
 */
using UnityEngine;

public struct Timer
{
    private float elapsed;
    private float duration;
    private bool ignoreTimeScale;

    public Timer(float duration, bool ignoreScale = false)
    {
        elapsed = 0.0f;
        this.duration = duration;
        this.ignoreTimeScale = ignoreScale;
    }

    public float Elapsed { get { return elapsed; } }
    public float Duration { get { return duration; } set { duration = value; } }

    /// <summary>
    /// RemainTime goes negative once elapsed passes duration; with duration 2 and elapsed 1.5 it is
    /// 0.5, and NormalizedTime is 0.75.
    /// </summary>
    public float RemainTime { get { return duration - elapsed; } }
    public float NormalizedTime { get { return Mathf.Clamp01(elapsed / duration); } }
    public bool IsEnd { get { return elapsed >= duration; } }

    public void Update(float deltaTime)
    {
        elapsed += deltaTime;
    }

    public void Update()
    {
        // With ignoreTimeScale set, unscaled delta is used, so the timer keeps running while
        // Time.timeScale is 0.
        elapsed += (!ignoreTimeScale)?Time.deltaTime:Time.unscaledDeltaTime;
    }

    public void Reset()
    {
        elapsed = 0.0f;
    }
    /// <summary>
    /// 给计时器增加一段时间
    /// </summary>
    /// <param name="time">增加的时间.</param>
    public void IncreaseTimer(float time)
    {
        elapsed += time;
    }
    /// <summary>
    /// 计时器经过某个时间戳
    /// </summary>
    /// <param name="time">某个时间戳.</param>
    /// <returns></returns>
    public bool Exceed(float time)
    {
        return elapsed >= time;
    }

    /// <summary>
    /// 归一化时间是否超过某个值
    /// </summary>
    /// <param name="time">归一化的时间.</param>
	public bool NormalizedExceed(float time)
	{
		// Strictly greater, unlike Exceed and IsEnd, which use >=.
		return NormalizedTime > time;
	}



}
