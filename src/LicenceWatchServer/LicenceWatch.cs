/*
 * Runs the licence server inside a Windows Forms window: it loads the licence list, shows seat
 * usage in three list views and answers remote seat requests against a shared WatchData. The
 * constructor loads data, starts a second thread that shows this form as a modal dialog, and
 * blocks until the form's Load handler has built WatchData and started a one-second timer.
 * CheckLicence, SignaFromComputer, RemoveComputer, RemoveProgram and the timer all lock the
 * WatchData instance. The timer posts RedrawGui to the form's thread when data has changed, and
 * every three seconds it releases the seats of computers silent for over a minute.
 */
using System;
using System.Collections;
using System.Threading;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Messaging;

using System.Windows.Forms;

using LicenceCreator;

using LicenceUtils;


namespace LicenceWatchServer
{
	public class LicenceWatch : System.Windows.Forms.Form
	{		
		// check time interval between elapse timer
		const int PeriodTimerElapse = 1000;
		// check time interval between call the computer
		
		const int PeriodControlComputersLives = 3000;
		
		/// <summary>
		/// Seconds a computer may stay silent before the sweep releases its seats.
		/// </summary>
		const int MaxIntervalComputersLives    =60;
		
		
		/// <summary>
		/// Startup window that is closed through Invoke when loading fails or once the dialog
		/// thread starts; it may be null.
		/// </summary>
		public static Form hostForm;

		private Thread threadDialog;
		
		private WatchData watchData;
		private LicenceData ld;
		private System.Threading.Timer timer;

		private DateTime prevTimeElapse;
		private DateTime prevControlComputersLives;
		
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ColumnHeader columnHeaderProgram;
		private System.Windows.Forms.ColumnHeader columnHeaderLicence;
		private Animation.AnimateControl animateControl1;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPagePL;
		private System.Windows.Forms.TabPage tabPagePC;
		private System.Windows.Forms.ListView listViewPC;
		private System.Windows.Forms.ColumnHeader columnHeaderPrograms;
		private System.Windows.Forms.ColumnHeader columnHeaderComputers;
		private System.Windows.Forms.TabPage tabPageCP;
		private System.Windows.Forms.ListView listViewCP;
		private System.Windows.Forms.ColumnHeader columnHeaderComputers1;
		private System.Windows.Forms.ColumnHeader columnHeaderPrograms1;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ColumnHeader columnHeaderNumber;
		private System.Windows.Forms.ColumnHeader columnHeaderExpiration;
		
	    
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// A null lease keeps this remoted object alive for the life of the process instead of
		/// letting the default remoting lease expire.
		/// </summary>
		public override Object InitializeLifetimeService()
		{
			return null;
		}
		
		/// <summary>
		/// Load Licences data
		/// </summary>
		private bool LoadData(){
			
			// Both failure paths close the startup window; only the protection check failure also
			// shows a message.
			ld = new LicenceData();
			if(!ld.LoadData()){
				if(hostForm!=null)hostForm.Invoke(new CLOSEDIALOG(hostForm.Close) );
				return false;
			}
			
			if(!ld.CheckCodeProtection()){
				MessageBox.Show("Cannot execute LicenceWatchServer because absent licence for this computer");
				if(hostForm!=null)hostForm.Invoke(new CLOSEDIALOG(hostForm.Close) );
				return false;
			}
				
			return true;
		}
		
		
		// Controlling thread for 1)close  thread of waitnig connection
		//                        2)packing while thread StartDialog creates Gui
		AutoResetEvent guiCreated  =new AutoResetEvent(false);
		
		
		public LicenceWatch():base()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// On a failed load the constructor returns before any dialog thread or timer is
			// started.
			if(!LoadData()){
				return;
			}
				
			
				
			//
			//  Start wait/accept connections thread
			//
			guiCreated = new AutoResetEvent(false);
			StartThreadDialog();
			// Blocks until LicenceWatch_Load, running on the dialog thread, sets the event, so
			// watchData and the timer exist before the constructor returns.
			guiCreated.WaitOne();
			guiCreated.Close();	
			guiCreated=null;
		}

		~LicenceWatch()
		{
		}
		
		
		/// <summary>
		/// Dummy wait/accept connection for initialize timer ans GUI
		/// </summary>
		private void StartThreadDialog(){
			// The form runs on its own thread so that ShowDialog's message loop does not block the
			// constructor's thread.
			threadDialog = new Thread(new ThreadStart(this.StartDialog));
			threadDialog.Start();
			
			//closing host form
			if(hostForm!=null)hostForm.Invoke(new CLOSEDIALOG(hostForm.Close) );
		}
		
		/// <summary>
		/// Runs on the dialog thread, so the tray icon is created on the same thread as the form;
		/// ShowDialog returns only when the form closes.
		/// </summary>
		private	void StartDialog(){
			try{
				NotifyIcon notifyIcon1;
				
				notifyIcon1 =	new System.Windows.Forms.NotifyIcon(this.components);
				notifyIcon1.Visible =true;
				notifyIcon1.Text = this.Text;
				notifyIcon1.Icon  =  new Icon(this.Icon,this.Icon.Width,this.Icon.Height);
				notifyIcon1.Click+= new System.EventHandler(this.notifyIcon1_Click);
				this.ShowDialog();
			}
			catch(Exception e){
				System.Windows.Forms.MessageBox.Show("StartDialog:"+e.Message);
			}
			
		}
			
		/// <summary>
		/// if licence is exists
		/// </summary>
		public bool CheckLicence(string ComputerName ,string Program,DateTime ComputerDate,out int CountDays)
		{	
			
			// The client clock must be within two hours of the server clock in either direction; a
			// client three hours ahead gets false with CountDays set to int.MinValue instead of a
			// day count.
			lock(watchData){
				TimeSpan diff = DateTime.Now - ComputerDate;
				if (Math.Abs(diff.TotalHours)>2) {
					CountDays = int.MinValue;
					return false;
				}
				return watchData.CheckUpdate(ComputerName,Program,out CountDays);
			}
		}
		
		/// <summary>
		/// Update LastTime at compRecord 
		/// because computer  reaction has come to Remoting server
		/// </summary>
		[OneWay]
		public void SignaFromComputer(string ComputerName){
			// OneWay lets callers return without waiting; this only refreshes the last-seen time.
			lock(watchData){
				watchData.UpdateLastTimeCallComputer(ComputerName);
			}
		}
		
		public void RemoveComputer(string computer)
		{
			lock(watchData){
				// An interval of 0 makes the silence check pass, so all of the computer's seats
				// are released at once.
				watchData.CheckRemoveComputerFromData(computer,0);
			}
		}
		
		public void RemoveProgram(string ComputerName ,string Program){
			lock(watchData){
				watchData.RemoveProgram(ComputerName,Program);
			}
		}
		

		protected override void Dispose(bool disposing)
		{
			if(disposing){
				if(components != null){
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#region Windows Form Designer generated code
		//Required by the Windows Form Designer
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenceWatch));
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeaderProgram = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderLicence = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderNumber = new System.Windows.Forms.ColumnHeader();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPagePL = new System.Windows.Forms.TabPage();
			this.tabPagePC = new System.Windows.Forms.TabPage();
			this.listViewPC = new System.Windows.Forms.ListView();
			this.columnHeaderPrograms = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderComputers = new System.Windows.Forms.ColumnHeader();
			this.tabPageCP = new System.Windows.Forms.TabPage();
			this.listViewCP = new System.Windows.Forms.ListView();
			this.columnHeaderComputers1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderPrograms1 = new System.Windows.Forms.ColumnHeader();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.columnHeaderExpiration = new System.Windows.Forms.ColumnHeader();
			this.animateControl1 = new Animation.AnimateControl();
			this.tabControl1.SuspendLayout();
			this.tabPagePL.SuspendLayout();
			this.tabPagePC.SuspendLayout();
			this.tabPageCP.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// listView1
			// 
			this.listView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.columnHeaderProgram,
																						this.columnHeaderLicence,
																						this.columnHeaderNumber,
																						this.columnHeaderExpiration});
			this.listView1.GridLines = true;
			this.listView1.Location = new System.Drawing.Point(0, 0);
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(504, 176);
			this.listView1.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.listView1.TabIndex = 0;
			this.listView1.UseCompatibleStateImageBehavior = false;
			this.listView1.View = System.Windows.Forms.View.Details;
			// 
			// columnHeaderProgram
			// 
			this.columnHeaderProgram.Text = "Programs";
			this.columnHeaderProgram.Width = 130;
			// 
			// columnHeaderLicence
			// 
			this.columnHeaderLicence.Text = "Number of Licences";
			this.columnHeaderLicence.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.columnHeaderLicence.Width = 120;
			// 
			// columnHeaderNumber
			// 
			this.columnHeaderNumber.Text = "Number of computers";
			this.columnHeaderNumber.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.columnHeaderNumber.Width = 120;
			// 
			// tabControl1
			// 
			this.tabControl1.Alignment = System.Windows.Forms.TabAlignment.Bottom;
			this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tabControl1.Controls.Add(this.tabPagePL);
			this.tabControl1.Controls.Add(this.tabPagePC);
			this.tabControl1.Controls.Add(this.tabPageCP);
			this.tabControl1.ImageList = this.imageList1;
			this.tabControl1.Location = new System.Drawing.Point(8, 32);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(512, 201);
			this.tabControl1.TabIndex = 2;
			// 
			// tabPagePL
			// 
			this.tabPagePL.BackColor = System.Drawing.SystemColors.Control;
			this.tabPagePL.Controls.Add(this.listView1);
			this.tabPagePL.ImageIndex = 1;
			this.tabPagePL.Location = new System.Drawing.Point(4, 4);
			this.tabPagePL.Name = "tabPagePL";
			this.tabPagePL.Size = new System.Drawing.Size(504, 174);
			this.tabPagePL.TabIndex = 0;
			this.tabPagePL.Text = "Programs/Licences";
			// 
			// tabPagePC
			// 
			this.tabPagePC.BackColor = System.Drawing.SystemColors.Control;
			this.tabPagePC.Controls.Add(this.listViewPC);
			this.tabPagePC.ImageIndex = 0;
			this.tabPagePC.Location = new System.Drawing.Point(4, 4);
			this.tabPagePC.Name = "tabPagePC";
			this.tabPagePC.Size = new System.Drawing.Size(477, 173);
			this.tabPagePC.TabIndex = 1;
			this.tabPagePC.Text = "Programs/Computers";
			// 
			// listViewPC
			// 
			this.listViewPC.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.listViewPC.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						 this.columnHeaderPrograms,
																						 this.columnHeaderComputers});
			this.listViewPC.GridLines = true;
			this.listViewPC.Location = new System.Drawing.Point(0, 0);
			this.listViewPC.Name = "listViewPC";
			this.listViewPC.Size = new System.Drawing.Size(477, 175);
			this.listViewPC.TabIndex = 0;
			this.listViewPC.UseCompatibleStateImageBehavior = false;
			this.listViewPC.View = System.Windows.Forms.View.Details;
			// 
			// columnHeaderPrograms
			// 
			this.columnHeaderPrograms.Text = "Programs";
			this.columnHeaderPrograms.Width = 150;
			// 
			// columnHeaderComputers
			// 
			this.columnHeaderComputers.Text = "Computers";
			this.columnHeaderComputers.Width = 150;
			// 
			// tabPageCP
			// 
			this.tabPageCP.BackColor = System.Drawing.SystemColors.Control;
			this.tabPageCP.Controls.Add(this.listViewCP);
			this.tabPageCP.ImageIndex = 2;
			this.tabPageCP.Location = new System.Drawing.Point(4, 4);
			this.tabPageCP.Name = "tabPageCP";
			this.tabPageCP.Size = new System.Drawing.Size(477, 173);
			this.tabPageCP.TabIndex = 2;
			this.tabPageCP.Text = "Computers/Programs";
			// 
			// listViewCP
			// 
			this.listViewCP.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.listViewCP.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						 this.columnHeaderComputers1,
																						 this.columnHeaderPrograms1});
			this.listViewCP.GridLines = true;
			this.listViewCP.Location = new System.Drawing.Point(0, 0);
			this.listViewCP.Name = "listViewCP";
			this.listViewCP.Size = new System.Drawing.Size(477, 175);
			this.listViewCP.TabIndex = 0;
			this.listViewCP.UseCompatibleStateImageBehavior = false;
			this.listViewCP.View = System.Windows.Forms.View.Details;
			// 
			// columnHeaderComputers1
			// 
			this.columnHeaderComputers1.Text = "Computers";
			this.columnHeaderComputers1.Width = 150;
			// 
			// columnHeaderPrograms1
			// 
			this.columnHeaderPrograms1.Text = "Programs";
			this.columnHeaderPrograms1.Width = 150;
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "");
			this.imageList1.Images.SetKeyName(1, "");
			this.imageList1.Images.SetKeyName(2, "");
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(144, -16);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(256, 48);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox1.TabIndex = 3;
			this.pictureBox1.TabStop = false;
			// 
			// columnHeaderExpiration
			// 
			this.columnHeaderExpiration.Text = "Expiration date";
			this.columnHeaderExpiration.Width = 120;
			// 
			// animateControl1
			// 
			this.animateControl1.Animating = true;
			this.animateControl1.Image = ((System.Drawing.Bitmap)(resources.GetObject("animateControl1.Image")));
			this.animateControl1.Location = new System.Drawing.Point(8, 0);
			this.animateControl1.Name = "animateControl1";
			this.animateControl1.Size = new System.Drawing.Size(120, 32);
			this.animateControl1.TabIndex = 1;
			// 
			// LicenceWatch
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(528, 246);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.animateControl1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "LicenceWatch";
			this.ShowInTaskbar = false;
			this.Text = "Licence watch server";
			this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
			this.Deactivate += new System.EventHandler(this.LicenceWatch_Deactivate);
			this.Load += new System.EventHandler(this.LicenceWatch_Load);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.LicenceWatch_FormClosed);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LicenceWatch_FormClosing);
			this.tabControl1.ResumeLayout(false);
			this.tabPagePL.ResumeLayout(false);
			this.tabPagePC.ResumeLayout(false);
			this.tabPageCP.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Runs on the dialog thread when ShowDialog first shows the form. It fills the licence
		/// list with 0 computers per program, builds WatchData, starts the timer, and only then
		/// releases the waiting constructor.
		/// </summary>
		private	void LicenceWatch_Load(object sender, System.EventArgs e)
		{
			/// Init  listview of Licencces 
			
			string dateText;
			foreach(ProgramLicence pl in ld.ProgrammLicenceList){
				// DateTime.MaxValue marks a licence with no expiry date.
				dateText = (pl.LicenceDate==DateTime.MaxValue)? "No expiration date" : pl.LicenceDate.ToShortDateString();
				string[] str = {pl.ProgramName, pl.Licence.ToString(), "0",dateText };
				ListViewItem itm = new ListViewItem(str);
				listView1.Items.Add(itm);
			}
			
			//watchData and thread of check litem of computers lives
			watchData = new WatchData(ld.ProgrammLicenceList);
			prevTimeElapse = DateTime.Now;
			prevControlComputersLives= prevTimeElapse;
			
			TimerCallback callBack = new TimerCallback(timerCheckInterval_Elapsed);
			// Fires on thread-pool threads every 1000 ms after a 1000 ms delay, so the callback
			// must not touch controls directly.
			this.timer = new System.Threading.Timer(callBack, null
						, PeriodTimerElapse, PeriodTimerElapse	);
			
			
			//indicate for main work thread
			guiCreated.Set();
		}
		

		//it is called by timer wathing lives of computers
		[MethodImpl(MethodImplOptions.Synchronized)]
		private void timerCheckInterval_Elapsed(object onull){
			// Synchronized serializes overlapping callbacks on this instance, and this check also
			// skips a callback that arrives early.
			TimeSpan timeElapsedNotify = DateTime.Now -prevTimeElapse;
			
			if (timeElapsedNotify.TotalMilliseconds < PeriodTimerElapse) return;
		
			prevTimeElapse= DateTime.Now;
			
			bool isDataChanged;
			
			// IsDataChanged clears itself, so it is read once inside the lock; BeginInvoke then
			// queues the redraw on the form's thread without waiting for it.
			lock(watchData){  isDataChanged =watchData.IsDataChanged; }
			if(isDataChanged){
				// set event for notify windows
				//
				this.BeginInvoke(new REDRAWGUI(this.RedrawGui));
			}
			
			// controling mean time interval between call computers again   
			// it is three times PeriodTimerElapse
		
			TimeSpan timeElapsed = DateTime.Now - prevControlComputersLives;
			// The sweep runs at most every 3000 ms and releases the seats of computers silent for
			// over 60 seconds.
			if (timeElapsed.TotalMilliseconds < PeriodControlComputersLives ) return;
			
			prevControlComputersLives = DateTime.Now;
			
			lock(watchData){
				watchData.CheckTimeIntervalAllComputers(MaxIntervalComputersLives);
			}
		}
		
		/// <summary>
		/// Rebuilds all three lists from scratch while holding the lock, so the timer and remote
		/// calls wait until the redraw finishes.
		/// </summary>
		private void RedrawGui(){
			lock(watchData){
				
				Hashtable licensCounterTable = watchData.LicensCounterTable ;
				Hashtable computerCounterTable = watchData.ComputerCounterTable;
				//Hashtable get sort order are unknown ,therefore sort using SortedList
				SortedList sl = new SortedList(licensCounterTable);
				IList keys = sl.GetKeyList();
				IList values = sl.GetValueList();
				string Program;
				CounterRecord cr;
				string expiration;
				
				listView1.Items.Clear();
				listViewPC.Items.Clear();
				
				for(int i=0;i<sl.Count;i++)
				{
					Program = (string)keys[i];
					cr= (CounterRecord)values[i];
					expiration = (cr.LicenceDate==DateTime.MaxValue)? "No expiration date" : cr.LicenceDate.ToShortDateString();
					string[] str = {Program, cr.LicenceCount.ToString(), cr.listOfComputers.Count.ToString(),expiration };
					ListViewItem itm = new ListViewItem(str);
					listView1.Items.Add(itm);
					
					//Evacuation of information of computers
					SortedList slComps  = new SortedList(cr.listOfComputers);
					IList keysComps  = slComps.GetKeyList();
					
					// Each program gets one row with its first computer, and each further computer
					// gets its own row with the program column blank; a program with no computers
					// still gets one row with an empty computer cell.
					if(keysComps.Count>0) {
						string[] str3 = {Program,(string)keysComps[0]};
						itm = new ListViewItem(str3);
						listViewPC.Items.Add(itm);
					}else{
						string[] str3 = {Program,""};
						itm = new ListViewItem(str3);
						listViewPC.Items.Add(itm);
						continue;
					}
					
					for(int n=1;n<keysComps.Count;n++){
						string[] str4 = {"",(string)keysComps[n]};
						itm = new ListViewItem(str4);
						listViewPC.Items.Add(itm);
					}
				
				}
				
				listViewCP.Items.Clear();
				sl = new SortedList(computerCounterTable);
				keys= sl.GetKeyList();
				values = sl.GetValueList();
				
				for(int i=0;i<sl.Count;i++){
					
					string ComputerName = (string) keys[i];
					CompRecord compRecord=(CompRecord)values[i];
					// Sorts the record's list in place so that programs appear alphabetically;
					// rows are grouped as above, with the roles of computers and programs swapped.
					compRecord.listOfPrograms.Sort();
					
					if (compRecord.listOfPrograms.Count>0) {
						string[] str3 = {ComputerName,(string) compRecord.listOfPrograms[0]};
						ListViewItem itm = new ListViewItem(str3);
						listViewCP.Items.Add(itm);
					}else{
						string[] str3 = {ComputerName,""};
						ListViewItem itm = new ListViewItem(str3);
						listViewCP.Items.Add(itm);
						continue;
					}
					
					for(int n=1;n<compRecord.listOfPrograms.Count;n++){
						string[] str4 = {"",(string) compRecord.listOfPrograms[n]};
						ListViewItem itm = new ListViewItem(str4);
						listViewCP.Items.Add(itm);
					}

				
				}
				
			}
		}
		
		private void LicenceWatch_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Choosing Cancel keeps the dialog open, so ShowDialog does not return.
			if (
				
				MessageBox.Show("Are you sure to close ?", "Close" , MessageBoxButtons.OKCancel) ==DialogResult.Cancel
			)		
			{
				e.Cancel =true;

			}
		}
		
		private void LicenceWatch_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
		}

		private void notifyIcon1_Click (object sender, System.EventArgs e)
		{
       	   
			// A tray click restores a minimized window and brings it forward.
			if (this.WindowState == System.Windows.Forms.FormWindowState.Minimized)
			{
				WindowState = FormWindowState.Normal;
			}
			Activate()  ;  
			TopLevel = true;
		}

		private void LicenceWatch_Deactivate(object sender, System.EventArgs e)
		{
			// The tray click sets TopLevel back to true.
			TopLevel = false;
		}

		/// <summary>
		/// Invoke and BeginInvoke need a delegate type that matches the parameterless Close and
		/// RedrawGui.
		/// </summary>
		delegate void CLOSEDIALOG();
		delegate void REDRAWGUI();
	}
}
