using System.Diagnostics.CodeAnalysis;

namespace Valvavel.Core.Persistence
{
  /// <summary>
  /// Represents an SQL command info.
  /// </summary>
  public class CommandInfo : ICommandInfo
  {
    private readonly string _name;

    /// <summary>
    /// Creates new instance.
    /// </summary>
    /// <param name="name">Command name.</param>
    public CommandInfo(string name)
    {
      // The name is stored without checks, so a null or empty name passes through to Name.
      _name = name;
    }

    /// <summary>
    /// The name of the command.
    /// </summary>
    public string Name
    {
      get { return _name; }
    }
  }
}
