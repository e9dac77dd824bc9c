// Stand-ins for the devices the app reaches through Mono.Android: toast, sound, Bluetooth
// printer. They print what a user would see or hear; the printer writes to a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace Android.Widget
{
    public enum ToastLength { Short, Long }

    public class Toast
    {
        private readonly string _text;

        private Toast(string text) => _text = text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Screen.ShowToast(_text);
    }
}

namespace Android.Net
{
    public class Uri
    {
        public Uri(string text) => Text = text;
        public string Text { get; }
        public override string ToString() => Text;
    }
}

namespace Android.Media
{
    public enum RingtoneType { Notification = 2 }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => new Android.Net.Uri("content://settings/system/" + type.ToString().ToLowerInvariant());

        public static Ringtone GetRingtone(Context context, Android.Net.Uri uri) => new Ringtone(uri);
    }

    public class Ringtone
    {
        private readonly Android.Net.Uri _uri;

        internal Ringtone(Android.Net.Uri uri) => _uri = uri;

        public void Play() => Screen.Print("sound: " + _uri);
    }

    public class MediaPlayer
    {
        private string _source;

        public event EventHandler Prepared;

        public event EventHandler Completion;

        public void SetDataSource(string fileDescriptor, long offset, long length) => _source = fileDescriptor;

        public void Prepare() => Prepared?.Invoke(this, EventArgs.Empty);

        /// <summary>The sound plays at once: it prints, and the player completes.</summary>
        public void Start()
        {
            Screen.Print("sound: " + Path.GetFileName(_source));
            Completion?.Invoke(this, EventArgs.Empty);
        }

        public void Release() => _source = null;
    }
}

namespace Android.Bluetooth
{
    /// <summary>
    /// The phone's Bluetooth: device/bluetooth.txt in the sandbox lists the paired devices, one
    /// "name;address" a line; a line "off" turns Bluetooth off; without the file there is no adapter.
    /// </summary>
    public class BluetoothAdapter
    {
        private static string ListPath => Sandbox.DevicePath("bluetooth.txt");

        public static BluetoothAdapter DefaultAdapter => File.Exists(ListPath) ? new BluetoothAdapter() : null;

        private static IEnumerable<string> Lines => File.ReadAllLines(ListPath).Select(l => l.Trim()).Where(l => l.Length > 0);

        public bool IsEnabled => !Lines.Contains("off");

        public ICollection<BluetoothDevice> BondedDevices
            => Lines.Where(l => l.Contains(';')).Select(l => new BluetoothDevice(l.Split(';')[0], l.Split(';')[1])).ToList();
    }

    public class BluetoothDevice
    {
        internal BluetoothDevice(string name, string address)
        {
            Name = name;
            Address = address;
        }

        public string Name { get; }
        public string Address { get; }

        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this);
    }

    /// <summary>
    /// A serial link to the device: what is written lands in device/printer-ADDRESS.txt. A device
    /// takes one link at a time: it refuses a connection while another is open.
    /// </summary>
    public class BluetoothSocket
    {
        private static readonly HashSet<string> Linked = new HashSet<string>();
        private readonly BluetoothDevice _device;

        internal BluetoothSocket(BluetoothDevice device) => _device = device;

        public bool IsConnected => OutputStream != null;
        public Stream OutputStream { get; private set; }

        public void Connect()
        {
            lock (Linked)
                if (!Linked.Add(_device.Address))
                    throw new IOException("read failed, socket might closed or timeout");
            OutputStream = new FileStream(Sandbox.DevicePath("printer-" + _device.Address.Replace(":", "") + ".txt"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite, bufferSize: 1);
        }

        public void Close()
        {
            if (OutputStream != null)
                lock (Linked)
                    Linked.Remove(_device.Address);
            OutputStream?.Dispose();
            OutputStream = null;
        }
    }
}

namespace Android.Views.InputMethods
{
    /// <summary>The on-screen keyboard: it prints when it is shown or hidden.</summary>
    public class InputMethodManager
    {
        public static InputMethodManager Instance { get; } = new InputMethodManager();

        public bool IsSoftInputShown { get; private set; }

        public void ShowSoftInput()
        {
            IsSoftInputShown = true;
            Screen.Print("keyboard shown");
        }

        public void HideSoftInput()
        {
            IsSoftInputShown = false;
            Screen.Print("keyboard hidden");
        }
    }
}
