/*
 * Always answers no when asked whether medium trust is in effect.
 */
using System.Security;
using UnityEngine;

namespace Community.CsharpSqlite
{
    static class HelperMethods
    {
        public static bool IsRunningMediumTrust()
        {
            return false;
        }
    }
}
