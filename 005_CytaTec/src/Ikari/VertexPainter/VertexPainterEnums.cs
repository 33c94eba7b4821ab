/*
 * Declares three two-value option enums: paint mode, save target and selection scope.
 */
namespace Ikari.VertexPainter
{
    public enum PaintMode
    {
        Brush = 0,
        Bucket = 1,
    }

    public enum SaveMode
    {
        Instance = 0,
        Asset = 1,
    }

    public enum SelectionMode
    {
        All = 0,
        Selected = 1,
    }
}
