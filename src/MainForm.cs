/*
 * Lets the user pick two timeout values and a serial port, then sends the timeouts to a reader as
 * one configuration frame. The constructor fills both timeout lists, asks RTComm for the matching
 * ports with an Automatic entry first, and restores the port saved in user settings. On Set, the
 * chosen caption is saved. Then either the chosen port or, in automatic mode, each detected port
 * in precedence order is tried through send_write_on, whose result code decides the sound and
 * message shown.
 */
using System;
using System.Collections.Generic;
using System.Media;
using System.Windows.Forms;
using System.IO;


namespace V8_Timeout
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Result codes of send_write_on. In automatic mode, only ERROR_OPENING_PORT and
        /// ERROR_NO_READER_FOUND make the search move on to the next port.
        /// </summary>
        const int SUCCESS = 0;
        const int ERROR_OPENING_PORT = -1;
        const int ERROR_NO_READER_FOUND = -2;
        const int ERROR_BAD_APPLICATION = -3;
        const int ERROR_NO_TRANSPONDER_FOUND = -4;
        const int FAILED_BUT_SILENT=-5;

        /// <summary>
        /// Label i pairs with TIMEOUT_VALUES[i], so the two arrays must keep the same length and
        /// order.
        /// </summary>
        string[] TIMEOUT_LABELS = new string[]{"Toujours allumé", "1 minute", "2 minutes", "5 minutes",
            "10 minutes", "30 minutes"
        };

        /// <summary>
        /// The selected list index picks the byte sent, so "2 minutes" at index 2 sends 15.
        /// </summary>
        byte[] TIMEOUT_VALUES = new byte[]{ 0, 8, 15, 39, 78, 234};
        public MainForm()
        {        
            InitializeComponent();

            // Must run before updateCombo, which reads the Automatic caption through Lang.get.
            Lang.init();
                        
            dbox.Items.Clear();
            bbox.Items.Clear();

            for (int i = 0; i < TIMEOUT_LABELS.Length; i++)
            {
                dbox.Items.Add(TIMEOUT_LABELS[i]);
                bbox.Items.Add(TIMEOUT_LABELS[i]);
            }
            dbox.SelectedIndex = 2;
            bbox.SelectedIndex = 2;

            updateCombo();

            string pref = V8_Timeout.Properties.Settings.Default.Serial;
            Console.WriteLine("preferred: " + pref);
            // Matches the saved caption against each entry, and the Automatic entry can match as
            // well. If nothing matches, for example because the saved port is gone, index 0
            // (automatic) is chosen.
            int pindex = -1;
            for (int i = 0; i < portCombo.Items.Count; i++)
            {
                PortInfo p = (PortInfo)portCombo.Items[i];
                if (p.caption == pref)
                {
                    pindex = i;
                    break;
                }
            }

            if (pindex != -1)
            {
                portCombo.SelectedIndex = pindex;
            }
            else
            {
                portCombo.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Index 0 is a placeholder whose name is never set. button1_Click treats index 0 as
        /// automatic mode and never opens that name.
        /// </summary>
        void updateCombo()
        {
            PortInfo[] ports = RTComm.getPorts();
            portCombo.Items.Clear();

            PortInfo p = new PortInfo();
            p.caption = Lang.get(Lang.AUTOMATIC);
            portCombo.Items.Add(p);
            foreach (PortInfo info in ports)
            {
                portCombo.Items.Add(info); 
            }
            
        }


        private void button1_Click(object sender, EventArgs e)
        {
            int retval = SUCCESS;
            Cursor = Cursors.WaitCursor;
            // Saved before any attempt, so the next start reselects this entry even if sending
            // fails.
            V8_Timeout.Properties.Settings.Default.Serial = ((PortInfo)portCombo.SelectedItem).caption;
            V8_Timeout.Properties.Settings.Default.Save();

            if (portCombo.SelectedIndex == 0)
            {
                // automatic mode. try all ports, in the order
                // - wired = already successful
                // - usb
                // - bluetooth
                PortInfo[] ports = RTComm.getPorts();
                if (ports.Length == 0)
                {
                    MessageBox.Show(Lang.get(Lang.ERROR_NO_PORT), Lang.get(Lang.ERROR));
                    Cursor = Cursors.Default;
                    return;
                }
                // sort ports in precedence order
                List<PortInfo> sorted_ports = new List<PortInfo>();

                // wired
                foreach (PortInfo p in ports)
                {
                    // Contains compares references, and getPorts returns cached objects, so a port
                    // marked wired earlier is tried first. Every port is USB or Bluetooth, so all
                    // ports end up in the list.
                    if (p.wired && ! sorted_ports.Contains(p))
                    {
                        sorted_ports.Add(p);
                    }
                }

                foreach (PortInfo p in ports)
                {
                    if (p.bus == Bus.USB && ! sorted_ports.Contains(p))
                    {
                        sorted_ports.Add(p);
                    }
                }

                foreach (PortInfo p in ports)
                {
                    if (p.bus == Bus.Bluetooth && ! sorted_ports.Contains(p))
                    {
                        sorted_ports.Add(p);
                    }
                }

                Console.WriteLine("Sorted ports:");
                foreach (PortInfo pi in sorted_ports)
                {
                    Console.WriteLine(pi.caption);
                }

                // now try each port at least once
                foreach (PortInfo p in sorted_ports)
			    {
                    retval = send_write_on(p.name);
                    // These results mean a reader answered, so the search stops and the cached
                    // port is marked wired for next time. Example: COM3 gives
                    // ERROR_NO_READER_FOUND and COM5 gives FAILED_BUT_SILENT, so COM5 is marked.
                    // If every port fails, retval keeps the last port's error.
                    if (retval == SUCCESS || retval == ERROR_NO_TRANSPONDER_FOUND || retval == ERROR_BAD_APPLICATION || retval == FAILED_BUT_SILENT)
                    {
                        p.wired = true;
                        break;
                    }
			    }
            }
            else
            {
                // manual mode
                PortInfo p = (PortInfo)portCombo.SelectedItem;
                retval = send_write_on(p.name);
            }


            if (retval == SUCCESS)
            {
                SystemSounds.Asterisk.Play();
                MessageBox.Show(Lang.get(Lang.SUCCESS));
            }
            else if (retval == ERROR_NO_TRANSPONDER_FOUND)
            {
                SystemSounds.Hand.Play();
                MessageBox.Show(Lang.get(Lang.ERROR_NO_TRANSPONDER), Lang.get(Lang.ERROR));
            }
            else if (retval == ERROR_BAD_APPLICATION)
            {
                SystemSounds.Hand.Play();
                MessageBox.Show(Lang.get(Lang.ERROR_BAD_APPLICATION), Lang.get(Lang.ERROR));
            }
            else if (retval != FAILED_BUT_SILENT)
            {
                SystemSounds.Hand.Play();
                MessageBox.Show(Lang.get(Lang.ERROR_NO_READER), Lang.get(Lang.ERROR));
            }
            Cursor = Cursors.Default;
        }

        int send_write_on(string pname)
        {
            // Any reply other than 0x86, or a timeout caught below, leaves this value and is
            // reported as no transponder.
            int retval = ERROR_NO_TRANSPONDER_FOUND;
            RTComm comm = new RTComm();
            bool opened = comm.open(pname);
            if (!opened)
            {
                return ERROR_OPENING_PORT;
            }
            bool pinged = comm.ping(2);
            if (!pinged)
            {
                comm.close();
                return ERROR_NO_READER_FOUND;
            }

            try
            {
                // The payload is 0x06, then the default and Bluetooth bytes. With both lists on "2
                // minutes" it is 06 0F 0F, sent as FE 00 06 0F 0F FE 01.
                byte[] batt1 = new byte[] { TIMEOUT_VALUES[dbox.SelectedIndex] };
                byte[] batt2 = new byte[] { TIMEOUT_VALUES[bbox.SelectedIndex] };
                
                MemoryStream ms = new MemoryStream();

                ms.WriteByte(0x06); // write config
                ms.Write(batt1, 0, batt1.Length);
                ms.Write(batt2, 0, batt2.Length);

                comm.send_raw_command(ms.ToArray());

                // Waits up to the 2500 ms read timeout that ping set.
                int retbyte = comm.ReadByte();
                if (retbyte == 0x86)
                {
                    MessageBox.Show("OK");
                    // Returns FAILED_BUT_SILENT after showing "OK", so button1_Click adds no
                    // second dialog.
                    retval = FAILED_BUT_SILENT;
                }
            }
            catch (Exception expt)
            {
            }

            comm.close();
            return retval;
        }
    }
}
