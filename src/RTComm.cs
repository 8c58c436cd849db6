/*
 * Finds reader serial ports through WMI and talks to a reader over one of them with a small framed
 * protocol. getPorts turns matching Plug and Play entries into PortInfo objects cached per COM
 * number in a static table, so repeated scans return the same objects along with any state callers
 * set on them. An instance calls open, ping, then send and read methods on its own SerialPort, and
 * close at the end. Frames start with FE 00 and end with FE 01, and any FE inside the payload is
 * doubled.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Collections;
using System.Management;
using System.Text.RegularExpressions;

namespace V8_Timeout
{
    public class RTComm
    {
        static byte[] PROLOG = new byte[] { 0xfe, 0x00 };
        static byte[] EPILOG = new byte[] { 0xfe, 0x01 };
        static byte[] CMD_LOCK=new byte[]{0x00};
        static byte[] CMD_LOAD_SLICE = new byte[] { 0x01 };
        static byte[] CMD_UNLOCK = new byte[] { 0x02 };
        static byte[] CMD_SEND_BYTES = new byte[] { 0x03 };

        /// <summary>
        /// Shared by every call and instance, keyed by the boxed COM number. Entries are never
        /// removed.
        /// </summary>
        static Hashtable m_ports = new Hashtable();

        public static PortInfo[] getPorts()
        {
            List<PortInfo> ports = new List<PortInfo>();
         
            // USB VID/PID for RT100-V8
            ManagementObjectCollection collection;
            // Selects USB devices with the given vendor and product id, and Bluetooth-enumerated
            // devices with the given service id.
            using (var searcher = new ManagementObjectSearcher("Select Caption,PNPDeviceID From Win32_PnPEntity Where PNPDeviceID Like 'USB\\\\VID_10C4&PID_EA60%' or PNPDeviceID Like 'BTHENUM\\\\{00001101-0000-1000-8000-00805F9B34FB}%'"))
                collection = searcher.Get();

            foreach (ManagementBaseObject o in collection)
            {
                string caption = (string)o.GetPropertyValue("Caption");
                Console.WriteLine(caption);
                // Takes the digits inside "(COMn)". A caption like "USB Serial Port (COM7)" yields
                // cid "7" and port number 7, and captions without that pattern are skipped.
                Match m = new Regex(@".*\(COM([0-9]+)\).*", RegexOptions.IgnoreCase).Match(caption);
                if (m.Success)
                {
                    string cid=m.Groups[1].Value;
                    int port_number = 0;
                    int.TryParse(cid, out port_number);
                    string pnpid = (string)o.GetPropertyValue("PNPDeviceID");
                    if (pnpid.StartsWith("USB"))
                    {
                        // A cached entry wins, so a number first seen over USB keeps its USB bus
                        // and caption even if it is later reported over Bluetooth.
                        PortInfo pinfo = (PortInfo)m_ports[port_number];
                        if (pinfo == null)
                        {
                            pinfo = new PortInfo();
                            pinfo.caption = "COM" + cid + " (USB)";
                            pinfo.name = "COM" + cid;
                            pinfo.bus = Bus.USB;
                            m_ports[port_number] = pinfo;
                        }
                        ports.Add(pinfo);
                    }
                    else
                    {
                        PortInfo pinfo = (PortInfo)m_ports[port_number];
                        if (pinfo == null)
                        {
                            pinfo = new PortInfo();
                            pinfo.caption = "COM" + cid + " (Bluetooth)";
                            pinfo.name = "COM" + cid;
                            pinfo.bus = Bus.Bluetooth;
                            m_ports[port_number] = pinfo;
                        }
                        ports.Add(pinfo);
                    }
                }
            }
            collection.Dispose();

            return ports.ToArray();
        }

        SerialPort m_port;

        /// <summary>
        /// Doubles each FE so it cannot be read as the start of a prolog or epilog, and the buffer
        /// of 2*length fits the case where every byte is FE. Example: 06 FE 08 goes out as 06 FE FE
        /// 08.
        /// </summary>
        private void send_escaped_bytes(byte[] bytes, int offset, int length)
        {
            byte[] ext = new byte[2 * length];
            int j = 0;
            for (int i = 0; i < length; i++ )
            {
                byte b = bytes[offset + i];
                ext[j++] = b;
                if (b == 0xfe)
                {
                    ext[j++] = b;
                }
            }
            m_port.Write(ext, 0, j);
        }

        /// <summary>
        /// Opens at 9600 baud with 8 data bits, no parity and one stop bit. A failed open returns
        /// false with m_port still assigned, which close tolerates.
        /// </summary>
        public bool open(string pname)
        {
            m_port = new SerialPort(pname, 9600, Parity.None, 8, StopBits.One);
            try
            {
                m_port.Open();
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends an empty frame and waits for 0x80, up to ntries times, with 500 ms timeouts. A
        /// timeout only moves on to the next try. On success the read timeout rises to 2500 ms for
        /// later replies.
        /// </summary>
        public bool ping(int ntries)
        {
            byte[] PING = new byte[] { 0xfe, 0x00, 0xfe, 0x01 };
            m_port.WriteTimeout = 500;
            m_port.ReadTimeout = 500;
            for (int i = 0; i < ntries; i++ )
            {
                try
                {
                    m_port.Write(PING, 0, PING.Length);
                    int retval = m_port.ReadByte();
                    if (retval == 0x80)
                    {
                        m_port.ReadTimeout = 2500;
                        return true;
                    }
                }
                catch (Exception e)
                {  // timeout
                }
            }

            return false;
        }

        /// <summary>
        /// Expects 0x84, then an id byte and a version byte. Any other first byte, or an exception,
        /// returns null.
        /// </summary>
        public AppInfo get_loaded_application()
        {
            byte[] CMD_APP_GET = new byte[] { 0xfe, 0x00, 0x04, 0xfe, 0x01 };
            try
            {
                m_port.Write(CMD_APP_GET, 0, CMD_APP_GET.Length);
                int retval = m_port.ReadByte();
                if (retval == 0x84)
                {
                    AppInfo info = new AppInfo();
                    info.id = m_port.ReadByte();
                    info.version = m_port.ReadByte();
                    return info;
                }
            }
            catch (Exception e)
            { // fail
            }
            return null;
        }

        /// <summary>
        /// Puts CMD_SEND_BYTES unescaped after the prolog and before the escaped payload, which is
        /// the byte send_raw_command leaves out.
        /// </summary>
        public void send_command(byte[] command)
        {
            try
            {
                m_port.Write(PROLOG, 0, PROLOG.Length);
                m_port.Write(CMD_SEND_BYTES, 0, CMD_SEND_BYTES.Length);
                send_escaped_bytes(command, 0, command.Length);
                m_port.Write(EPILOG, 0, EPILOG.Length);
            }
            catch (Exception expt)
            {
            }
        }

        public void send_raw_command(byte[] command)
        {
            try
            {
                m_port.Write(PROLOG, 0, PROLOG.Length);
                send_escaped_bytes(command, 0, command.Length);
                m_port.Write(EPILOG, 0, EPILOG.Length);
            }
            catch (Exception expt)
            {
            }
        }



        public int ReadByte()
        {
            return m_port.ReadByte();
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return m_port.Read(buffer, offset, count);
        }

        public void close()
        {
            if (m_port != null && m_port.IsOpen)
            {
                m_port.Close();
            }
        }
    }

    public enum Bus { USB, Bluetooth };

    public class PortInfo
    {
        public string caption;
        public string name;
        public Bus bus;
        /// <summary>
        /// Set by MainForm when a reader answers on this port. The getPorts cache keeps it for the
        /// rest of the run.
        /// </summary>
        public bool wired = false; // is config reflected by the device ?
        public override String ToString()
        {
            return caption;
        }
    }

    public class AppInfo
    {
        public int id;
        public int version;
    }
}
