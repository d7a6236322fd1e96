/*
 * Checks DeviceCollection as a registry keyed on device id and path: adding, finding and removing
 * devices, keys that ignore case, and a key that keeps id and path apart. It also checks that two
 * threads adding one key concurrently let only one device in.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

using QualaTor.Device;
using QualaTor.File;
using static QualaTor.Tests.TestUtil;

namespace QualaTor.Tests
{
    /// <summary>
    /// The device registry, then its keys.
    /// </summary>
    public class DeviceCollectionTests
    {
        [Fact]
        public void AddFindAndRemoveDevices()
        {
            DeviceCollection devices = new DeviceCollection();
            FileSystemEvent handler = (dev, e) => { };
            LocalStorageDevice a = NewDevice("dev1", "/data/a");
            LocalStorageDevice b = NewDevice("dev2", "/data/b");
            // Same id and path as a, but a different instance, so it must be turned away.
            LocalStorageDevice again = NewDevice("dev1", "/data/a");

            Assert.Same(a, devices.AddNewDevice(a, handler));
            Assert.Same(b, devices.AddNewDevice(b, handler));
            Assert.Null(devices.AddNewDevice(again, handler));
            Assert.Same(handler, a.FileEventHandler);
            // A rejected device must not get the handler attached.
            Assert.Null(again.FileEventHandler);
            Assert.Equal(2, devices.Count);
            Assert.Same(a, devices.FindDevice("dev1", "/data/a"));
            // Lookup needs both parts of the key; the right id with another path finds nothing.
            Assert.Null(devices.FindDevice("dev1", "/data/b"));
            Assert.Same(b, devices.GetDeviceByName("DEV2"));
            // HasDevice matches by key, not by instance: again was never added, yet it counts.
            Assert.True(devices.HasDevice(again));

            devices.RemoveDevice(a);
            Assert.False(devices.HasDevice(a));
            Assert.Equal(new[] { b }, devices.Devices);
        }

        [Fact]
        public void KeysIgnoreCaseAndKeepIdAndPathApart()
        {
            DeviceCollection devices = new DeviceCollection();
            LocalStorageDevice dev = NewDevice("dev1", "/data/a");
            LocalStorageDevice noPath = NewDevice("n", null);
            devices.AddNewDevice(dev, null);
            devices.AddNewDevice(noPath, null);

            // Id and path both match regardless of case.
            Assert.Same(dev, devices.FindDevice("DEV1", "/DATA/A"));
            Assert.Null(devices.AddNewDevice(NewDevice("Dev1", "/data/A"), null));
            // "ab"+"c" and "a"+"bc" both get in, so the key does not merge id and path into one
            // string that could collide.
            Assert.NotNull(devices.AddNewDevice(NewDevice("ab", "c"), null));
            Assert.NotNull(devices.AddNewDevice(NewDevice("a", "bc"), null));
            Assert.Same(noPath, devices.FindDevice("n", ""));
            Assert.Null(devices.AddNewDevice(NewDevice("n", ""), null));
        }

        [Fact]
        public void OfTwoThreadsAddingOneKeyOnlyOneGetsIn()
        {
            // Many rounds give the race more chances to show; the Barrier releases both tasks
            // together so the two adds overlap.
            for (int round = 0; round < 200; round++)
            {
                DeviceCollection devices = new DeviceCollection();
                Barrier barrier = new Barrier(2);
                Task<IStorageDevice>[] adds = Enumerable.Range(0, 2).Select(i => Task.Run(() =>
                {
                    barrier.SignalAndWait();
                    return devices.AddNewDevice(NewDevice("d", "/p"), null);
                })).ToArray();

                // Exactly one of the two adds must return a device; the other must return null.
                Assert.Single(adds.Select(t => t.Result), d => null != d);
            }
        }
    }
}
