/*
 * Diagram tool mode: either selecting or drawing shapes.
 */
namespace IxneNia.Models.Datebase
{
    public enum DiagramToolMode
    {
        Select,
        Draw
    }
}
