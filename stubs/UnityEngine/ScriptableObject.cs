// Stand-in for the Unity engine: ScriptableObject, the base of data assets loaded from Resources.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {

        public static ScriptableObject CreateInstance(Type type)
        {
            var asset = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.CallMessage(asset, "OnEnable");
            return asset;
        }
    }
}
