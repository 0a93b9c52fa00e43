using System;

namespace Gravity.DataBinding
{
    /// <summary>
    /// A bindable trigger carrying a bool; the view listens to Invoked.
    /// </summary>
    public class BooleanEvent
    {
        public event Action<bool> Invoked;

        public void Invoke(bool value)
        {
            if (Invoked != null)
                Invoked(value);
        }
    }
}
