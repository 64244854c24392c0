// Stand-in for the JSONObject class bundled with the socket.io client: a JSON tree; string values are kept as written (neither escaped nor unescaped).
using System.Collections.Generic;
using System.Text;

public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	public Type type = Type.NULL;
	public List<string> keys;
	public List<JSONObject> list;
	public string str;
	bool b;
	string num;

	public JSONObject()
	{
	}

	public JSONObject(Dictionary<string, string> dic)
	{
		type = Type.OBJECT;
		keys = new List<string>();
		list = new List<JSONObject>();
		foreach (KeyValuePair<string, string> kv in dic)
		{
			keys.Add(kv.Key);
			list.Add(new JSONObject { type = Type.STRING, str = kv.Value });
		}
	}

	public JSONObject(string json)
	{
		int i = 0;
		Parse(json, ref i);
	}

	public bool IsNull { get { return type == Type.NULL; } }

	public JSONObject this[int index] { get { return list[index]; } }

	// A missing key (or a value that is not an object) gives null.
	public JSONObject this[string key]
	{
		get
		{
			int n = type == Type.OBJECT ? keys.IndexOf(key) : -1;
			return n < 0 ? null : list[n];
		}
	}

	public override string ToString()
	{
		StringBuilder sb = new StringBuilder();
		Print(sb);
		return sb.ToString();
	}

	void Print(StringBuilder sb)
	{
		switch (type)
		{
			case Type.STRING: sb.Append('"').Append(str).Append('"'); break;
			case Type.NUMBER: sb.Append(num); break;
			case Type.BOOL: sb.Append(b ? "true" : "false"); break;
			case Type.NULL: sb.Append("null"); break;
			default:
				bool obj = type == Type.OBJECT;
				sb.Append(obj ? '{' : '[');
				for (int i = 0; i < list.Count; i++)
				{
					if (i > 0) sb.Append(',');
					if (obj) sb.Append('"').Append(keys[i]).Append("\":");
					list[i].Print(sb);
				}
				sb.Append(obj ? '}' : ']');
				break;
		}
	}

	void Parse(string s, ref int i)
	{
		Skip(s, ref i);
		if (i >= s.Length) return;
		char c = s[i];
		if (c == '{' || c == '[')
		{
			type = c == '{' ? Type.OBJECT : Type.ARRAY;
			keys = type == Type.OBJECT ? new List<string>() : null;
			list = new List<JSONObject>();
			i++;
			for (Skip(s, ref i); s[i] != '}' && s[i] != ']'; Skip(s, ref i))
			{
				if (s[i] == ',') { i++; continue; }
				if (keys != null)
				{
					keys.Add(ReadString(s, ref i));
					Skip(s, ref i);
					i++;
				}
				JSONObject v = new JSONObject();
				v.Parse(s, ref i);
				list.Add(v);
			}
			i++;
		}
		else if (c == '"')
		{
			type = Type.STRING;
			str = ReadString(s, ref i);
		}
		else
		{
			int start = i;
			while (i < s.Length && ",}] \t\r\n".IndexOf(s[i]) < 0) i++;
			// A number keeps its text and prints back unchanged, where the library's JSONObject
			// parses it into a numeric field; any word other than true, false or null is taken as
			// a number.
			string w = s.Substring(start, i - start);
			if (w == "true" || w == "false") { type = Type.BOOL; b = w == "true"; }
			else if (w != "null") { type = Type.NUMBER; num = w; }
		}
	}

	static void Skip(string s, ref int i)
	{
		while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
	}

	// The text between the quotes as written; a backslash only keeps the next character from ending it.
	static string ReadString(string s, ref int i)
	{
		int start = ++i;
		while (s[i] != '"') i += s[i] == '\\' ? 2 : 1;
		return s.Substring(start, i++ - start);
	}
}
