/*
 * Bridges an Android proximity sensor to C#. It creates one persistent GameObject that hosts a
 * Java helper object and receives its readings as string messages. Init does nothing off Android,
 * and does nothing again while the instance exists. Release unregisters the listener, disposes the
 * Java object and destroys the GameObject. Readings are parsed to float and raised through the
 * static OnProximitySensorChanged event.
 */
using System;
using UnityEngine;

namespace Cyvanix.AppSteroid.Util
{
    public class Sensor : MonoBehaviour
    {
        public static event Action<float> OnProximitySensorChanged;
        //近接センサ

        AndroidJavaObject sensor;
        static Sensor instance;

        bool ProximitySensorListenerRegistered = false;

        public static void Init()
        {
            if (Application.platform != RuntimePlatform.Android) { return; }

            if (instance == null)
            {
                GameObject go = new GameObject("CyvanixAppSteroidSensor");
                instance = go.AddComponent<Sensor>();
                
                instance.sensor = new AndroidJavaObject("com.cyvanix.sdk.unity.UnitySensor");

                // The GameObject name and the handler method name let the Java side address its
                // messages to _OnProximitySensorChanged.
                instance.sensor.Call("RegisterListnerProximitySensor",
				                     instance.gameObject.name, "_OnProximitySensorChanged");

                //シーンが遷移してもオブジェクトが破棄されないようにする
                DontDestroyOnLoad(instance.gameObject);
            }
        }

        public static void Release()
        {
            if (instance != null)
            {
                instance.sensor.Call("UnregisterListnerProximitySensor");

                instance.sensor.Dispose();

                Destroy(instance.gameObject);
            }
        }

        private void _OnProximitySensorChanged(string value)
        {
            if (OnProximitySensorChanged != null)
            {
                try
                {
                    // If float.Parse cannot read the value, or a subscriber throws, the exception
                    // is swallowed, so no reading is delivered and nothing reports the failure.
                    OnProximitySensorChanged(float.Parse(value));
                }
                catch { }
            }
        }
    }
}
