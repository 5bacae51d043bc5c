// Stand-in for the camera device library's helper classes (namespace CameraControl.Devices.Classes):
// PropertyValue<T>, PhotoCapturedEventArgs and LiveViewData, with only what CameraControl calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace CameraControl.Devices.Classes
{
    /// <summary>A camera setting shown as text: the current value and the values it may take.</summary>
    public class PropertyValue<T>
    {
        public PropertyValue(string value, params string[] values)
        {
            Value = value;
            Values = values.ToList();
        }

        public string Value { get; private set; }
        public List<string> Values { get; }
        public bool IsEnabled { get; set; } = true;

        /// <summary>Takes one of Values (any case); anything else throws, as a camera refuses it.</summary>
        public void SetValue(string value)
        {
            var match = Values.FirstOrDefault(v => string.Equals(v, value?.Trim(), StringComparison.OrdinalIgnoreCase));
            Value = match ?? throw new ArgumentException($"'{value}' is not one of: {string.Join(", ", Values)}");
        }
    }

    public class PhotoCapturedEventArgs : EventArgs
    {
        /// <summary>The camera's object handle, for TransferFile.</summary>
        public object Handle { get; set; }

        /// <summary>The file name on the camera.</summary>
        public string FileName { get; set; }
    }

    public class LiveViewData
    {
        public byte[] ImageData { get; set; }
        public int ImagePosition { get; set; }
    }
}
