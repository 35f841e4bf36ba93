/// <summary>
/// Three kinds of change that something can undergo.
/// </summary>
public enum EModification
{
  added,
  removed,
  replaced
}
