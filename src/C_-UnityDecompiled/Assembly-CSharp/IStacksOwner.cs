public interface IStacksOwner
{
}
