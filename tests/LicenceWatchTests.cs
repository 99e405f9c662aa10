/*
 * NUnit tests for the licence server, run against the shipped Licences.txt. From the assertions,
 * that file holds three programs: Editor with 3 dated seats, Viewer with 2 seats and no expiry,
 * and an expired Calculator. Server builds a LicenceWatch without running its constructor and
 * injects fresh WatchData, so each test starts with all seats free. Reflection helpers reach
 * private fields and handlers. Answer clicks through any message boxes the code under test shows.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using Animation;
using LicenceCreator;
using LicenceUtils;
using LicenceWatchServer;
using NUnit.Framework;

/// <summary>
/// STA is needed because the tests create forms and controls and show modal message boxes.
/// </summary>
[TestFixture, Apartment(ApartmentState.STA)]
public class LicenceWatchTests
{
	/// <summary>
	/// Only non-public instance members match, so a public or static member name makes GetField or
	/// GetMethod return null.
	/// </summary>
	const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

	static object Get(object o, string field){ return o.GetType().GetField(field, Private).GetValue(o); }

	static object Call(object o, string method, params object[] args){
		return o.GetType().GetMethod(method, Private).Invoke(o, args);
	}

	/// <summary>
	/// Asserting the load here makes every test that uses the shipped list fail early if the file
	/// is missing or malformed.
	/// </summary>
	static ArrayList ShippedList(){
		LicenceData ld = new LicenceData();
		Assert.That(ld.LoadData(), Is.True);
		return ld.ProgrammLicenceList;
	}

	// the form's remote methods behind its licence check, on the shipped licence list
	static LicenceWatch Server(out WatchData data){
		// GetUninitializedObject skips the constructor, so no window is built, no licence check
		// runs and no message box appears; only watchData is set, so only methods that use that
		// field can be called.
		LicenceWatch lw = (LicenceWatch)FormatterServices.GetUninitializedObject(typeof(LicenceWatch));
		data = new WatchData(ShippedList());
		typeof(LicenceWatch).GetField("watchData", Private).SetValue(lw, data);
		return lw;
	}

	static int Seats(WatchData data, string program){
		return ((CounterRecord)data.LicensCounterTable[program]).listOfComputers.Count;
	}

	/// <summary>
	/// 61 seconds is just past the 60-second limit the tests pass to CheckTimeIntervalAllComputers.
	/// </summary>
	static void MakeSilent(WatchData data, string computer){
		((CompRecord)data.ComputerCounterTable[computer]).lastTime = DateTime.Now.AddSeconds(-61);
	}

	// runs action and answers every message box it shows with the button; returns the last text shown
	static string Answer(string button, Action action){
		// Stays null if the action shows no message box.
		string text = null;
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
		timer.Interval = 200;
		// The modal message box runs its own message loop, so this tick still fires while action
		// is blocked inside MessageBox.Show. It finds the box by its form type name and private
		// text field, clicks the matching button, and handles one box per tick.
		timer.Tick += delegate {
			foreach(Form f in Application.OpenForms){
				if(f.GetType().Name != "MessageBoxForm") continue;
				text = (string)Get(f, "msgbox_text");
				foreach(Control c in f.Controls)
					if(c is Button && c.Text == button) ((Button)c).PerformClick();
				break;
			}
		};
		timer.Start();
		try{ action(); } finally { timer.Stop(); timer.Dispose(); }
		return text;
	}

	[Test]
	public void Start_LoadsShippedListThenRefusesWithoutServerLicence()
	{
		ArrayList list = ShippedList();
		Assert.That(list.Count, Is.EqualTo(3));
		ProgramLicence viewer = (ProgramLicence)list[1];
		Assert.That(viewer.ProgramName, Is.EqualTo("Viewer"));
		Assert.That(viewer.Licence, Is.EqualTo(2));
		Assert.That(viewer.LicenceDate, Is.EqualTo(DateTime.MaxValue));
		// The test machine has no licence file signed for its name, so the real constructor below
		// shows the refusal and leaves watchData unset.
		Assert.That(new LicenceData().CheckCodeProtection(), Is.False);

		LicenceWatch lw = null;
		string shown = Answer("OK", delegate { lw = new LicenceWatch(); });
		Assert.That(shown, Is.EqualTo("Cannot execute LicenceWatchServer because absent licence for this computer"));
		Assert.That(Get(lw, "watchData"), Is.Null);
	}

	[Test]
	public void LoadData_MissingOrBadFileReturnsFalse()
	{
		string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LicenceData.DataFileName);
		// The shipped file is saved here and written back in the finally block, so later tests
		// still see it.
		string saved = File.ReadAllText(path);
		try{
			File.Delete(path);
			bool loaded = true;
			Assert.That(Answer("OK", delegate { loaded = new LicenceData().LoadData(); }), Does.Contain("not found"));
			Assert.That(loaded, Is.False);

			File.WriteAllText(path, "Editor;three;2099-12-31\n");
			loaded = true;
			Assert.That(Answer("OK", delegate { loaded = new LicenceData().LoadData(); }), Does.Contain("Bad line"));
			Assert.That(loaded, Is.False);
		}
		finally{ File.WriteAllText(path, saved); }
	}

	[Test]
	public void CheckLicence_GrantsSeatsUntilAllTakenAndRefusesClockOff()
	{
		WatchData data;
		LicenceWatch lw = Server(out data);
		int days;
		foreach(string computer in new string[]{"PC1","PC2","PC3"}){
			Assert.That(lw.CheckLicence(computer, "Editor", DateTime.Now, out days), Is.True);
			// The days value is whole days from today's date to Editor's expiry in the shipped
			// file.
			Assert.That(days, Is.EqualTo((int)(new DateTime(2099,12,31) - DateTime.Now.Date).TotalDays));
		}
		// With all three Editor seats taken, a fourth computer is refused and the count stays at
		// 3.
		Assert.That(lw.CheckLicence("PC4", "Editor", DateTime.Now, out days), Is.False);
		Assert.That(Seats(data, "Editor"), Is.EqualTo(3));

		// A client clock three hours ahead of the server is refused with int.MinValue, and no seat
		// is taken.
		Assert.That(lw.CheckLicence("PC5", "Viewer", DateTime.Now.AddHours(3), out days), Is.False);
		Assert.That(days, Is.EqualTo(int.MinValue));
		Assert.That(Seats(data, "Viewer"), Is.EqualTo(0));
	}

	[Test]
	public void CheckLicence_RefusesUnknownAndExpiredAndKeepsOneSeatPerComputer()
	{
		WatchData data;
		LicenceWatch lw = Server(out data);
		int days;
		Assert.That(lw.CheckLicence("PC1", "Unknown", DateTime.Now, out days), Is.False);
		Assert.That(lw.CheckLicence("PC1", "Calculator", DateTime.Now, out days), Is.False);
		// Calculator's date is in the past, so it is refused with negative days.
		Assert.That(days, Is.LessThan(0));
		Assert.That(Seats(data, "Calculator"), Is.EqualTo(0));

		Assert.That(lw.CheckLicence("PC1", "Viewer", DateTime.Now, out days), Is.True);
		// A licence with no expiry reports int.MaxValue days.
		Assert.That(days, Is.EqualTo(int.MaxValue));
		// A repeat request from the same computer is granted again but does not take a second
		// seat.
		Assert.That(lw.CheckLicence("PC1", "Viewer", DateTime.Now, out days), Is.True);
		Assert.That(Seats(data, "Viewer"), Is.EqualTo(1));
		Assert.That(((CompRecord)data.ComputerCounterTable["PC1"]).listOfPrograms.Count, Is.EqualTo(1));
	}

	[Test]
	public void SignaFromComputer_KeepsComputerAlive()
	{
		WatchData data;
		LicenceWatch lw = Server(out data);
		int days;
		lw.CheckLicence("PC1", "Editor", DateTime.Now, out days);
		MakeSilent(data, "PC1");
		// The signal refreshes PC1's last time, so the sweep below keeps it even though it was 61
		// seconds stale.
		lw.SignaFromComputer("PC1");
		data.CheckTimeIntervalAllComputers(60);
		Assert.That(Seats(data, "Editor"), Is.EqualTo(1));
	}

	[Test]
	public void RemoveComputer_FreesAllItsSeats()
	{
		WatchData data;
		LicenceWatch lw = Server(out data);
		int days;
		lw.CheckLicence("PC1", "Editor", DateTime.Now, out days);
		lw.CheckLicence("PC1", "Viewer", DateTime.Now, out days);
		lw.CheckLicence("PC2", "Viewer", DateTime.Now, out days);
		lw.RemoveComputer("PC1");
		Assert.That(Seats(data, "Editor"), Is.EqualTo(0));
		Assert.That(Seats(data, "Viewer"), Is.EqualTo(1));
		Assert.That(data.ComputerCounterTable.ContainsKey("PC1"), Is.False);
	}

	[Test]
	public void RemoveProgram_FreesOneSeat()
	{
		WatchData data;
		LicenceWatch lw = Server(out data);
		int days;
		lw.CheckLicence("PC1", "Editor", DateTime.Now, out days);
		lw.CheckLicence("PC1", "Viewer", DateTime.Now, out days);
		lw.RemoveProgram("PC1", "Editor");
		Assert.That(Seats(data, "Editor"), Is.EqualTo(0));
		Assert.That(Seats(data, "Viewer"), Is.EqualTo(1));
		Assert.That(((CompRecord)data.ComputerCounterTable["PC1"]).listOfPrograms, Is.EqualTo(new string[]{"Viewer"}));
	}

	[Test]
	public void TimerCheck_FreesSilentComputerAndReportsChangeOnce()
	{
		WatchData data;
		LicenceWatch lw = Server(out data);
		int days;
		lw.CheckLicence("PC1", "Editor", DateTime.Now, out days);
		lw.CheckLicence("PC2", "Editor", DateTime.Now, out days);
		// Reading IsDataChanged clears it, so the second read is false until the data changes
		// again.
		Assert.That(data.IsDataChanged, Is.True);
		Assert.That(data.IsDataChanged, Is.False);

		MakeSilent(data, "PC1");
		// PC1's last signal is older than 60 seconds, so it is dropped and its Editor seat freed,
		// while PC2 keeps its seat.
		data.CheckTimeIntervalAllComputers(60);
		Assert.That(Seats(data, "Editor"), Is.EqualTo(1));
		Assert.That(data.ComputerCounterTable.ContainsKey("PC1"), Is.False);
		Assert.That(data.IsDataChanged, Is.True);
		Assert.That(data.IsDataChanged, Is.False);
	}

	[Test]
	public void Window_LoadsResourcesRedrawsThreeTabsAndAsksBeforeClosing()
	{
		LicenceWatch lw = null;
		// The real constructor builds the window and shows the absent-licence message, which is
		// answered with OK; watchData is then injected by hand.
		Answer("OK", delegate { lw = new LicenceWatch(); });
		Assert.That(((ImageList)Get(lw, "imageList1")).Images.Count, Is.EqualTo(3));
		Assert.That(((PictureBox)Get(lw, "pictureBox1")).Image, Is.Not.Null);
		Assert.That(((AnimateControl)Get(lw, "animateControl1")).Image, Is.Not.Null);
		Assert.That(lw.Icon, Is.Not.Null);
		Assert.That(((TabControl)Get(lw, "tabControl1")).TabPages.Count, Is.EqualTo(3));

		WatchData data = new WatchData(ShippedList());
		typeof(LicenceWatch).GetField("watchData", Private).SetValue(lw, data);
		int days;
		lw.CheckLicence("PC2", "Viewer", DateTime.Now, out days);
		lw.CheckLicence("PC1", "Viewer", DateTime.Now, out days);
		lw.CheckLicence("PC1", "Editor", DateTime.Now, out days);
		Call(lw, "RedrawGui");

		ListView programs = (ListView)Get(lw, "listView1");
		Assert.That(programs.Items.Count, Is.EqualTo(3));
		ListViewItem viewer = programs.Items[2];
		Assert.That(new string[]{viewer.SubItems[0].Text, viewer.SubItems[2].Text, viewer.SubItems[3].Text},
			Is.EqualTo(new string[]{"Viewer", "2", "No expiration date"}));
		ListView pc = (ListView)Get(lw, "listViewPC");
		Assert.That(pc.Items.Count, Is.EqualTo(4));
		Assert.That(pc.Items[3].SubItems[1].Text, Is.EqualTo("PC2"));
		ListView cp = (ListView)Get(lw, "listViewCP");
		Assert.That(cp.Items.Count, Is.EqualTo(3));
		Assert.That(cp.Items[1].SubItems[1].Text, Is.EqualTo("Viewer"));

		Call(lw, "notifyIcon1_Click", lw, EventArgs.Empty);
		Assert.That(lw.WindowState, Is.EqualTo(FormWindowState.Normal));

		FormClosingEventArgs closing = new FormClosingEventArgs(CloseReason.UserClosing, false);
		// Answering Cancel to the confirmation sets Cancel to true and keeps the window open;
		// answering OK leaves it false.
		Assert.That(Answer("Cancel", delegate { Call(lw, "LicenceWatch_FormClosing", lw, closing); }), Is.EqualTo("Are you sure to close ?"));
		Assert.That(closing.Cancel, Is.True);
		closing = new FormClosingEventArgs(CloseReason.UserClosing, false);
		Answer("OK", delegate { Call(lw, "LicenceWatch_FormClosing", lw, closing); });
		Assert.That(closing.Cancel, Is.False);
	}

	[Test]
	public void AnimateControl_PaintsImageAndMovesWhenDraggedWithLeftButton()
	{
		Bitmap image = new Bitmap(8, 8);
		using(Graphics g = Graphics.FromImage(image)) g.Clear(Color.Red);
		AnimateControl control = new AnimateControl();
		control.Animating = true;
		control.Image = image;
		// The 8 by 8 red image is painted at the origin of a 16 by 16 target, so pixel (4,4) is
		// red and (12,12) is not.
		Bitmap target = new Bitmap(16, 16);
		using(Graphics g = Graphics.FromImage(target))
			Call(control, "OnPaint", new PaintEventArgs(g, new Rectangle(0, 0, 16, 16)));
		Assert.That(target.GetPixel(4, 4).ToArgb(), Is.EqualTo(Color.Red.ToArgb()));
		Assert.That(target.GetPixel(12, 12).ToArgb(), Is.Not.EqualTo(Color.Red.ToArgb()));

		control.Location = new Point(20, 30);
		// A left-button press at (10,10) followed by a move to (15,17) shifts the control by
		// (5,7), from (20,30) to (25,37); a move with the right button leaves it in place.
		Call(control, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
		Call(control, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 15, 17, 0));
		Assert.That(control.Location, Is.EqualTo(new Point(25, 37)));
		Call(control, "OnMouseMove", new MouseEventArgs(MouseButtons.Right, 0, 40, 40, 0));
		Assert.That(control.Location, Is.EqualTo(new Point(25, 37)));

		Bitmap gif = new Bitmap(new MemoryStream(Convert.FromBase64String("R0lGODlhAgACAPAAAP8AAAAAACH5BAABAAAAIf8LTkVUU0NBUEUyLjADAQAAACwAAAAAAgACAAACAoRRACH5BAABAAAALAAAAAACAAIAgAAA/wAAAAIChFEAOw==")));
		control.Image = gif;
		control.Animating = true;
		// The control is disposed while animating, then the test waits and updates the frames; the
		// assertion expects pixel (0,0) to stay red.
		control.Dispose();
		Thread.Sleep(300);
		ImageAnimator.UpdateFrames(gif);
		Assert.That(gif.GetPixel(0, 0).ToArgb(), Is.EqualTo(Color.Red.ToArgb()), "animation stops when the control is disposed");
	}
}
