/// <summary>
/// Interface with no members, so implementing it requires no code.
/// </summary>
public interface IStacksOwner
{
}
