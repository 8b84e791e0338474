// Stand-in for Unity's event delegates (UnityEngine.Events) under the stand-in host.
namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}
