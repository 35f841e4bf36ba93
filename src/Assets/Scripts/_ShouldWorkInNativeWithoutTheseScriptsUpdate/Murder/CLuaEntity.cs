/*
 * Base data shared by script-exposed entities: list name, code name and a byte id.
 */
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class CLuaEntity
{
	public string codeListName;
	public string codeName;
	public byte id;
}
