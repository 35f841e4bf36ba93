/*
 * Builds text in a StringBuilder and caches its string form, rebuilding it only when Append, Clear
 * or Set has run since the last ToString.
 */
using System.Globalization;
using System.Text;

public class CStringFast
{
	private readonly StringBuilder _builder;
	private string _string = "";
	private bool _dirty;
	/// <summary>
	/// NaN never equals any value, itself included, so the first IsModified call always reports a
	/// change.
	/// </summary>
	private double _value = double.NaN;

	public CStringFast(int capacity)
	{
		_builder = new StringBuilder(capacity);
	}

	// True (and remembered) when value differs from the one given last time
	public bool IsModified(double value)
	{
		if (value == _value)
			return false;
		_value = value;
		return true;
	}

	public void Clear()
	{
		_builder.Clear();
		_dirty = true;
	}

	public void Append(string s)
	{
		_builder.Append(s);
		_dirty = true;
	}

	public void Append(float f)
	{
		_builder.Append(f.ToString(CultureInfo.InvariantCulture));
		_dirty = true;
	}

	public void Set(string s)
	{
		_builder.Clear();
		_builder.Append(s);
		_dirty = true;
	}

	public override string ToString()
	{
		if (_dirty)
		{
			_string = _builder.ToString();
			_dirty = false;
		}
		return _string;
	}
}
