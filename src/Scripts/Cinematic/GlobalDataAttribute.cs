/*
 * A marker attribute that carries no data and goes only on classes.
 */
using System;

[AttributeUsage(AttributeTargets.Class)]
public class GlobalDataAttribute : Attribute
{
}
