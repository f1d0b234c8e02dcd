/*
 * Lazily creates one shared T on first read of instance and returns it thereafter.
 */
using UnityEngine;

public class Singleton<T> where T : class , new(){
	
	private Singleton() {}
	static Singleton() {}
	
	private static T obj;
	
	public static T instance {
		get {
			if( obj == null ) {
				obj = new T();
			}
			return obj;
		}
	}
}
