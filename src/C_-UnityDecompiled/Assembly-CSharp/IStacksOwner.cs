// Marks the owners of CStacks whose containers drones carry: stock buildings and vehicles.
public interface IStacksOwner
{
}
