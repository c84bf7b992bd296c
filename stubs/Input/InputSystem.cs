// Stand-in for the input package: actions that the game enables and listens to, and
// that the host (the start, the tests) performs with a value and cancels, as a device would.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        private static readonly List<InputAction> _all = new List<InputAction>();

        private object _value;

        public InputAction(string name = null)
        {
            this.name = name;
            _all.Add(this);
        }

        public string name { get; }

        public bool enabled { get; private set; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void Enable()
        {
            enabled = true;
        }

        public void Disable()
        {
            enabled = false;
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            return _value is TValue value ? value : default;
        }

        /// <summary>Host side: the device starts and performs the action with a value (callbacks only while enabled).</summary>
        public void Perform<TValue>(TValue value) where TValue : struct
        {
            _value = value;
            if (enabled)
            {
                started?.Invoke(new CallbackContext(this));
                performed?.Invoke(new CallbackContext(this));
            }
        }

        /// <summary>Host side: a button press with no value.</summary>
        public void Perform()
        {
            Perform(1f);
        }

        /// <summary>Host side: the device releases the action; its value returns to default.</summary>
        public void Cancel()
        {
            _value = null;
            if (enabled)
            {
                canceled?.Invoke(new CallbackContext(this));
            }
        }

        internal static void ResetState()
        {
            foreach (InputAction action in _all)
            {
                action._value = null;
                action.enabled = false;
                action.started = null;
                action.performed = null;
                action.canceled = null;
            }
            _all.Clear();
        }

        public struct CallbackContext
        {
            private readonly InputAction _action;

            internal CallbackContext(InputAction action)
            {
                _action = action;
            }

            public InputAction action => _action;

            /// <summary>The action's value; a default context reads default.</summary>
            public TValue ReadValue<TValue>() where TValue : struct
            {
                return _action == null ? default : _action.ReadValue<TValue>();
            }
        }
    }

    public class InputActionReference : Object
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            return new InputActionReference { action = action, name = action.name };
        }
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IEnumerable<TValue>
    {
        private readonly TValue[] _array;

        public ReadOnlyArray(TValue[] array)
        {
            _array = array;
        }

        public int Count => _array?.Length ?? 0;

        public TValue this[int index] => _array[index];

        public static implicit operator ReadOnlyArray<TValue>(TValue[] array)
        {
            return new ReadOnlyArray<TValue>(array);
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            return ((IEnumerable<TValue>)(_array ?? Array.Empty<TValue>())).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
