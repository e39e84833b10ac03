using System;
using E_Sniper.Objetos;

/// <summary>
/// Leaf rule that is met when the value is strictly below the limit.
/// </summary>
internal sealed class ThresholdRule : ImpactRule
{
    protected double limit;

    internal ThresholdRule(double value, string propertyName) : base(1, 0.0, propertyName)
    {
        limit = Math.Round(value, 10);
    }

    internal override void Evaluate(double[] values)
    {
        met = values[0] < limit;
    }

    internal override void Evaluate(PuntoImpacto impact)
    {
        // The property value must be convertible to double.
        met = Convert.ToDouble(targetProperty.GetValue(impact, null)) < limit;
    }
}
