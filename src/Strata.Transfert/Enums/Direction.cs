/*
 * Tells which operation a progress or completion event reports.
 */
namespace Bribedor.Transfert.Enums
{
    public enum Direction
    {
        Upload = 0,
        Download = 1,
        Copy = 2,
        Combine = 3
    }
}
