// Kind of change of a hex content, passed to SItems.OnChangeContent
public enum EModification
{
  added,
  removed,
  replaced
}
