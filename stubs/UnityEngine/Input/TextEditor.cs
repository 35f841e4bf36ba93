// Stand-in for UnityEngine.TextEditor (Unity engine): Copy/Paste go through a process-wide clipboard string.
namespace UnityEngine
{
    public class TextEditor
    {
        /// <summary>
        /// Unity copies and pastes through the system clipboard; this string never leaves the
        /// process.
        /// </summary>
        static string _clipboard = "";
        int _selStart, _selEnd;

        public string text { get; set; } = "";
        public void SelectAll() { _selStart = 0; _selEnd = text.Length; }
        public void Copy() { if (_selEnd > _selStart) _clipboard = text.Substring(_selStart, _selEnd - _selStart); }
        public bool Paste()
        {
            if (string.IsNullOrEmpty(_clipboard)) return false;
            int s = System.Math.Min(_selStart, text.Length), e = System.Math.Min(_selEnd, text.Length);
            text = text.Substring(0, s) + _clipboard + text.Substring(e);
            _selStart = _selEnd = s + _clipboard.Length;
            return true;
        }
    }
}
