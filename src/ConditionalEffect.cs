using UnityEngine;

/// <summary>
/// A value eased from its rest value toward its active value at rateStart per second while the
/// condition holds, and back at rateEnd per second when it does not.
/// </summary>
public class ConditionalEffect
{
    public System.Func<bool> condition;
    public float value;
    float restValue, activeValue, rateStart, rateEnd;

    /// <summary>
    /// value placed on 0..1 between the lower and the higher of the two ends.
    /// </summary>
    public float normalizedValue => Mathf.InverseLerp(Mathf.Min(restValue, activeValue), Mathf.Max(restValue, activeValue), value);

    public ConditionalEffect(float restValue, float activeValue, float rateStart, float rateEnd)
    {
        this.restValue = restValue;
        this.activeValue = activeValue;
        this.rateStart = rateStart;
        this.rateEnd = rateEnd;
        value = restValue;
    }

    public void Update()
    {
        if (condition())
        {
            value = Mathf.MoveTowards(value, activeValue, rateStart * Time.deltaTime);
        }
        else
        {
            value = Mathf.MoveTowards(value, restValue, rateEnd * Time.deltaTime);
        }
    }
}
