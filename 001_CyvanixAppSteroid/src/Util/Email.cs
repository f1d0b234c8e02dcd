using UnityEngine;
namespace Cyvanix.AppSteroid.Util
{
    /// <summary>
    /// Holds only a static Send entry point. Instances carry no state.
    /// </summary>
    public class Email
    {
        public Email()
        {
        }
        public static void Send(string title, string message, string to, string callbackObjectName)
        {

        }
    }
}
