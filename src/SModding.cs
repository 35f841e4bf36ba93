/*
 * Finds, by reflection over this assembly, every concrete non-generic class whose direct base is
 * SSingleton<>, and assigns a new instance to that base's static Inst property.
 */
using System;
using System.Linq;
using System.Reflection;

public class SModding
{
    static SModding _inst;
    public static SModding Inst => _inst ??= new SModding();

    // ==================================================================================================================

    public void CreateSingletons()
    {
        // Only the direct base type is checked, so classes deriving from SSingleton<> through
        // another class are skipped.
        foreach (Type t in typeof(SModding).Assembly.GetTypes().Where(t => !t.IsAbstract && !t.IsGenericType && t.BaseType != null && t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeof(SSingleton<>)))
            t.BaseType.GetProperty("Inst", BindingFlags.Public | BindingFlags.Static).SetValue(null, Activator.CreateInstance(t));
    }
}
