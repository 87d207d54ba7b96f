// Stands in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass): there is no Java side here, so every call is
// logged with Debug.Log and does nothing (results are default values).
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		readonly string m_Class;
		public AndroidJavaObject(string className, params object[] args) { m_Class = className; }
		void Log(string kind, string name, object[] args)
		{
			Debug.Log("Android " + m_Class + "." + kind + " " + name + "(" + string.Join(", ", args ?? new object[0]) + ")");
		}
		public void Call(string methodName, params object[] args) { Log("Call", methodName, args); }
		public T Call<T>(string methodName, params object[] args) { Log("Call", methodName, args); return default(T); }
		public void CallStatic(string methodName, params object[] args) { Log("CallStatic", methodName, args); }
		public T CallStatic<T>(string methodName, params object[] args) { Log("CallStatic", methodName, args); return default(T); }
		public T GetStatic<T>(string fieldName) { Log("GetStatic", fieldName, null); return default(T); }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
