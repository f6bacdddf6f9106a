namespace Torritix.TechHub.Diagnostics
{
  /// <summary>
  /// Arguments of a diagnostic run, handed on to the diagnostic.
  /// </summary>
  public interface IDiagnosticArguments
  {
  }
}
