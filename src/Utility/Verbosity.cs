/*
 * Console verbosity levels; each later member hides one more severity.
 */
namespace Utility
{
    public enum Verbosity
    {
        Normal,
        Quiet,
        Silent,
        Critical
    }
}
