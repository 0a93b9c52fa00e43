// Plain stand-in for the Unity engine (UnityEngine.Animator): holds parameters; no animation runs.
// The host sets the current state's tag with SetStateTag (not a Unity API).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        [System.NonSerialized] string stateTag = "";

        public bool isInitialized { get { return gameObject.activeInHierarchy; } }

        public void SetStateTag(string tag) { stateTag = tag ?? ""; }

        public void SetBool(string name, bool value) { parameters[name] = value; }

        public void SetInteger(string name, int value) { parameters[name] = value; }

        public bool IsInTransition(int layerIndex) { return false; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(stateTag); }

        public void Update(float deltaTime) { }
    }
}
