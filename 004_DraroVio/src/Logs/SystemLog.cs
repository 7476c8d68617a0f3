using System;
using System.Diagnostics;
using DraroVio.AccessControl;

namespace DraroVio.Logs
{
    /// <summary>
    /// Writes an error or message to the server log (api/log) through OblaTra.Client.Log, with the
    /// session token and the system name. Never throws.
    /// </summary>
    public static class SystemLog
    {
        public static void Write(object obj)
        {
            try
            {
                Debug.WriteLine(obj);
                OblaTra.Client.Log.Write(obj is Exception ex ? ex.ToString() : obj, UserSession.Token, Reg.Sistema);
            }
            catch
            {
            }
        }
    }

    /// <summary>Log of errors: same destination as SystemLog.</summary>
    public static class ErroLog
    {
        public static void Write(object obj) => SystemLog.Write(obj);
    }

    /// <summary>Log to the debug console only.</summary>
    public static class ConsoleLog
    {
        public static void Write(object obj) => Debug.WriteLine(obj);
    }
}
