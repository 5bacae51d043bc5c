/*
 * Adds property-change notification and edit snapshots. BeginEdit records the value of every
 * public instance property that has a public setter, CancelEdit writes those values back and
 * raises PropertyChanged for each one, and EndEdit discards the snapshot. Only the property values
 * themselves are saved, so changes made inside a referenced object survive a cancel.
 */
using System.Collections;
using System.ComponentModel;
using System.Reflection;

namespace Helpers.Classes
{
    /// <summary>
    /// Base class
    /// </summary>
    public class BaseFieldClass : INotifyPropertyChanged
    {

        private Hashtable props;

        /// <summary>
        /// Calling it again replaces the earlier snapshot.
        /// </summary>
        public virtual void BeginEdit()
        {
            PropertyInfo[] properties = this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

            props = new Hashtable(properties.Length - 1);

            for (var i = 0; i < properties.Length; i++)
            {
                if (null != properties[i].GetSetMethod())
                {
                    object val = properties[i].GetValue(this, null);

                    props.Add(properties[i].Name, val);
                }
            }
        }

        public virtual void EndEdit()
        {
            props = null;
        }

        /// <summary>
        /// Does nothing without a prior BeginEdit or after EndEdit; a second cancel is also a
        /// no-op, because the snapshot is cleared at the end.
        /// </summary>
        public virtual void CancelEdit()
        {
            if (props == null)
                return;
            else
            {
                PropertyInfo[] properties = this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
                for (var i = 0; i < properties.Length; i++)
                {
                    if (null != properties[i].GetSetMethod())
                    {
                        object val = props[properties[i].Name];
                        properties[i].SetValue(this, val, null);
                        NotifyPropertyChanged(properties[i].Name);
                    }
                }
                props = null;
            }
        }


        public virtual event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// NotifyPropertyChanged
        /// </summary>
        /// <param name="info"></param>
        public virtual void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
