/*
 * A sample keeps its raw constructor value as OriginValue beside the capped Value, plus pixel X
 * and Y written during geometry computation.
 */
using System;

namespace SyriNex.WPF;

public class GenGraphPoint(float value) : CryBaseModel
{
    float _value = value;

    public float Value
    {
        get => _value;
        set
        {
            Changed();
            _value = value;
        }
    }
    public float OriginValue { get; } = value;

    public float X { get; set; }
    public float Y { get; set; }

    public DateTime TimeStamp = DateTime.Now;
}
