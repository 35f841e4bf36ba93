using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Loaders;
using MoonSharp.Interpreter.REPL;
using UnityEngine;
using Object = UnityEngine.Object;


public class SLua : SSingleton<SLua>
{
	private Script								_script;


	//
	//	Init()
	//
	public void													Init					()
	{
		// Registers the [MoonSharpUserData] types of this assembly. It and the loop below must run
		// before Reset, because Reset executes main.lua, which can already use these types.
		MoonSharp.Interpreter.UserData.RegisterAssembly();
	
		var typesToAdd = GetAdditionalTypeToRegister();
		foreach (var type in typesToAdd)
			MoonSharp.Interpreter.UserData.RegisterType(type);

		Reset();
	}

	//
	//	Reset()
	//
	public void													Reset					()
	{
		// Each call builds a new Script, dropping every global and value left by Lua code run
		// before.
		_script = new Script(CoreModules.Preset_SoftSandbox);

		var luaGlobals = GetLuaGlobals();
		foreach (KeyValuePair<string, object> kvp in luaGlobals)
			_script.Globals[kvp.Key] = kvp.Value;

		// Incremental Loader so "require" can fetch all other lua scripts relative to the main scripts main
		// Every script is executed in the same Script Globals instance.
		ReplInterpreterScriptLoader luaLoader = new ReplInterpreterScriptLoader();
		// require replaces "?" with the module name, so require "foo" loads Lua/foo.lua into this
		// same Script and its globals.
		luaLoader.ModulePaths = new[] { Application.streamingAssetsPath + "/Lua/?.lua" };
		_script.Options.ScriptLoader = luaLoader;
		_script.Options.DebugPrint = s => { Debug.Log(s); };

		// Runs last, so main.lua already sees the globals, the require loader and the print
		// redirection.
		DoFile(Application.streamingAssetsPath + "/Lua/main.lua");
	}

	//
	//	DoFile()
	//
	public void													DoFile					(string file)
	{
		// Only runtime errors are logged here; other exceptions, such as a syntax error or a
		// missing file, reach the caller.
		try
		{
			_script.DoFile(file);
		}
		catch (ScriptRuntimeException e)
		{
			Debug.LogError("- Lua error: " + e.DecoratedMessage + "\n" + e.StackTrace + "\n" + e.Message + "\n" + e.Source);
		}
	}
	
	public DynValue												Call					(DynValue func, params object[] args)
	{
		return _script.Call(func, args);
	}

	//
	//	CallLuaFile_GenerateGround()
	//
	public void													CallLuaFile_GenerateGround()
	{
		DoFile(Application.streamingAssetsPath + "/Lua/generation_ground.lua");
	}

	//
	//	LuaCallLua()
	//
	// Execute another lua file, so the running one will be stopped
	// Used by main.lua to prevent user new games without going back to main menu
	private static void											LuaCallLua				(string scriptName)
	{
		try
		{
			string luaFolder = Application.streamingAssetsPath + "/Lua/";

			// security
			FileInfo info = new FileInfo(Path.Combine(luaFolder, scriptName + ".lua"));
			// FileInfo resolves ".." segments, so a name such as "../x" ends outside the Lua
			// folder and is skipped without any message. Slashes are unified so the prefix test
			// also holds for Windows paths.
			string fullPath = info.FullName.Replace('\\', '/');

			if (fullPath.StartsWith(luaFolder.Replace('\\', '/')))
			{
				// Runs in the shared Script, so the new file sees and can overwrite the globals of
				// the calling one.
				SLua.Inst._script.DoFile(luaFolder + scriptName + ".lua");
			}
		}
		catch (ScriptRuntimeException e)
		{
			Debug.LogError("- Lua error: " + e.DecoratedMessage + "\n" + e.StackTrace + "\n" + e.Message + "\n" + e.Source);
		}
	}

	public static Color											Lua_ColorLerp			(Color c1, Color c2, float t)
	{
		return Color.Lerp(c1, c2, t);
	}

	//
	//	Lua_IsOfType()
	//
	// Check if a lua variable is of a certain type
	private static bool											Lua_IsOfType			(DynValue a, string typeName)
	{
		if (a == null)
			return false;

		var obj = a.ToObject();
		// Without an assembly-qualified name, Type.GetType searches only the calling assembly and
		// mscorlib.
		Type luaType = Type.GetType(typeName);
		if (luaType == null)
			Debug.LogError("Type " + typeName + " not found");

		Type type = obj.GetType();
		return ((type == luaType) || 
				(type.IsSubclassOf(luaType)) || 
				(type.IsInstanceOfType(luaType)));
	}
	
	//
	//	Lua_New()
	//
	private static object										Lua_New					(string className, params object[] args)
	{
		Type t = Type.GetType(className);
		if (t == null) 
			t = MoonSharp.Interpreter.UserData.GetRegisteredTypes().FirstOrDefault(x => x.Name == className);		// find user type

		if (t == null)
			Debug.LogError("Lua: class " + className + " not found in assembly");
		else if (!IsRegisteredLuaType(t))
		{
			Debug.LogError("Lua: class " + className + " is not registered for Lua");
			return null;
		}

		// Activator picks the constructor matching the runtime types of args and throws if none
		// fits.
		return Activator.CreateInstance(t, args);
	}

	private static bool											IsRegisteredLuaType		(Type t)
	{
		if (MoonSharp.Interpreter.UserData.IsTypeRegistered(t))
			return true;
		// A constructed generic counts as registered when its open definition is. So New can build
		// List<CFoo>, because List<> is registered in GetAdditionalTypeToRegister.
		return t.IsGenericType && MoonSharp.Interpreter.UserData.IsTypeRegistered(t.GetGenericTypeDefinition());
	}


	//
	//	Lua_CreateLuaEntityList()
	//
	public static object										Lua_CreateLuaEntityList	(string entitiesTypeName, DynValue luaTable, bool addNullFirstElement = false)
	{
		if(luaTable.Type != DataType.Table)
			Debug.LogError("- Lua CreateLuaEntityList: argument must be a table");

		var pairs = luaTable.Table.Pairs;

		if(!pairs.Any())
			Debug.LogError("- Lua CreateLuaEntityList: argument must be a table of at least one element");

		// find variable name of the list, it helps to caracterize lua entities
		string luaVarName = null;
		// The list name is the first global holding this same table. A table held only in a local
		// leaves the name null.
		if(SLua.Inst._script.Globals.Pairs.Any(x => x.Value.Equals(luaTable)))
		{
			luaVarName = SLua.Inst._script.Globals.Pairs.First(x => x.Value.Equals(luaTable)).Key.String;

			Debug.Log(SDebug.Tabs + "\t- SLua.CreateLuaEntityList() '" + luaVarName + "' (nb=" + pairs.Count() + ")");
		}

		var openWith = Type.GetType(entitiesTypeName);
		if (openWith == null)
			Debug.Log("[" + entitiesTypeName + "] type not defined");

		if (!openWith.IsSubclassOf(typeof(CLuaEntity)))
			Debug.LogError("- Lua CreateLuaEntityList: Elements type '" + entitiesTypeName + "' of lua table must inherit from CLuaEntity");

		Type genericType    = typeof(List<>).MakeGenericType(new Type[] { openWith });
		var  list			= Activator.CreateInstance(genericType);
		// Reserves index 0 so entity ids start at 1.
		if (addNullFirstElement)
			genericType.GetMethod("Add").Invoke(list, new object[] { null });

		foreach (var kvp in luaTable.Table.Pairs)
		{
			CLuaEntity lE = (CLuaEntity)kvp.Value.ToObject();
			// The id is the element's index in the list, so it starts at 1 when a null first
			// element was added. The byte cast keeps only the low 8 bits, so index 256 becomes 0.
			lE.id = (byte) (list as ICollection).Count;
			lE.codeListName = luaVarName;
			// Key.String is set only for string keys, so array-style entries get a null codeName.
			lE.codeName = kvp.Key.String;
			genericType.GetMethod("Add").Invoke(list, new object[] { lE });
        }
		return list;
	}

	public static Dictionary<string,object>						GetLuaGlobals			()
	{
		// Keys are the Lua global names. Delegates become callable functions, and Type values
		// expose the class's static members.
		var dico = new Dictionary<string, object>()
		{
			{ "CallLua", (Action<string>)LuaCallLua },
			{ "New", (Func<string, object[],object>)Lua_New },
			{ "IsOfType", (Func<DynValue, string, bool>)Lua_IsOfType },
			{ "CreateLuaEntityList", (Func<string, DynValue, bool, object>)Lua_CreateLuaEntityList },
			{ "ColorLerp", (Func<Color, Color, float, Color>)Lua_ColorLerp },

			{ "SWorld_LuaGeneration", typeof( SWorld_GenerationLua )},

			{ "SLoc", typeof(SLoc) },
			{ "SEnvironmentFX", typeof(SEnvironmentFX) },
			{ "SBomb", typeof(SBomb) },

		};

		// Add all classes tagged by [MoonSharpUserData]:
		// list all assemblies, traverse order is reversed, because the Assembly-CSharp is more likely to be at the end of the list
		var assemblies = AppDomain.CurrentDomain.GetAssemblies().Reverse();
		// Assemblies are visited in reverse, so when two tagged types share a name, the one from
		// the assembly listed first writes last and keeps the entry.
		foreach (Assembly assembly in assemblies)
		{
			// first, list all classes tagged with [MoonSharpUserData]
			Type[] types = assembly.GetTypes();
			foreach (Type type in types.Where(type => type.IsDefined(typeof(MoonSharpUserDataAttribute))))
			{
				// register all <G...> game related classes, not <MoonSharp..>
				if (type.Name.StartsWith('G'))
					dico[type.Name] = type;
			}
		}

		return dico;
	}

	//
	//	GetAdditionalTypeToRegister()
	//
	public static List<Type>									GetAdditionalTypeToRegister()
	{
		List<Type> types = new List<Type>()
		{
			typeof(Color),
			typeof(Vector3),
			typeof(List<>), // Generic classes doesn't need to create a type per element type
		};

		return types;
	}

	//
	//	GenerateDoc()
	//
	// computes Lua autocomplete document, so a .lua file is value for better when modding Planet B with Vscode
	public static void											GenerateDoc				()
	{
		Debug.Log("- Generate Lua Doc...");

		if(GHexes.flags != null) // detect a hardward flagged memory problem in their destructor
		{
			Debug.LogWarning("- Impossible to generate documentation due to problems in memory");
			return;
		}

		var luaGlobals = GetLuaGlobals();

		string luaDoc = ""; 
		luaDoc += @"--- @generic T
--- @type fun(className: `T`): T
New = New -- Hack so autocompletion is possible using vscode and Lua extension (https://marketplace.visualstudio.com/items?itemName=sumneko.lua)

";
		// New is written by hand above with a generic signature, so it is dropped to avoid a
		// second, less precise entry.
		luaGlobals.Remove("New");
		foreach (var pair in luaGlobals)
		{
			// Global methods:
			if (pair.Value is Delegate)
			{
				luaDoc += @"--- @type " + ConvertToLuaMethod(pair.Value as Delegate) + @"
" + pair.Key + " = " + pair.Key + @"

";
			}

			// Global classes tagged with [MoonSharpUserData](fields and methods)
			if (pair.Value is Type)
			{
				// Globals are documented with static members only, followed by a "Name = Name"
				// line.
				luaDoc += GenerateClassDoc(pair.Value as Type, BindingFlags.Static | BindingFlags.Public, isGlobal:true) + "\n";	// globals only need static value
			}
		}

		// Generate class defined in the function GetAdditionalTypeToRegister(), so only a subset of the dll are documented
		var typesToAdd = GetAdditionalTypeToRegister();
		foreach(var type in typesToAdd)
		{
			luaDoc += GenerateClassDoc(type, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public) + "\n";
		}

		// Generate doc for all other classes tagged with [MoonSharpUserData]
		// list all assemblies, traverse order is reversed, because the Assembly-CSharp is more likely to be at the end of the list
		IEnumerable<Assembly> assemblies = AppDomain.CurrentDomain.GetAssemblies().Reverse();
		foreach (Assembly assembly in assemblies)
		{
			// first, list all classes tagged with [MoonSharpUserData]
			Type[] types = assembly.GetTypes();
			foreach (Type type in types.Where(type => type.IsDefined(typeof(MoonSharpUserDataAttribute))))
			{
				// do not re-document classes already generated:
				// game classes <G...> are already documented as globals
				if(type.Name.StartsWith('G') == false)
				{
					// skip classes already documented as globals
					if (luaGlobals.Keys.Any(key => key == type.Name) == false)
						luaDoc += GenerateClassDoc(type, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public) + "\n";
				}
			}
		}

		string filename = Application.streamingAssetsPath + "/Mods/PlanB_api_doc.lua";
		File.WriteAllText(filename, luaDoc);
		Debug.Log("- Api documentation written to <a href=\"file:///" + filename + "\">" + filename + "</a>");
	}
	
	private static bool											IsNumericType			(Type type)
	{
		switch (Type.GetTypeCode(type))
		{
			case TypeCode.Byte:
			case TypeCode.SByte:
			case TypeCode.UInt16:
			case TypeCode.UInt32:
			case TypeCode.UInt64:
			case TypeCode.Int16:
			case TypeCode.Int32:
			case TypeCode.Int64:
			case TypeCode.Decimal:
			case TypeCode.Double:
			case TypeCode.Single:
				return true;
			default:
				return false;
		}
	}

	//
	//	ConvertToLuaType()
	//
	// replace c# type by a lua adapted one, so autocomplete is more accurate 
	// in the generated api documentation
	private static string										ConvertToLuaType		(Type type)
	{
		// c# numerics
		if (IsNumericType(type))
			return "number";

		// c# string
		if (type == typeof(string))
			return "string";

		// c# object
		if (type == typeof(object))
			return "any";

		// c# bool
		if (type == typeof(bool))
			return "boolean";

		// void
		if(type == typeof(void))
			return "nil";

		// c# array
		if (type.IsArray)
		{
			return ConvertToLuaType(type.GetElementType()) + "[]";
		}

		// c# generic list
		if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
		{
			return "List<" + ConvertToLuaType(type.GetGenericArguments().Single()) + ">";
		}

		// c# other generic
		if(type.IsGenericType)
		{
			var generics = "";
			foreach(var gnrc in type.GenericTypeArguments)
			{
				generics+= ConvertToLuaType(gnrc) + ", ";
			}
			// An open generic definition has no type arguments, so "T" is used as a placeholder.
			if (string.IsNullOrEmpty(generics))
				generics = "T, ";

			// Name carries the backtick arity suffix, e.g. "Dictionary`2". Dropping the last two
			// characters gives "Dictionary", and trimming the trailing ", " gives
			// "Dictionary<string, number>".
			return type.Name.Remove(type.Name.Length - 2) + "<" + generics.Remove(generics.Length - 2) + ">";
		}

		// other types
		return type.Name;
	}
	
	//
	//	ConvertToLuaMethod()
	//
	private static string										ConvertToLuaMethod		(Delegate method)
	{
		return ConvertToLuaMethod(method.Method);
	}

	private static string										ConvertToLuaMethod		(MethodInfo methodInfo)
	{
		string str = "";
		foreach (var parm in methodInfo.GetParameters())
		{
			str += parm.Name + (parm.IsOptional ? "?" : "") + ": " + ConvertToLuaType(parm.ParameterType) + ", ";
		}

		if (str.Length < 2)
			str = "  ";
		// Padding to two spaces lets the Substring drop either the trailing ", " or the padding.
		// (string a, int b) returning void gives "fun(a: string, b: number): nil", and no
		// parameters give "fun(): nil".
		str = "fun(" + str.Substring(0, str.Length-2) + "): " + ConvertToLuaType(methodInfo.ReturnType);

		return str;
	}

	//
	//	ConvertToLuaValue()
	//
	private static string										ConvertToLuaValue		(object obj, int layer = 0)
	{
		if (obj == null || obj is Transform)
			return "nil";

		if (IsNumericType(obj.GetType()))
		{
			// ToString follows the current culture, so "1,5" is rewritten to the Lua literal
			// "1.5".
			string str = obj.ToString().Replace(',', '.');
			return str;
		}

		if (obj is string)
			return String.Format("\"{0}\"", obj);

		if (obj is int2)
			return String.Format("int2{0}", obj);

		// list
		if (obj is IEnumerable objsEnumerable)
		{
			string str = "{ ";
			foreach (var o in objsEnumerable)
			{
				str += ConvertToLuaValue(o, layer + 1) + ", ";
			}
			str += "}";
			return str;
		}

		return "" + obj;
	}

	//
	//	GenerateClassDoc()
	//
	// Create  text lua documentation for a c#class
	private static string										GenerateClassDoc		(Type type, BindingFlags bindingFlags, bool isGlobal = false)
	{
		string str = "---\t@class " + ConvertToLuaType(type) 
			+ (type.BaseType != typeof(object) ? ": " + ConvertToLuaType(type.BaseType) + "\n" : "\n");
		string globstr = type.Name + " = " + type.Name + "\n";

		// List all fields:
		foreach (var prop in type.GetFields())
		{
			if (prop.GetCustomAttribute(typeof(MoonSharpHiddenAttribute)) != null)
				continue;

			if (prop.DeclaringType != type) // do not list the fields coming from the inherited class, it will be done when documenting the inherited class
				continue;

			Debug.Log(type.Name + "." + prop.Name);
			// A static field's value, read at generation time, is documented as its default.
			str += "---\t\t@field " + prop.Name + " " + ConvertToLuaType(prop.FieldType)+ (prop.IsStatic ? " default value = " + ConvertToLuaValue(prop.GetValue(null), 0) + "\n" : "\n");
		}

		// List all methods
		foreach (var func in type.GetMethods(bindingFlags))
		{
			if (func.GetCustomAttribute(typeof(MoonSharpHiddenAttribute)) != null)
				continue;

			// Inherited methods are skipped for the same reason as inherited fields.
			if (func.DeclaringType != type)
				continue;

			str += "---\t\t@field " + func.Name + " " + ConvertToLuaMethod(func) + "\n";
		}

		return str + (isGlobal ? globstr : "");
	}
}
