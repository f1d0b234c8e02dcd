// Unity engine stand-in for AndroidJavaObject and AndroidJavaClass. They exist for the build only: there is no
// Java VM on this host, so creating one throws NotSupportedException (the Android branches are never taken).
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args)
		{
			throw new NotSupportedException("No Java VM: " + className);
		}

		public void Dispose()
		{
		}

		public void Call(string methodName, params object[] args)
		{
			throw new NotSupportedException(methodName);
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			throw new NotSupportedException(methodName);
		}

		public void CallStatic(string methodName, params object[] args)
		{
			throw new NotSupportedException(methodName);
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			throw new NotSupportedException(methodName);
		}

		public FieldType Get<FieldType>(string fieldName)
		{
			throw new NotSupportedException(fieldName);
		}

		public void Set<FieldType>(string fieldName, FieldType val)
		{
			throw new NotSupportedException(fieldName);
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			throw new NotSupportedException(fieldName);
		}

		public void SetStatic<FieldType>(string fieldName, FieldType val)
		{
			throw new NotSupportedException(fieldName);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
