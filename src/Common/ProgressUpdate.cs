namespace Torritix.TechHub.Common
{
    /// <summary>
    /// Progress of a diagnostic run.
    /// </summary>
    /// <param name="Completed">the number of items done.</param>
    /// <param name="Total">the number of items requested.</param>
    public record ProgressUpdate(int Completed, int Total);
}
