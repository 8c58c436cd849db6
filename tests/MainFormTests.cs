using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using V8_Timeout;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// RTComm keeps its PortInfo objects per COM number for the whole run, so each test uses COM
// numbers of its own.
public class MainFormTests
{
    /// <summary>
    /// The expected entries of both timeout lists, in list order; index 2 is "2 minutes", the
    /// choice a new form shows.
    /// </summary>
    static readonly string[] LABELS = { "Toujours allumé", "1 minute", "2 minutes", "5 minutes", "10 minutes", "30 minutes" };

    /// <summary>
    /// Reads a private instance field by name; a misspelt name makes GetField give null, and the
    /// call then throws NullReferenceException.
    /// </summary>
    static T Field<T>(object o, string name)
    {
        return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    /// <summary>No device table and no COM links in the working directory.</summary>
    static void UnplugAll()
    {
        // With no table file, the WMI stub sees an empty device table, so getPorts finds no
        // reader.
        File.Delete("Win32_PnPEntity.tsv");
        foreach (string link in Directory.GetFiles(".", "COM*"))
        {
            File.Delete(link);
        }
    }

    static StringWriter PlugIn(string port, string bus, bool off = false, bool noTransponder = false)
    {
        StringWriter log = new StringWriter();
        // App id 7 and version 3 are what RTCommFramesCommandsAndReadsApplication expects back.
        Reader reader = new Reader(port, bus, log) { off = off, noTransponder = noTransponder, appId = 7, appVersion = 3 };
        reader.PlugIn();
        // Serve blocks until the pseudo-terminal fails, so it runs on a background thread that
        // does not keep the test process alive.
        new Thread(reader.Serve) { IsBackground = true }.Start();
        return log;
    }

    static MainForm Start(string port = null)
    {
        MainForm form = new MainForm();
        form.Show();
        if (port != null)
        {
            ComboBox ports = Field<ComboBox>(form, "portCombo");
            // A caption missing from the list gives index -1, which leaves the combo box with no
            // selection.
            ports.SelectedIndex = ports.Items.Cast<PortInfo>().ToList().FindIndex(p => p.caption == port);
        }
        return form;
    }

    /// <summary>Clicks Set and returns each message box shown, as "title: text", closing it.</summary>
    static List<string> ClickSet(MainForm form)
    {
        List<string> boxes = new List<string>();
        // A Windows Forms timer ticks only while a message loop runs on this thread, so during
        // PerformClick it fires inside the loop of each modal box that the click shows.
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => !(f is MainForm)).ToList())
            {
                // Every open form other than MainForm is taken for a message box and must have a
                // msgbox_text field.
                boxes.Add(box.Text + ": " + Field<string>(box, "msgbox_text"));
                box.Close();
            }
        };
        timer.Start();
        Field<Button>(form, "button1").PerformClick();
        timer.Stop();
        return boxes;
    }

    [Fact]
    public void StartShowsTimeoutListsAndAutomaticPort()
    {
        UnplugAll();
        using (MainForm form = Start())
        {
            Assert.Equal("V8 - Timeout", form.Text);
            foreach (string box in new[] { "dbox", "bbox" })
            {
                ComboBox list = Field<ComboBox>(form, box);
                Assert.Equal(LABELS, list.Items.Cast<string>());
                Assert.Equal(2, list.SelectedIndex);
            }
            // With no table, "Automatic" is the only entry.
            Assert.Equal(new[] { "Automatic" }, Field<ComboBox>(form, "portCombo").Items.Cast<PortInfo>().Select(p => p.caption));
        }
    }

    [Fact]
    public void GetPortsListsReaderPortsInWmiOrder()
    {
        UnplugAll();
        // Only the rows for COM3 and COM5 should come back as ports: "Reader without port" has no
        // (COMn) in its caption, and COM7 has a different vendor and product id. The two ports
        // keep the table's order.
        File.WriteAllLines("Win32_PnPEntity.tsv", new[] {
            "Caption\tPNPDeviceID",
            "USB Serial Port (COM3)\tUSB\\VID_10C4&PID_EA60\\0001",
            "Reader without port\tUSB\\VID_10C4&PID_EA60\\0002",
            "Other device (COM7)\tUSB\\VID_0403&PID_6001\\A1",
            "Serial over Bluetooth (COM5)\tBTHENUM\\{00001101-0000-1000-8000-00805F9B34FB}_LOCALMFG&0002\\7&1",
        });
        PortInfo[] ports = RTComm.getPorts();
        Assert.Equal(new[] { "COM3 (USB)", "COM5 (Bluetooth)" }, ports.Select(p => p.caption));
        Assert.Equal(new[] { "COM3", "COM5" }, ports.Select(p => p.name));
        Assert.Equal(new[] { Bus.USB, Bus.Bluetooth }, ports.Select(p => p.bus).ToArray());
    }

    [Fact]
    public void SetOnChosenPortWritesTimeouts()
    {
        UnplugAll();
        StringWriter reader = PlugIn("COM3", "USB");
        using (MainForm form = Start("COM3 (USB)"))
        {
            Field<ComboBox>(form, "dbox").SelectedIndex = 1;
            Field<ComboBox>(form, "bbox").SelectedIndex = 5;
            // The user picks "1 minute" and "30 minutes". The reader should log command 06
            // followed by the bytes 08 and ea.
            Assert.Equal(new[] { ": OK" }, ClickSet(form));
        }
        Assert.Contains("COM3: 06 08 ea", reader.ToString());
    }

    [Fact]
    public void SetRemembersChosenPort()
    {
        UnplugAll();
        PlugIn("COM6", "Bluetooth");
        Type settings = typeof(MainForm).Assembly.GetType("V8_Timeout.Properties.Settings");
        foreach (string port in new[] { "Automatic", "COM6 (Bluetooth)" })
        {
            using (MainForm form = Start(port))
            {
                ClickSet(form);
            }
            ((ApplicationSettingsBase)settings.GetProperty("Default").GetValue(null)).Reload();
            using (MainForm form = Start())
            {
                // Compares with the caption, so PortInfo's ToString must give its caption.
                Assert.Equal(port, Field<ComboBox>(form, "portCombo").SelectedItem.ToString());
            }
        }
    }

    [Fact]
    public void AutomaticTriesWiredThenUsbThenBluetooth()
    {
        UnplugAll();
        // COM8 is listed but has no link, so opening it fails, and Automatic must reach the
        // Bluetooth reader on COM9.
        File.WriteAllLines("Win32_PnPEntity.tsv", new[] { "Caption\tPNPDeviceID", "Unplugged reader (COM8)\tUSB\\VID_10C4&PID_EA60\\0008" });
        StringWriter bluetooth = PlugIn("COM9", "Bluetooth");
        using (MainForm form = Start("Automatic"))
        {
            Assert.Equal(new[] { ": OK" }, ClickSet(form));
            // The two default choices give 0f 0f.
            Assert.Contains("COM9: 06 0f 0f", bluetooth.ToString());

            StringWriter usb = PlugIn("COM8", "USB");
            Field<ComboBox>(form, "dbox").SelectedIndex = 3;
            Assert.Equal(new[] { ": OK" }, ClickSet(form));
            // After dbox moves to index 3, the first byte becomes 27 while the Bluetooth byte
            // stays 0f. The second Set still goes to COM9, and COM8 logs no frame even though it
            // is now plugged in.
            Assert.Contains("COM9: 06 27 0f", bluetooth.ToString());
            Assert.DoesNotContain("COM8:", usb.ToString());
        }
    }

    [Fact]
    public void SetReportsErrors()
    {
        UnplugAll();
        using (MainForm form = Start("Automatic"))
        {
            Assert.Equal(new[] { "Error: Error, no serial port found. Please connect RT100v8 and turn it on ..." }, ClickSet(form));
        }

        // COM10 cannot be opened, and COM11 is switched off and answers nothing. Both give "No
        // reader found".
        File.WriteAllLines("Win32_PnPEntity.tsv", new[] { "Caption\tPNPDeviceID", "Unplugged reader (COM10)\tUSB\\VID_10C4&PID_EA60\\0010" });
        PlugIn("COM11", "USB", off: true);
        StringWriter noTransponder = PlugIn("COM12", "Bluetooth", noTransponder: true);
        foreach (string port in new[] { "COM10 (USB)", "COM11 (USB)" })
        {
            using (MainForm form = Start(port))
            {
                Assert.Equal(new[] { "Error: No reader found" }, ClickSet(form));
            }
        }
        using (MainForm form = Start("COM12 (Bluetooth)"))
        {
            Assert.Equal(new[] { "Error: No transponder found" }, ClickSet(form));
        }
        // The no-transponder reader did get the 06 frame; it only left it unanswered.
        Assert.Contains("COM12: 06 0f 0f", noTransponder.ToString());
    }

    [Fact]
    public void RTCommFramesCommandsAndReadsApplication()
    {
        UnplugAll();
        StringWriter reader = PlugIn("COM13", "USB");
        RTComm comm = new RTComm();
        Assert.True(comm.open("COM13"));
        try
        {
            Assert.True(comm.ping(2));
            // The reader logs 03 ahead of the four bytes and answers 0x80 + 0x03, so send_command
            // adds that byte. Each fe in the payload arrives as a single fe, so RTComm's escaping
            // and the reader's unescaping agree.
            comm.send_command(new byte[] { 0x01, 0xfe, 0x02, 0xfe });
            Assert.Equal(0x83, comm.ReadByte());
            Assert.Contains("COM13: 03 01 fe 02 fe", reader.ToString());

            // The reader answers command 04 with 84, then 7 and 3.
            AppInfo app = comm.get_loaded_application();
            Assert.Equal(7, app.id);
            Assert.Equal(3, app.version);
        }
        finally
        {
            // Closed in finally, so the port is released even when an assertion fails.
            comm.close();
        }
    }
}
