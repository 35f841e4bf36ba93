// Stand-in for the Unity player: sets the paths, holds the build list of scenes, loads scene 0 (Scene3D, carrying SMain),
// runs frames and feeds a person's input from a script (one action per line, see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Player
{
	public const float FrameTime = 1f / 60f;
	public static readonly Assembly Game = typeof(SScene).Assembly;
	public bool Ended => EngineRuntime.QuitRequested || _quit;
	bool _quit;

	// Every SScene class is a scene named after it without the leading 'S'; scene 0 is Scene3D, which also carries SMain.
	// Then the HUD, which opens the pause menu on Escape: SScenesManager asks the last scenes first, so every other screen
	// (cinematic, dialog, console, popups...) takes Escape before it.
	public static List<(string name, Type[] components)> BuildScenes()
	{
		var scenes = Game.GetTypes()
			.Where(t => t.IsSubclassOf(typeof(SScene)) && !t.IsAbstract && !t.IsGenericType)
			.OrderBy(t => t.Name == "SScene3D" ? 0 : t.Name == "SSceneHud" ? 1 : 2).ThenBy(t => t.Name, StringComparer.Ordinal)
			.Select(t => (t.Name.Substring(1), t.Name == "SScene3D" ? new[] { t, Game.GetType("SMain") } : new[] { t }))
			.ToList();
		return scenes;
	}

	public Player(string dataDir)
	{
		string root = FindRepositoryRoot();
		Directory.CreateDirectory(dataDir);
		EngineRuntime.SetPaths(Path.Combine(root, "src"), Path.GetFullPath(dataDir), Path.Combine(root, "StreamingAssets"));
		EngineRuntime.SetBuildScenes(BuildScenes());
		UnityEngine.SceneManagement.SceneManager.LoadScene(0);
	}

	static string FindRepositoryRoot()
	{
		for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
			if (File.Exists(Path.Combine(dir.FullName, "Assembly-CSharp.csproj")))
				return dir.FullName;
		return typeof(Player).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "RepositoryRoot").Value;
	}

	public void Frames(int n)
	{
		for (int i = 0; i < n && !Ended; i++)
			EngineRuntime.RunFrame(FrameTime);
	}

	// One action of the script; returns false once the program has ended.
	public bool Do(string line)
	{
		line = line.Trim();
		if (line.Length == 0 || line.StartsWith("#"))
			return !Ended;
		string[] w = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		string arg = w.Length > 1 ? w[1].Trim() : "";
		switch (w[0])
		{
			case "frames": Frames(arg.Length > 0 ? int.Parse(arg) : 1); break;
			case "key": Input.SetKey(Key(arg), true); Frames(1); Input.SetKey(Key(arg), false); Frames(1); break;
			case "hold": Input.SetKey(Key(arg), true); Frames(1); break;
			case "release": Input.SetKey(Key(arg), false); Frames(1); break;
			case "mouse":
				string[] xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				Input.SetMousePosition(new Vector3(Float(xy[0]), Float(xy[1]), 0f));
				Frames(1);
				break;
			case "scroll": Input.AddScroll(new Vector2(0f, Float(arg))); Frames(1); break;
			case "click":
				int b = arg.Length > 0 ? int.Parse(arg) : 0;
				EventSystem.current?.SetSelectedGameObject(null); // UI is not laid out: a click lands on the world, which takes the focus
				Input.SetMouseButton(b, true); Frames(1); Input.SetMouseButton(b, false); Frames(1);
				break;
			case "type": Type(arg); break;
			case "press": Press(arg); Frames(1); break;
			case "quit": _quit = true; break;
			default: Console.WriteLine("Player: unknown action \"" + line + "\""); break;
		}
		ShowScreen();
		return !Ended;
	}

	// Unity draws the screen; the Player prints the texts of the active scenes that appeared or changed during an action,
	// a dropdown's text being its chosen option.
	readonly Dictionary<Component, string> _shown = new Dictionary<Component, string>();
	void ShowScreen()
	{
		foreach (SScene scene in LoadedComponents(typeof(SScene), true))
			if (scene.Active)
				foreach (Component c in scene.GetComponentsInChildren<Component>())
				{
					string text = c is Text t ? t.text : c is Dropdown d && d.value < d.options.Count ? d.options[d.value].text : null;
					if (!string.IsNullOrEmpty(text) && (!_shown.TryGetValue(c, out string old) || old != text))
						Console.WriteLine("[" + scene.name + "] " + (_shown[c] = text));
				}
	}

	public void Run(TextReader script)
	{
		Frames(1);
		string line;
		while (!Ended && (line = script.ReadLine()) != null)
			Do(line);
		EngineRuntime.Shutdown();
	}

	static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
	static float Float(string s) => float.Parse(s, CultureInfo.InvariantCulture);

	// Types into the focused input field and presses Enter: the field's events are raised, then the handler that its
	// scene wires to the submission (a public OnSubmit(string) of the scene holding the field), as Unity's listener would.
	void Type(string text)
	{
		var field = EventSystem.current?.currentSelectedGameObject?.GetComponent<InputField>();
		if (field == null)
		{
			Console.WriteLine("Player: no input field has the focus");
			return;
		}
		field.text = text;
		Input.SetKey(KeyCode.Return, true);
		foreach (var scene in LoadedComponents(typeof(SScene), true))
		{
			MethodInfo submit = scene.GetType().GetMethod("OnSubmit", new[] { typeof(string) });
			if (submit != null && scene.GetType().GetFields().Any(f => ReferenceEquals(f.GetValue(scene), field)))
				try { submit.Invoke(scene, new object[] { text }); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}
		Frames(1);
		Input.SetKey(KeyCode.Return, false);
		Frames(1);
	}

	// `press Class[#N].Method [ARG]`: the button that a scene wires to that public handler of the first (N-th) active
	// component of that class is clicked, as Unity's persistent listener calls it. `press Class[#N].field.path[i] [ARG]`:
	// the widget held in that field ([i]: of an array, a list or a toggle group) is used as a player uses it, and the listeners the code wired run.
	// `press A + B`: one click reaches both, e.g. a toggle and the handler that the scene wires to it.
	void Press(string arg)
	{
		Action[] acts;
		try { acts = arg.Split(" + ").Select(Pressed).ToArray(); }
		catch (Exception e)
		{
			Console.WriteLine("Player: " + e.Message + " (press " + arg + ")");   // a mistake in the script: it goes on
			return;
		}
		foreach (Action act in acts)
			try { act(); }
			catch (Exception e) { Debug.LogException(e is TargetInvocationException t ? t.InnerException : e); } // as Unity logs an exception of a UI event
	}

	static Action Pressed(string arg)
	{
		string[] w = arg.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		string value = w.Length > 1 ? w[1] : null;
		string[] path = w[0].Split('.');
		string[] name = path[0].Split('#');
		Type type = Game.GetType(name[0]) ?? throw new ArgumentException("no class " + name[0]);
		int n = name.Length > 1 ? int.Parse(name[1]) : 0;
		Component target = ActiveComponents(type).ElementAtOrDefault(n) ?? throw new ArgumentException("no active " + path[0]);
		MethodInfo method = path.Length != 2 ? null : type.GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(m => m.Name == path[1]
			&& (m.GetParameters().Length == (value != null ? 1 : 0) || (value == null && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(typeof(PointerEventData)))));
		if (method != null)
		{
			Type p = method.GetParameters().FirstOrDefault()?.ParameterType;
			object[] args = p == null ? null : new[] { value == null ? new PointerEventData(EventSystem.current) : Convert.ChangeType(value, p, CultureInfo.InvariantCulture) };
			return () => method.Invoke(target, args);
		}
		object widget = target;
		foreach (string part in path.Skip(1))
		{
			string[] field = part.TrimEnd(']').Split('[');
			FieldInfo f = null;
			for (Type t = widget.GetType(); f == null && t != null; t = t.BaseType)
				f = t.GetField(field[0], BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			widget = f?.GetValue(widget) ?? throw new ArgumentException("no handler or field " + part + " in " + widget.GetType().Name);
			if (field.Length > 1)
				widget = widget is ToggleGroup g ? g.transform.GetChild(int.Parse(field[1])).GetComponent<Toggle>() : ((System.Collections.IList)widget)[int.Parse(field[1])];
		}
		if (widget is Selectable s && (!s.IsActive() || !s.interactable))
			throw new ArgumentException(path.Last() + " can't be pressed: hidden or not interactable");
		switch (widget)
		{
			case Button b: return () => b.onClick.Invoke();
			case Toggle t: bool on = value == null ? !t.isOn : bool.Parse(value); return () => t.isOn = on;
			case Slider sl: float v = Float(value); return () => sl.value = v;
			case Dropdown d: int i = int.Parse(value); return () => d.value = i;
			case InputField input: return () => input.text = value ?? "";
		}
		throw new ArgumentException(path.Last() + " is not a widget");
	}

	// The components of that class on active objects of the loaded scenes, in hierarchy order.
	public static IEnumerable<Component> ActiveComponents(Type type) =>
		LoadedComponents(type).Where(c => c.gameObject.activeInHierarchy);

	static IEnumerable<Component> LoadedComponents(Type type, bool rootsOnly = false)
	{
		for (int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; i++)
			foreach (GameObject root in UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).GetRootGameObjects())
				foreach (Component c in rootsOnly ? root.GetComponents<Component>() : root.GetComponentsInChildren<Component>(true))
					if (type.IsInstanceOfType(c))
						yield return c;
	}

	public static int Main(string[] args)
	{
		string dataDir = "PlayerData", scriptFile = null;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--data" && i + 1 < args.Length) dataDir = args[++i];
			else scriptFile = args[i];
		}
		var player = new Player(dataDir);
		using TextReader script = scriptFile != null ? new StreamReader(scriptFile) : Console.In;
		player.Run(script);
		return 0;
	}
}
