using System;

namespace Gravity.DataBinding
{
    /// <summary>
    /// A bindable animator trigger; the view listens to Triggered.
    /// </summary>
    public class AnimatorTrigger
    {
        public event Action Triggered;

        public void SetTrigger()
        {
            if (Triggered != null)
                Triggered();
        }
    }
}
