/*
 * A weighted threshold rule that is either a leaf or a node over child rules. A leaf's met flag is
 * set by a subclass's Evaluate(PuntoImpacto) or Evaluate(double[]). A node's Evaluate() adds the
 * weights of the children that evaluate true and is met when the sum reaches threshold, so leaves
 * must be evaluated first. The Adjust methods move the weights toward an expected outcome in
 * perceptron style.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using E_Sniper.Objetos;

internal abstract class ImpactRule
{
    protected double[] weights = null;

    protected bool met = false;

    protected List<ImpactRule> children = null;

    protected PropertyInfo targetProperty;

    protected double threshold = 0.5;

    internal ImpactRule()
    {
    }

    internal ImpactRule(int count, double minimum, string propertyName)
    {
        weights = new double[count];
        for (var i = 0; i < count; i++)
        {
            weights[i] = 0.0;
        }

        threshold = minimum;
        // GetProperty returns null when PuntoImpacto has no public property of that name, and
        // GetPropertyName then throws.
        targetProperty = typeof(PuntoImpacto).GetProperty(propertyName);
    }

    internal ImpactRule(List<ImpactRule> rules, double minimum)
    {
        children = rules;
        weights = new double[rules.Count];
        for (var i = 0; i < rules.Count; i++)
        {
            weights[i] = 0.0;
        }

        threshold = minimum;
    }

    internal List<ImpactRule> GetChildren()
    {
        return children;
    }

    internal void SetChildren(List<ImpactRule> rules)
    {
        children = rules;
    }

    internal string GetPropertyName()
    {
        return targetProperty.Name;
    }

    internal bool IsMet()
    {
        return met;
    }

    internal bool Evaluate()
    {
        if (children == null)
        {
            return met;
        }

        var sum = 0.0;
        for (var i = 0; i < children.Count; i++)
        {
            // Each product is rounded to 10 decimals. With weights 0.3 and 0.3, both children true
            // and threshold 0.5, the sum 0.6 meets it.
            sum += Math.Round((children[i].Evaluate() ? 1 : 0) * weights[i], 10);
        }

        met = sum >= threshold;
        return met;
    }

    internal void AdjustChildWeights(double rate, bool expected)
    {
        if (children != null)
        {
            double current = Evaluate() ? 1 : 0;
            double target = expected ? 1 : 0;
            if (current != target)
            {
                for (var i = 0; i < children.Count; i++)
                {
                    double childValue = children[i].Evaluate() ? 1 : 0;
                    // Weights change only on a wrong result: rate 0.1, expected true, node false
                    // and child true add 0.1, and false children stay unchanged.
                    weights[i] += Math.Round(rate * (target - current) * childValue, 10);
                }
            }
        }
    }

    internal void AdjustWeights(double rate, bool expected, double[] inputs)
    {
        if (children != null)
        {
            // Uses the stored met rather than a new evaluation, and indexes weights by inputs, so
            // inputs can be no longer than weights.
            double current = met ? 1 : 0;
            double target = expected ? 1 : 0;
            if (current != target)
            {
                for (var i = 0; i < inputs.Length; i++)
                {
                    var input = inputs[i];
                    weights[i] += Math.Round(rate * (target - current) * input, 10);
                }
            }
        }
    }

    internal abstract void Evaluate(PuntoImpacto impact);

    internal abstract void Evaluate(double[] values);
}
