// Stand-in for the serial reader, a device. It plugs itself in on a pseudo-terminal: COMn in the
// working directory links to it, and its row is added to the WMI stand-in's Win32_PnPEntity.tsv.
// It reads frames fe 00 ... fe 01 (fe fe inside stands for one fe), prints each payload in hex
// and answers 0x80 plus the command byte (the empty ping frame: 0x80), 04 with the application
// id and version after it.
// Usage: mono Reader.exe COMn USB|Bluetooth [--off] [--no-transponder] [--app ID VERSION]
//   --off             switched off: answers nothing
//   --no-transponder  finds no transponder: leaves 06 (write config) unanswered
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

public class Reader
{
    const string TABLE = "Win32_PnPEntity.tsv";
    const int O_RDWR = 2, O_NOCTTY = 0x100;

    [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
    [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
    [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
    [DllImport("libc")] static extern IntPtr ptsname(int fd);
    [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
    [DllImport("libc", SetLastError = true)] static extern int symlink(string target, string linkpath);
    [DllImport("libc", SetLastError = true)] static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
    [DllImport("libc", SetLastError = true)] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

    public bool off, noTransponder;
    public int appId = 1, appVersion = 1;
    string port, bus;
    TextWriter log;
    int master;

    public Reader(string port, string bus, TextWriter log)
    {
        this.port = port;
        this.bus = bus;
        this.log = log;
    }

    public static void Main(string[] args)
    {
        if (args.Length < 2 || (args[1] != "USB" && args[1] != "Bluetooth"))
        {
            Console.Error.WriteLine("usage: Reader.exe COMn USB|Bluetooth [--off] [--no-transponder] [--app ID VERSION]");
            Environment.Exit(2);
        }
        Reader reader = new Reader(args[0], args[1], Console.Out);
        reader.off = args.Contains("--off");
        reader.noTransponder = args.Contains("--no-transponder");
        int app = Array.IndexOf(args, "--app");
        if (app > 0)
        {
            reader.appId = int.Parse(args[app + 1]);
            reader.appVersion = int.Parse(args[app + 2]);
        }
        reader.PlugIn();
        reader.Serve();
    }

    /// <summary>
    /// Opens the pseudo-terminal, links the port name to it and adds the device's row to the
    /// table, in place of an older row for the same port.
    /// </summary>
    public void PlugIn()
    {
        master = posix_openpt(O_RDWR | O_NOCTTY);
        if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
        {
            throw new IOException("no pseudo-terminal: errno " + Marshal.GetLastWin32Error());
        }
        string slave = Marshal.PtrToStringAnsi(ptsname(master));
        // Kept open, else a read on the master fails once the program closes the port.
        open(slave, O_RDWR | O_NOCTTY);
        File.Delete(port);
        if (symlink(slave, port) != 0)
        {
            throw new IOException("cannot link " + port + ": errno " + Marshal.GetLastWin32Error());
        }

        List<string> rows = File.Exists(TABLE) ? File.ReadAllLines(TABLE).ToList() : new List<string> { "Caption\tPNPDeviceID" };
        rows.RemoveAll(row => row.Split('\t')[0].EndsWith("(" + port + ")"));
        rows.Add(bus == "USB"
            ? "Reader stand-in USB (" + port + ")\tUSB\\VID_10C4&PID_EA60\\" + port
            : "Reader stand-in Bluetooth (" + port + ")\tBTHENUM\\{00001101-0000-1000-8000-00805F9B34FB}\\" + port);
        File.WriteAllLines(TABLE, rows);
        log.WriteLine(port + " (" + bus + ") plugged in on " + slave);
    }

    /// <summary>
    /// Reads frames and answers them, until the pseudo-terminal fails.
    /// </summary>
    public void Serve()
    {
        byte[] buffer = new byte[256];
        List<byte> payload = null;
        bool marker = false;
        int n;
        while ((n = (int)read(master, buffer, (IntPtr)buffer.Length)) > 0)
        {
            for (int i = 0; i < n; i++)
            {
                byte b = buffer[i];
                if (marker)
                {
                    marker = false;
                    if (b == 0x00)
                    {
                        payload = new List<byte>();
                    }
                    else if (b == 0x01 && payload != null)
                    {
                        Answer(payload.ToArray());
                        payload = null;
                    }
                    else if (b == 0xfe && payload != null)
                    {
                        payload.Add(b);
                    }
                }
                else if (b == 0xfe)
                {
                    marker = true;
                }
                else if (payload != null)
                {
                    payload.Add(b);
                }
            }
        }
    }

    void Answer(byte[] payload)
    {
        string line = port + ": " + string.Join(" ", payload.Select(b => b.ToString("x2")));
        if (payload.Length == 3 && payload[0] == 0x06)
        {
            line += "  timeouts: default " + payload[1] + ", bluetooth " + payload[2];
        }
        log.WriteLine(line);
        log.Flush();

        if (off || (noTransponder && payload.Length > 0 && payload[0] == 0x06))
        {
            return;
        }
        byte[] answer = payload.Length == 0 ? new byte[] { 0x80 }
            : payload[0] == 0x04 ? new byte[] { 0x84, (byte)appId, (byte)appVersion }
            : new byte[] { (byte)(0x80 + payload[0]) };
        write(master, answer, (IntPtr)answer.Length);
    }
}
