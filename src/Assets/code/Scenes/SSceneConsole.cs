/*
 * An in-game console shows log, warning and error lines both in a full view and as popups, and can
 * be hooked to Unity's log while debug info is on. Text starting with '/' runs a command, looked
 * up by name among instances of every Command subclass found in the loaded assemblies at init.
 * Other text is echoed as a log line. Submitted lines go into a history that the arrow keys
 * browse, highlighting the matching echoed message. Only the newest 100 console messages are kept.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SSceneConsole : SSceneSingleton<SSceneConsole>
{
    [System.Serializable]
    public struct MessageInfos<T>
    {
        public T            messageRef;
        public Transform    parent;
        public GameObject   view;
    }

    public MessageInfos<CUiMessageConsole> messageConsoleInfos;
    public MessageInfos<CUiMessagePopup>   messagePopupInfos;

    //ref
    public Color colorLog;
    public Color colorWarning;
    public Color colorError;

    //ref
    public InputField   input;
    public CUiAutoComplete autoComplete;

    //runtime
    bool                _consoleOpen;
    /// <summary>
    /// Counts back from the newest entry: 1 is the latest submitted line.
    /// </summary>
    int                 _commandIndex; //0: current, 1+: history
    /// <summary>
    /// Slot 0 holds the line being typed, so browsing back down restores it.
    /// </summary>
    List<string>        _history = new List<string> { "" };
    List<CUiMessageConsole>  _messages = new List<CUiMessageConsole>();

    [HideInInspector]
    public List<Command> Commands { get; private set; } = new List<Command>();

    //info
    public CUiMessageConsole Log(           string s) => Print(s, colorLog);
    public CUiMessageConsole Warning(       string s) => Print(s, colorWarning);
    public CUiMessageConsole Error(         string s) => Print(s, colorError);

    //input system
    public override bool TryCancel(bool isEscape = false)
    {
        if (_consoleOpen) return true;
        return false;
    }

    //system
    protected override void OnInit()
    {
        base.OnInit();

        SetConsoleOpen(false);

        messageConsoleInfos.messageRef.gameObject.SetActive(false);
        messagePopupInfos  .messageRef.gameObject.SetActive(false);
        foreach (var a in System.AppDomain.CurrentDomain.GetAssemblies())
        {
            foreach (var t in a.GetTypes())
            {
                if (t.IsSubclassOf(typeof(Command)))
                {
                    // Each subclass is built with its parameterless constructor; one without it
                    // makes CreateInstance throw.
                    Commands.Add((Command)System.Activator.CreateInstance(t));
                }
            }
        }

        SMain.Inst.OnToggleDebug += () =>
        {
            if (GGame.debugInfos) Application.logMessageReceived += Inst.HandleLog;
            else                  Application.logMessageReceived -= Inst.HandleLog;
        };
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // Slot 0 only tracks the field while not browsing, so a recalled line doesn't overwrite
        // the draft.
        if(_commandIndex == 0) _history[0] = input.text;

        //input
        if (GInputs.console.IsKeyDown()) SetConsoleOpen(!_consoleOpen);

        // The arrows are left to the autocomplete list while it is shown.
        if(_consoleOpen && !autoComplete.gameObject.activeInHierarchy)
        {
            if(Input.GetKeyDown(KeyCode.UpArrow))   UpdateCommand(1);
            if(Input.GetKeyDown(KeyCode.DownArrow)) UpdateCommand(-1);
        }
    }

    public void OnGUI()
    {
        if(_consoleOpen && Event.current != null && GInputs.escape.IsKeyCode(Event.current.keyCode) && Event.current.type == EventType.KeyDown)
        {
            SetConsoleOpen(false);
        }
    }

    //interface
    public void OnClose()
    {
        SetConsoleOpen(false);
    }

    public string[] GetCommandsName()
    {
        return Commands.Select(c => c.Name).ToArray();
    }

    public List<Command.Arg> GetArgsFromString(string s)
    {
        // "/give wood=5" becomes "/give", "wood", "5"; the command name is the first arg.
        List<string> splited = s.Split(' ', '=', ':').ToList();
        splited.RemoveAll(x => x.Length == 0);
        return splited.ConvertAll(x => new Command.Arg(x));
    }

    //callback
    public void OnSubmit(string s)
    {
        input.text    = "";
        _history[0]   = "";
        _commandIndex = 0;
        autoComplete.gameObject.SetActive(false);

        CUiMessageConsole message = null;
        // Commands leave message null, so only echoed lines can be highlighted from history.
        if (s.StartsWith('/')) TryExecute(s);
        else                                message = Log(s);

        if (s.Trim(' ').Length > 0)
        {
            // Indices count from the oldest entry: with history ["", "hi"], the next line gets 1,
            // and after insertion ["", "yo", "hi"] recalling index 1 matches 3 - 1 - 1 = 1.
            if(message) message.historyIndex = _history.Count - 1;

            _history.Insert(1, s);
        }

        input.ActivateInputField();
    }

    public void HandleLog(string logString, string stackTrace, LogType type)
    {
        if (type == LogType.Log) Log(logString);
        else if (type == LogType.Warning) Warning(logString);
        else Error(logString);
    }

    //runtime
    void SetConsoleOpen(bool focus)
    {
        // Open shows the full view; closed shows popups instead.
        messageConsoleInfos.view.SetActive( focus);
        messagePopupInfos  .view.SetActive(!focus);
        if (!focus)
        {
            autoComplete.gameObject.SetActive(false);
        }

        if (focus) input.ActivateInputField();

        _consoleOpen   = focus;
        _commandIndex  = 0;
    }

    void UpdateCommand(int offset)
    {
        if(_commandIndex + offset < _history.Count && _commandIndex + offset >= 0)
        {
            CUiMessageConsole oldHighlightMessage = _messages.Find(x => x.historyIndex == _history.Count - _commandIndex - 1);
            if(oldHighlightMessage) oldHighlightMessage.Highlight(false);

            _commandIndex = Mathf.Clamp(_commandIndex + offset, 0, _history.Count - 1);
            input.text    = _history[_commandIndex];

            CUiMessageConsole newHighlightMessage = _messages.Find(x => x.historyIndex == _history.Count - _commandIndex - 1);
            if (newHighlightMessage) newHighlightMessage.Highlight(true);

            input.caretPosition = input.text.Length;
        }
    }

    CUiMessageConsole Print(string s, Color color)
    {
        CUiMessageConsole t = Instantiate(messageConsoleInfos.messageRef, messageConsoleInfos.parent);
        t.gameObject.SetActive(true);
        t.ToggleConsole(_consoleOpen);
        t.SetText(s, color);
        _messages.Add(t);

        //popup
        CUiMessagePopup t2 = Instantiate(messagePopupInfos.messageRef, messagePopupInfos.parent);
        t2.gameObject.SetActive(true);
        t2.SetText(s, color);

        // Only console messages are capped here.
        while(_messages.Count > 100)
        {
            Destroy(_messages[0].gameObject);
            _messages.RemoveAt(0);
        }

        return t;
    }

    //console
    public void TryExecute(string s)
    {
        int     index  = s.IndexOf(' ');
        // "/give wood" gives space index 5 and name "give"; "/help" with no space gives "help".
        string  name   = index >= 0 ? s.Substring(1, index - 1) : s.Substring(1, s.Length - 1);

        Command command = Commands.Find(x => x.Name == name);
        if(command == null)
        {
            Warning("Command not found: \"" + name + "\"");
            return;
        }
        else
        {
            string result = command.Action(GetArgsFromString(s));
            // A non-null result from a command is reported as an error.
            if (result != null) Error(name + ": " + result);
        }
    }
}
