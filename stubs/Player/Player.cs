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

	// Unity draws the screen; the Player prints the texts of the active scenes that appeared or changed during an action.
	readonly Dictionary<Text, string> _shown = new Dictionary<Text, string>();
	void ShowScreen()
	{
		foreach (SScene scene in LoadedComponents(typeof(SScene)))
			if (scene.Active)
				foreach (Text t in scene.GetComponentsInChildren<Text>())
					if (!string.IsNullOrEmpty(t.text) && (!_shown.TryGetValue(t, out string old) || old != t.text))
						Console.WriteLine("[" + scene.name + "] " + (_shown[t] = t.text));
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
		foreach (var scene in LoadedComponents(typeof(SScene)))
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

	// The button that a scene wires to Class.Method is clicked: that public handler of the loaded component is called.
	void Press(string arg)
	{
		string[] w = arg.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		int dot = w[0].LastIndexOf('.');
		Type type = Game.GetType(w[0].Substring(0, dot));
		string methodName = w[0].Substring(dot + 1);
		Component target = type == null ? null : LoadedComponents(type).FirstOrDefault();
		MethodInfo method = type?.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
			.FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == (w.Length > 1 ? 1 : 0));
		if (method == null || (target == null && !method.IsStatic))
		{
			Console.WriteLine("Player: nothing to press for \"" + arg + "\"");
			return;
		}
		object[] args = w.Length > 1 ? new[] { Convert.ChangeType(w[1], method.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) } : null;
		try { method.Invoke(method.IsStatic ? null : target, args); }
		catch (TargetInvocationException e) { Debug.LogException(e.InnerException); } // as Unity logs an exception of a UI event
	}

	static IEnumerable<Component> LoadedComponents(Type type)
	{
		for (int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; i++)
			foreach (GameObject root in UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).GetRootGameObjects())
				foreach (Component c in root.GetComponents<Component>())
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
