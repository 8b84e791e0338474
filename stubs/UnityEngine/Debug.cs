// Stand-in for Unity's console logging (UnityEngine.Debug) under the stand-in host: writes to stdout.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void LogException(Exception exception) => Console.WriteLine("[Unity:Exception] " + exception);
    }
}
