/*
 * Each binding serves one source at a time. Bind first detaches from any earlier source,
 * subscribes if the new one notifies, and copies the value once. Unbind detaches and clears the
 * source. Values are read by path and written by property name through Utility.
 */
namespace Gravity.DataBinding
{
    /// <summary>
    /// Copies the value at sourcePath to the target's property, and again each time the source
    /// raises PropertyChanged for the first name of the path.
    /// </summary>
    public class Binding : IBinding
    {
        private readonly string sourcePath;
        private readonly string sourceProperty;
        private readonly object target;
        private readonly string targetProperty;
        private object source;

        public Binding(string sourcePath, object target, string targetProperty)
        {
            this.sourcePath = sourcePath;
            // Only the first segment is watched. For "Player.Name", a change raised as "Player"
            // refreshes the target, but "Name" raised by the Player object itself does not, since
            // only the source is subscribed.
            this.sourceProperty = sourcePath.Split('.')[0];
            this.target = target;
            this.targetProperty = targetProperty;
        }

        public void Bind(object source)
        {
            Unbind();
            this.source = source;

            var notify = source as INotifyPropertyChanged;
            if (notify != null)
                notify.PropertyChanged += OnPropertyChanged;

            UpdateTarget();
        }

        public void Unbind()
        {
            var notify = source as INotifyPropertyChanged;
            if (notify != null)
                notify.PropertyChanged -= OnPropertyChanged;

            source = null;
        }

        void OnPropertyChanged(object sender, string propertyName)
        {
            if (propertyName == sourceProperty)
                UpdateTarget();
        }

        void UpdateTarget()
        {
            Utility.SetPropertyValue(target, targetProperty, Utility.GetPropertyValue(source, sourcePath));
        }
    }
}
