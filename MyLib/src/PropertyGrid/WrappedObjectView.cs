/*
 * Holds an arbitrary target object and lets subclasses react to each assignment through
 * OnTargetChanged; ToString shows the target's own text, or an empty string when no target is set.
 */
using System.ComponentModel;

namespace MyLib.PropertyGrid
{
    public class WrappedObjectView
    {
        private object target;

        [Browsable(false)]
        public object Target
        {
            get { return target; }
            set
            {
                target = value;
                // Runs on every assignment, including null or the same object again.
                this.OnTargetChanged();
            }
        }

        protected virtual void OnTargetChanged()
        {
        }

        public override string ToString()
        {
            return this.Target != null ? this.Target.ToString() : string.Empty;
        }
    }
}
