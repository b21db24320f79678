/*
 * Typed view over WrappedObjectView whose Target casts the stored object to T; setting goes
 * through the base setter, so OnTargetChanged still runs.
 */
using System.ComponentModel;
using System.Drawing.Design;

namespace MyLib.PropertyGrid
{
    public class GenericWrappedObjectView<T> : WrappedObjectView
    {
        [Browsable(false)]
        public new T Target
        {
            get { return (T)base.Target; }
            set { base.Target = value; }
        }
    }
}
