/*
 * Checks how a SharedVariable shows its value through its Format string, and how a Sampler builds
 * and evaluates an expression from variable names and operators.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class SharedVariableTests
{
    static SharedVariable Var(string name, string value, string format)
    {
        SharedVariable v = new GameObject(name).AddComponent<SharedVariable>();
        v.Name = name;
        v.Value = value;
        v.Format = format;
        return v;
    }

    /// <summary>
    /// A format starting with | maps values to labels, and a value with no entry shows Unknown. A
    /// number format rounds numbers, while a non-number keeps its text with the unit.
    /// </summary>
    [Theory]
    [InlineData("1", "|0=Stopped|1=Running", "Running")]
    [InlineData("7", "|0=Stopped|1=Running", "Unknown")]
    [InlineData("12.345", "{0:0.0} kPa", "12.3 kPa")]
    [InlineData("offline", "{0:0.0} kPa", "offline kPa")]
    [InlineData("12.345", "", "12.345")]
    public void AValueIsShownThroughItsFormat(string value, string format, string shown)
    {
        Assert.Equal(shown, Var("v", value, format).AsString());
    }

    [Fact]
    public void ASamplerExpressionIsWorkedLeftToRight()
    {
        List<SharedVariable> props = new List<SharedVariable> { Var("flow", "10", ""), Var("loss", "4", "") };
        Sampler s = new Sampler();
        s.Elements = new List<Sampler.CalcElement>
        {
            new Sampler.CalcElement(Sampler.CalcElement.Action.variable, "flow"),
            new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "-"),
            new Sampler.CalcElement(Sampler.CalcElement.Action.variable, "loss"),
            new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "*"),
            new Sampler.CalcElement(Sampler.CalcElement.Action.variable, "loss"),
        };
        // Worked left to right: (10 - 4) * 4 = 24. Usual precedence would give 10 - 16 = -6.
        Assert.Equal(24f, s.BuildExpression(ref props).GetValue());
    }
}
