// Stand-in for the Input System package (UnityEngine.InputSystem): the value of an action, as
// PlayerInput hands it to an On<Action> message. No devices or action maps.
namespace UnityEngine.InputSystem
{
    public class InputValue
    {
        readonly object value;

        public InputValue(object value)
        {
            this.value = value;
        }

        public T Get<T>() => (T)value;

        // A button counts as pressed from half way.
        public bool isPressed => Get<float>() >= 0.5f;
    }
}
