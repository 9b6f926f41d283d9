/*
 * Two plain template models for creating diagram shapes. DiagramTemplate carries default size,
 * colours, stroke and corner radius for a ShapeType. ShapeTemplate describes a ShapeKind with a
 * size in metres, its style and a linear flag.
 */
namespace IxneNia.Models.Diagrams;

public class DiagramTemplate
{
    public string Name { get; set; }
    public ShapeType ShapeType { get; set; }

    public double DefaultWidth { get; set; }
    public double DefaultHeight { get; set; }
    public string DefaultFillHex { get; set; }
    public string DefaultStrokeHex { get; set; }
    public double DefaultStrokeThickness { get; set; }
    public double DefaultCornerRadius { get; set; }

    /// <summary>
    /// A new template starts as a 100 by 100 shape with a stroke of 2, square corners and fixed
    /// fill and stroke colours.
    /// </summary>
    public DiagramTemplate()
    {
        DefaultWidth = 100;
        DefaultHeight = 100;
        DefaultFillHex = "#CCCCCC";
        DefaultStrokeHex = "#000000";
        DefaultStrokeThickness = 2;
        DefaultCornerRadius = 0;
    }
}


public class ShapeTemplate
{
    public string TemplateId { get; set; }
    public string Name { get; set; }
    public ShapeKind Kind { get; set; }

    public double WidthMeters { get; set; }
    public double HeightMeters { get; set; }

    public string FillHex { get; set; }
    public string StrokeHex { get; set; }
    public double StrokeThickness { get; set; }

    public bool IsLinear { get; set; }
    public double Opacity { get; set; } = 1.0;
}
