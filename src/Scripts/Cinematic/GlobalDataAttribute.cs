using System;

// Marks the static G* data classes, whose static fields the console (/var) can display and edit.
[AttributeUsage(AttributeTargets.Class)]
public class GlobalDataAttribute : Attribute
{
}
