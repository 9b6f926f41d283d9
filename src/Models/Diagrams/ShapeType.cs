namespace IxneNia.Models.Diagrams;

/// <summary>
/// Тип геометрической фигуры
/// </summary>
public enum ShapeType
{
    /// <summary>
    /// Keep this order the same as ShapeKind if the two are converted by number.
    /// </summary>
    Rectangle,
    Circle,
    Ellipse,
    Triangle,
    Line
}
