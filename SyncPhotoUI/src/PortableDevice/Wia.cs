using System;
using System.Collections;

namespace WIA
{
    // Windows Image Acquisition 2.0 Automation (wiaaut.dll, ProgID "WIA.DeviceManager"), reached by
    // late binding: no interop assembly is used. Only what the app calls is here. WIA collections
    // count from 1.

    public class DeviceManager
    {
        private readonly dynamic _com;

        protected DeviceManager(object com)
        {
            _com = com;
        }

        public DeviceInfos DeviceInfos
        {
            get { return new DeviceInfos(_com.DeviceInfos); }
        }
    }

    /// <summary>
    /// Creates the COM device manager; throws when WIA is not registered on this system.
    /// </summary>
    public class DeviceManagerClass : DeviceManager
    {
        public DeviceManagerClass()
            : base(Activator.CreateInstance(Type.GetTypeFromProgID("WIA.DeviceManager", true)))
        {
        }
    }

    public class DeviceInfos : IEnumerable
    {
        private readonly dynamic _com;

        internal DeviceInfos(object com)
        {
            _com = com;
        }

        public int Count
        {
            get { return _com.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            int count = Count;
            for (int i = 1; i <= count; i++)
            {
                yield return new DeviceInfo(_com[i]);
            }
        }
    }

    public class DeviceInfo
    {
        private readonly dynamic _com;

        internal DeviceInfo(object com)
        {
            _com = com;
        }

        public Properties Properties
        {
            get { return new Properties(_com.Properties); }
        }

        /// <summary>
        /// Opens the device; its Items are the folders and pictures on it.
        /// </summary>
        public Items Connect()
        {
            return new Items(_com.Connect().Items);
        }
    }

    public class Properties
    {
        private readonly dynamic _com;

        internal Properties(object com)
        {
            _com = com;
        }

        /// <summary>
        /// The value of the property with this WIA property id, or null when there is none.
        /// </summary>
        public object GetValue(int propertyId)
        {
            int count = _com.Count;
            for (int i = 1; i <= count; i++)
            {
                dynamic property = _com[i];
                if ((int)property.PropertyID == propertyId)
                {
                    return property.Value;
                }
            }
            return null;
        }
    }

    public class Items
    {
        private readonly dynamic _com;

        internal Items(object com)
        {
            _com = com;
        }

        public int Count
        {
            get { return _com.Count; }
        }

        public Item this[int index]
        {
            get { return new Item(_com[index]); }
        }

        /// <summary>
        /// Deletes the item at this index from the device.
        /// </summary>
        public void Remove(int index)
        {
            _com.Remove(index);
        }
    }

    public class Item
    {
        private readonly dynamic _com;

        internal Item(object com)
        {
            _com = com;
        }

        public Properties Properties
        {
            get { return new Properties(_com.Properties); }
        }

        public Items Items
        {
            get { return new Items(_com.Items); }
        }
    }
}
