/*
 * Drives the setup window through its real controls. Each test builds a fresh MainForm beside a
 * Host and finds controls by name. It then sets text boxes, check boxes and radio buttons and
 * clicks buttons. Finally it checks the log, store, device list and message box texts that result.
 * Click selects the tab, then runs a short timer that closes every other open form while the click
 * handler is still running, collecting that form's strings. Dispose releases the form before the
 * host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Wdkdi.Tests
{
	/// <summary>
	/// The setup window, tab by tab, through its own controls and handlers (needs an X display).
	/// </summary>
	public class MainFormTests : IDisposable
	{
		/// <summary>
		/// The two arguments after the first are tab-separated device records; the removal-tab
		/// tests depend on which vendor IDs these records carry.
		/// </summary>
		readonly Host host = new Host(WdkdiMainTests.Huawei,
			"USB\\VID_12D1&PID_1039\\2\tUSB\\VID_12D1&PID_1039\tUSB\\Class_E0&SubClass_01&Prot_03\t",
			"USB\\VID_AAAA&PID_0001\\3\tUSB\\VID_AAAA&PID_0001\t\t");
		readonly MainForm form;

		public MainFormTests()
		{
			// Options is static state read by the form, so it is reset before each form is built;
			// otherwise one test's paths, append setting, mode or flags would carry into the next.
			Options.DriverPath = null;
			Options.LogPath = null;
			Options.LogAppend = false;
			Options.DifxFunction = 'p';
			Options.DifxFlags = 0;
			form = new MainForm();
			// Showing the form and pumping messages lets its startup handlers fill in defaults,
			// such as the log path, before a test reads them.
			form.Show();
			Application.DoEvents();
		}

		T Get<T>(string name) where T : Control
		{
			// Searches nested controls as well; an unknown name throws at the indexer and fails
			// the test at once.
			return (T)form.Controls.Find(name, true)[0];
		}

		void Set(string box, bool check)
		{
			Get<CheckBox>(box).Checked = check;
		}

		/// <summary>
		/// Clicks a button on the given tab; returns the texts of the message boxes the click
		/// opened, each closed as it shows.
		/// </summary>
		List<string> Click(string tab, string button)
		{
			List<string> boxes = new List<string>();
			Get<TabControl>("Wdkdi").SelectedTab = Get<TabPage>(tab);
			Timer timer = new Timer { Interval = 50 };
			// PerformClick runs the handler synchronously, so a modal message box it opens pumps
			// messages and this timer ticks inside it; closing the box lets the handler go on, and
			// a second box is caught on a later tick.
			timer.Tick += (s, e) =>
			{
				foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != form).ToArray())
				{
					// A box's text is gathered from its private string fields and joined with
					// spaces, so assertions use Contains rather than equality.
					boxes.Add(string.Join(" ", box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
						.Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box))));
					box.Close();
				}
			};
			timer.Start();
			Get<Button>(button).PerformClick();
			// By now the handler has returned, so no box is still waiting to be closed.
			timer.Dispose();
			return boxes;
		}

		int Count(string text, string part)
		{
			// Counts occurrences: splitting "a-b-" on "-" gives three pieces, so the result is 2.
			return text.Split(new[] { part }, StringSplitOptions.None).Length - 1;
		}

		[Fact]
		public void LogTab_PathBoxAndAppendBoxSetTheLog()
		{
			Assert.Equal(Path.GetTempPath() + "preinstlog.txt", Get<TextBox>("guiLogfilePath").Text);
			Assert.True(Get<CheckBox>("optAppend").Checked);
			host.Inf("drv/a.inf", "USB\\VID_12D1&PID_1001");
			Get<TextBox>("guiDriverPath").Text = host.Path("drv");
			Get<TextBox>("guiLogfilePath").Text = host.Path("log.txt");

			Set("optAppend", false);
			Click("tabDif", "butOk");
			// With append off, the second run replaces the log, so only one Stats line remains.
			Click("tabDif", "butOk");
			Assert.Equal(1, Count(host.Log, "Stats"));

			Set("optAppend", true);
			Click("tabDif", "butOk");
			Assert.Equal(2, Count(host.Log, "Stats"));

			// The file chooser, cancelled, keeps the log file.
			Click("tabLog", "selectLogfile");
			Click("tabDif", "butOk");
			Assert.Equal(3, Count(host.Log, "Stats"));
		}

		[Fact]
		public void DifTab_ActionsEnableTheirOptions_OkUsesOnlyEnabledOnes()
		{
			string[] boxes = { "optErase", "optForce", "optPresent", "optRepair", "optSilent", "optUnsigned" };
			// One digit per box in the order above, 1 for enabled; after actUninstall only
			// optErase, optForce and optSilent are enabled, giving 110010.
			Func<string> enabled = () => string.Concat(boxes.Select(b => Get<CheckBox>(b).Enabled ? "1" : "0"));
			Assert.Equal("010111", enabled());
			Get<RadioButton>("actInstall").Checked = true;
			Assert.Equal("011111", enabled());
			Get<RadioButton>("actUninstall").Checked = true;
			Assert.Equal("110010", enabled());

			string a = host.Inf("drv/a.inf", "USB\\VID_12D1&PID_1001");
			File.WriteAllText(host.Path("driverstore.txt"), a + "\n");
			Get<TextBox>("guiDriverPath").Text = host.Path("drv");
			Get<TextBox>("guiLogfilePath").Text = host.Path("log.txt");
			Set("optErase", true);
			Set("optRepair", true);
			Set("optSilent", true);
			List<string> shown = Click("tabDif", "butOk");

			// The logged flag value must come only from checked boxes that are enabled, and the
			// package listed in driverstore.txt must be gone from the store.
			Assert.Contains("DriverPackageUninstall (" + a + ", 0x22)", host.Log);
			Assert.Empty(host.Store);
			Assert.Contains("1 INF file(s) processed.\r\nno reboot needed.", Assert.Single(shown));
		}

		[Fact]
		public void DifTab_FolderWithoutInf_SaysSo_EndCloses()
		{
			Get<TextBox>("guiDriverPath").Text = host.Dir;
			Get<TextBox>("guiLogfilePath").Text = host.Path("log.txt");
			// The folder has no INF file, so OK shows exactly one message naming it.
			Assert.Contains("No INF file found in " + host.Dir, Assert.Single(Click("tabDif", "butOk")));

			Click("tabDif", "butCancel");
			Assert.True(form.IsDisposed);
		}

		[Fact]
		public void RemTab_VendorsSetTheVendorId_OtherTakesHexDigitsOnly()
		{
			TextBox vid = Get<TextBox>("vid");
			foreach (string[] vendor in new[] { new[] { "remHuawei", "12D1" }, new[] { "remOption", "0AF0" },
				new[] { "remNovatel", "1410" }, new[] { "remZte", "19D2" }, new[] { "remRndis", "" } })
			{
				Get<RadioButton>(vendor[0]).Checked = true;
				Assert.Equal(vendor[1], vid.Text);
				Assert.False(vid.Enabled);
			}
			Get<RadioButton>("remOther").Checked = true;
			Assert.True(vid.Enabled);

			MethodInfo keyPress = typeof(MainForm).GetMethod("vid_KeyPress", BindingFlags.Instance | BindingFlags.NonPublic);
			// Hex digits and backspace pass through; only G and - come back marked Handled.
			foreach (char key in "0aF\b9G-")
			{
				KeyPressEventArgs e = new KeyPressEventArgs(key);
				keyPress.Invoke(form, new object[] { vid, e });
				Assert.Equal("G-".IndexOf(key) >= 0, e.Handled);
			}
		}

		[Fact]
		public void RemTab_RemoveDeviceEntries()
		{
			string[] devices = host.Devices;
			Get<TextBox>("guiLogfilePath").Text = host.Path("log.txt");
			// Three digits fail the length check before anything is removed, so the device list
			// stays unchanged.
			Get<TextBox>("vid").Text = "12D";
			Assert.Contains("A four hexadecimal digit vendor ID is needed.", Assert.Single(Click("tabRem", "butRemove")));
			Assert.Equal(devices, host.Devices);

			// Removal by vendor must delete only the usbflags key with that vendor's prefix,
			// leaving the other.
			Host.SetUsbflags("12D10001", "19D20001");
			Get<RadioButton>("remHuawei").Checked = true;
			Assert.Contains("2 device entries removed.", Assert.Single(Click("tabRem", "butRemove")));
			Assert.Equal(new[] { devices[2] }, host.Devices);
			Assert.Equal(new[] { "19D20001" }, Host.GetUsbflags().Select(k => k.ToUpper()));

			Host.SetUsbflags();
			// With the usbflags key deleted, removal still drops the matching entry but then
			// reports an error in a second box.
			Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(Host.Usbflags, false);
			Get<RadioButton>("remOther").Checked = true;
			Get<TextBox>("vid").Text = "AAAA";
			List<string> shown = Click("tabRem", "butRemove");
			Assert.Contains("1 device entries removed.", shown[0]);
			Assert.Contains("Error(s) occurred, please check the log file.", shown[1]);
			Assert.Empty(host.Devices);
		}

		public void Dispose()
		{
			form.Dispose();
			host.Dispose();
		}
	}
}
