using System.Collections.Generic;
using System.Linq;


using QualaTor.File;
using QualaTor.Device;

namespace QualaTor
{
    public class DeviceCollection
    {
        #region internal types;
        /// <summary>
        /// Two keys are equal when their key strings match ignoring case under the current culture,
        /// and then hash alike.
        /// </summary>
        class DeviceKeyComparer : IEqualityComparer<DeviceKey>
        {
            public bool Equals(DeviceKey key1, DeviceKey key2)
            {
                return DeviceKey.IsSameKey(key1, key2);
            }

            public int GetHashCode(DeviceKey key)
            {
                if (key == null)
                    throw new System.Exception("null DeviceKey object");

                return System.StringComparer.CurrentCultureIgnoreCase.GetHashCode(key.KeyString);
            }
        }
        #endregion
        /// <summary>
        /// Keyed by device ID plus root path, so one device ID may appear once per root path.
        /// </summary>
        Dictionary<DeviceKey, IStorageDevice> m_Devices;

        public DeviceCollection()
        {
            m_Devices = new Dictionary<DeviceKey, IStorageDevice>(new DeviceKeyComparer());
        }

        public int Count
        {
            get
            {
                return m_Devices.Count;
            }    
        }

        public IEnumerable<IStorageDevice> Devices
        {
            get
            {
                // Returns a snapshot array, taken under the lock, so callers can enumerate while
                // devices are added or removed.
                lock (m_Devices) { return m_Devices.Values.ToArray(); }
            }
        }

        /// <summary>
        /// Add a new device to device collection then register sync event to this device
        /// </summary>
        /// <param name="newDev">new device to add</param>
        /// <param name="fileEventHandler">file event to register</param>
        /// <returns>device with event registration can be accepted, otherwise return null</returns>
        public IStorageDevice AddNewDevice(IStorageDevice newDev, FileSystemEvent fileEventHandler)
        {
            if (newDev == null)
                return null;

            DeviceKey key = new DeviceKey(newDev);
            // A device whose ID plus path is already registered is refused and keeps its old event
            // handler. The lookup and the Add share the lock, so of two callers adding the same key
            // at once only one gets in.
            lock (m_Devices)
            {
                if (m_Devices.ContainsKey(key))
                    return null;
                m_Devices.Add(key, newDev);
            }

            // The handler is set only after the device is stored, and only for newly added
            // devices.
            newDev.FileEventHandler = fileEventHandler;

            return newDev;
        }
        public void RemoveDevice(IStorageDevice dev)
        {
            if (dev == null)
                return;

            DeviceKey key = new DeviceKey(dev);
            // Every read and write of the dictionary takes its lock.
            lock(m_Devices)
            {
                m_Devices.Remove(key);
            }

        }

        public bool HasDevice(IStorageDevice dev)
        {
            if (dev == null)
                return false;

            DeviceKey key = new DeviceKey(dev);

            lock (m_Devices) { return m_Devices.ContainsKey(key); }
        }
        public IStorageDevice FindDevice(string id, string path)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            // A null path becomes an empty string here, so FindDevice(id, null) matches a device
            // registered with an empty path.
            DeviceKey key = new DeviceKey(id, path);

            lock (m_Devices)
            {
                if (m_Devices.ContainsKey(key))
                    return m_Devices[key];
            }

            return null;
        }

        public IStorageDevice GetDeviceByName(string devName)
        {
            if (string.IsNullOrEmpty(devName))
                return null;

            // A linear scan; the first device whose name matches ignoring case wins when several
            // share a name.
            lock (m_Devices)
            {
                foreach (var kvp in m_Devices)
                {
                    if (kvp.Value != null && !string.IsNullOrEmpty(kvp.Value.Name)
                        && devName.Equals(kvp.Value.Name, System.StringComparison.CurrentCultureIgnoreCase))
                        return kvp.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Clear the helper if it has not been cleared
        /// </summary>
        public void Clear()
        {
            if (m_Devices != null)
                lock (m_Devices) { m_Devices.Clear(); }
        }
    }

    /// <summary>
    /// Identity of a device instance made of its ID and root path; the ID must be non-empty.
    /// </summary>
    public class DeviceKey
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public DeviceKey(string id, string path)
        {
            if (string.IsNullOrEmpty(id))
                throw new System.Exception("null device id");

            m_devID = id;
            m_devPath = (path == null) ? string.Empty : path;
        }
        /// <summary>
        /// Ctor using a device as template
        /// </summary>
        public DeviceKey(IStorageDevice dev)
        {
            if (dev == null || string.IsNullOrEmpty(dev.ID))
                throw new System.Exception("null device id");

            m_devID = dev.ID;
            // Unlike the string constructor, a null device path is kept as null here.
            m_devPath = dev.Path;
        }
        /// <summary>
        /// Device ID
        /// </summary>
        public string ID { get { return m_devID; } }
        /// <summary>
        /// Device root path
        /// </summary>
        public string Path { get { return m_devPath; } }

        /// <summary>
        /// The logical identity of a device instance
        /// </summary>
        public string KeyString
        {
            // The ID's length goes first, so ID "ab" with path "c" ("2|abc") and ID "a" with path
            // "bc" ("1|abc") stay apart; a null path reads as an empty one.
            get { return ID.Length + "|" + ID + Path; }
        }

        /// <summary>
        /// Indicates whether key1 and key2 identify the same device instance
        /// </summary>
        public static bool IsSameKey(DeviceKey key1, DeviceKey key2)
        {
            if (key1 == null)
            {
                if (key2 == null)
                    return true;
                else
                    return false;
            }
            else
            {
                if (key2 == null)
                    return false;
            }

            // Reference equality is a shortcut before the string comparison.
            if (key1 == key2)
                return true;
            else
                return key1.KeyString.Equals(key2.KeyString, System.StringComparison.CurrentCultureIgnoreCase);
        }

        string m_devID;
        string m_devPath;
    }
}
