// Stands in for UnityEngine.Resources (Unity 4). Under Engine.ResourcesRoot, "<path>.prefab" becomes a GameObject template
// (not live: no scripts run and Find does not see it until it is Instantiate'd); "<path>.txt" / "<path>.bytes" a TextAsset.
// Anything else is art, which is not shipped: a blank placeholder of the kind asked for (a Texture2D for paths under a
// "Textures" folder when no type is given, else an empty GameObject named after the last part of the path).
// Prefab file: one object a line, two spaces of indent a level, the first line the root; "name[ (inactive)][: Type Type ...]",
// the component types looked up by name (or full name) in the loaded assemblies; "member=value" after a type sets a field
// of that component (art data: a string, a bool, or numbers for a float, Vector2 or Vector3, such as a collider's size);
// right after the name, it sets the object's transform ("bg_max_pos: localPosition=2560,0,0").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Resources
	{
		internal static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load(path, null); }
		public static Object Load(string path, Type type)
		{
			string key = path + "|" + type;
			if (!s_Cache.TryGetValue(key, out Object asset)) s_Cache[key] = asset = Read(path, type);
			return asset;
		}

		static Object Read(string path, Type type)
		{
			string file = Path.Combine(Engine.ResourcesRoot, path), name = Path.GetFileName(path);
			Object asset;
			if (File.Exists(file + ".prefab")) asset = ReadPrefab(file + ".prefab");
			else if (File.Exists(file + ".txt")) asset = new TextAsset(File.ReadAllBytes(file + ".txt"));
			else if (File.Exists(file + ".bytes")) asset = new TextAsset(File.ReadAllBytes(file + ".bytes"));
			else
			{
				if (type == null) type = path.Contains("Textures/") ? typeof(Texture2D) : typeof(GameObject);
				if (type == typeof(Object) || type == typeof(GameObject)) asset = new GameObject(name, false);
				else if (type == typeof(Texture)) asset = new Texture2D();
				else if (type == typeof(TextAsset)) return null;
				else asset = (Object)Activator.CreateInstance(type);
			}
			asset.name = name;
			return asset;
		}

		static GameObject ReadPrefab(string file)
		{
			var chain = new List<GameObject>();
			foreach (string line in File.ReadAllLines(file))
			{
				string text = line.Trim();
				if (text.Length == 0) continue;
				int depth = (line.Length - line.TrimStart(' ').Length) / 2, colon = text.IndexOf(':');
				string types = colon < 0 ? "" : text.Substring(colon + 1);
				string name = colon < 0 ? text : text.Substring(0, colon).Trim();
				bool inactive = name.EndsWith("(inactive)");
				if (inactive) name = name.Substring(0, name.Length - "(inactive)".Length).Trim();
				var go = new GameObject(name, false) { m_Active = !inactive };
				chain.RemoveRange(depth, chain.Count - depth);
				if (depth > 0) go.transform.SetParentRaw(chain[depth - 1].transform);
				chain.Add(go);
				Component last = go.transform;	// "member=value" right after the name places the object
				foreach (string typeName in types.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
				{
					if (typeName.Contains('=') && last != null)
					{
						string[] pair = typeName.Split('=');
						FieldInfo field = last.GetType().GetField(pair[0]);
						if (field != null) field.SetValue(last, Value(field.FieldType, pair[1]));
						else last.GetType().GetProperty(pair[0]).SetValue(last, Value(typeof(Vector3), pair[1]));
						continue;
					}
					Type t = Engine.FindType(typeName);
					if (t == null) Debug.LogError("Resources.Load: " + file + ": no component type " + typeName);
					else last = go.AddComponent(t);
				}
			}
			return chain[0];
		}

		static object Value(Type type, string text)
		{
			if (type == typeof(string)) return text;
			if (type == typeof(bool)) return text == "true";
			float[] n = Array.ConvertAll(text.Split(','), v => float.Parse(v, CultureInfo.InvariantCulture));
			if (type == typeof(Vector3)) return new Vector3(n[0], n[1], n[2]);
			if (type == typeof(Vector2)) return new Vector2(n[0], n[1]);
			return Convert.ChangeType(n[0], type, CultureInfo.InvariantCulture);
		}
	}
}
