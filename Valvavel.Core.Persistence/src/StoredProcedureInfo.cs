using System.Diagnostics.CodeAnalysis;

namespace Valvavel.Core.Persistence
{
  /// <summary>
  /// Represents a stored procedure.
  /// </summary>
  public class StoredProcedureInfo : IStoredProcedureInfo
  {
    private string _name;

    /// <summary>
    /// Creates bew instance.
    /// </summary>
    /// <param name="name">The stored procedure name.</param>
    public StoredProcedureInfo(string name)
    {
      // The name is stored as given, with no null or empty check, and is never reassigned.
      _name = name;
    }

    /// <summary>
    /// The stored procedure name.
    /// </summary>
    public string Name
    {
      get { return _name; }
    }
  }
}
