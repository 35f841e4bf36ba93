
/// <summary>
/// Non-generic base class for all <see cref="SSingleton{T}"/> types.
/// </summary>
/// <example>
/// To use the singleton class, inherit from it when creating a new singleton class:
/// <code>
/// public class ExampleSingleton : SSingleton&lt;ExampleSingleton&gt;
/// {
///     // include any variable and methods that you need here
/// }
/// </code>
/// To access the singleton instance in another class:
/// <code>
/// ExampleSingleton.Inst.CallMyMethod();  // or 
/// ExampleSingleton.Inst.FieldMyVariable;
/// </code>
/// </example>
public abstract class SSingletonBase
{
	protected SSingletonBase() { }
}


/// <summary>
/// Base class providing a singleton instance <see cref="Inst"/> for a given class.
/// </summary>
/// <typeparam name="T">The Type of the singleton instance</typeparam>
public abstract class SSingleton<T> : SSingletonBase where T : class, new()
{
	public static T Inst { get; set; }


	protected SSingleton() : base() { }
}
