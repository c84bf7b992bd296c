// Stand-in for the engine's UnityEvent types: listener lists that the game invokes and the
// host (scenes, tests) wires with AddListener, as a scene's persistent listeners would be.
// Like persistent listeners, Instantiate copies them: one whose target is in the copied tree
// calls the copy's counterpart.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent
    {
        [SerializeField]
        private List<Action> _listeners = new List<Action>();

        public void AddListener(Action call)
        {
            (_listeners ??= new List<Action>()).Add(call);
        }

        public void RemoveListener(Action call)
        {
            _listeners?.Remove(call);
        }

        public void Invoke()
        {
            foreach (Action call in (_listeners ?? new List<Action>()).ToArray())
            {
                call();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [SerializeField]
        private List<Action<T0>> _listeners = new List<Action<T0>>();

        public void AddListener(Action<T0> call)
        {
            (_listeners ??= new List<Action<T0>>()).Add(call);
        }

        public void RemoveListener(Action<T0> call)
        {
            _listeners?.Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Action<T0> call in (_listeners ?? new List<Action<T0>>()).ToArray())
            {
                call(arg0);
            }
        }
    }
}
