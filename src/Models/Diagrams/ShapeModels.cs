/*
 * Declares the shape kinds and length units in centimeters or meters.
 */
namespace IxneNia.Models.Diagrams;

public enum ShapeKind
{
    Rectangle,
    Circle,
    Ellipse,
    Triangle,
    Line
}

public enum LengthUnit
{
    Centimeter,
    Meter
}
