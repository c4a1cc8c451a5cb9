// Stand-in for the Unity engine (headless): the UnityEngine.Assertions namespace the scripts import (no member is called).
namespace UnityEngine.Assertions
{
    public static partial class Assert { }
}
