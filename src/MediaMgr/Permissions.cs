/*
 * Shows a dialog that lists the groups and users keyed in MediaSecurity.permissionsLD and edits
 * their Allow and Deny rights for Full Control, List Bin Contents (the Explore boxes), Read, Write
 * and Delete. Selecting a list row loads a MediaPermissionInfo into pi through BinPermissions, and
 * UpdatePermissions copies it into the ten check boxes. Each check box handler then writes its box
 * back into pi and sets or clears related boxes, which raises their own handlers in turn. Add
 * fills the list from an object picker dialog, up to MaxEntities entries, and Remove deletes the
 * selected entry from both mediaSecurity and the list. OK and Apply both call
 * mediaSecurity.Serialize.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Principal;
using System.DirectoryServices;

namespace IxmeZo.Mseries.MediaMgr
{
	/// <summary>
	/// Dialog for editing the bin permissions of groups and users.
	/// </summary>
	public class Permissions : System.Windows.Forms.Form
	{
		/// <summary>
		/// Rights of the selected entry. It starts as an empty MediaPermissionInfo so the check box
		/// handlers have an object to write to before any row is selected, and it is replaced on
		/// every new selection.
		/// </summary>
		private MediaPermissionInfo pi = new MediaPermissionInfo();
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListView listViewGroups;
		private System.Windows.Forms.Button buttonAdd;
		private System.Windows.Forms.ImageList imageList1;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.Label labelPermissions;
		private System.Windows.Forms.Button buttonRemove;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonApply;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckBox checkBoxFullControlAllow;
		private System.Windows.Forms.CheckBox checkBoxFullControlDeny;
		private System.Windows.Forms.CheckBox checkBoxExploreAllow;
		private System.Windows.Forms.CheckBox checkBoxExploreDeny;
		private System.Windows.Forms.CheckBox checkBoxReadAllow;
		private System.Windows.Forms.CheckBox checkBoxReadDeny;
		private System.Windows.Forms.CheckBox checkBoxWriteAllow;
		private System.Windows.Forms.CheckBox checkBoxWriteDeny;
		private System.Windows.Forms.CheckBox checkBoxDeleteAllow;
		private System.Windows.Forms.CheckBox checkBoxDeleteDeny;
		/// <summary>
		/// Created with the host name in InitializeObjectPickerHelper; buttonAdd_Click sets its
		/// scope and filter flags again before each dialog.
		/// </summary>
		private ObjectPickerHelper.CADObjectPicker picker;
		private MediaSecurity mediaSecurity;
		/// <summary>
		/// Cap on entries: Add compares it with both the list count and
		/// mediaSecurity.permissionsLD.Count, and disables the Add button when the list holds
		/// exactly this many.
		/// </summary>
		const int MaxEntities=10;
		private System.Windows.Forms.Label label8;
        /// <summary>
        /// Computer name passed to the picker and compared, ignoring case, with the part of an
        /// entry name before its first backslash to choose how BinPermissions is keyed.
        /// </summary>
        string host;
        /// <summary>
        /// True only while UpdatePermissions assigns the check boxes, so their CheckedChanged
        /// handlers return at once instead of writing into pi or cascading.
        /// </summary>
        bool updateInProgress = false;
		public Permissions(MediaSecurity ms, string host)
		{
			//
			// Required for Windows Form Designer support
			//
			mediaSecurity = ms;
            // host and mediaSecurity must be set before the first row is selected below, because
            // that selection runs listViewGroups_SelectedIndexChanged, which reads both.
            this.host=host;
			InitializeComponent();
			
			// The list is still empty here, so Remove starts disabled; UpdatePermissions enables
			// it once a row is selected.
			if(listViewGroups.SelectedItems.Count==0)
			{
				buttonRemove.Enabled=false;
			}
			
			// The single headerless column is widened to the list width minus 4 so it fills the
			// list.
			listViewGroups.Columns[0].Width=listViewGroups.Width-4; //for screen width resolutions

			// Fills the list from permissionsLD before anything is selected.
			InitializeGroups();
			// Selecting the first row raises SelectedIndexChanged, which loads that entry's rights
			// into the check boxes.
			if (listViewGroups.Items.Count>0)
				listViewGroups.Items[0].Selected=true;
			InitializeObjectPickerHelper(host);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Disposes the designer component container (which owns imageList1) only on an
			// explicit Dispose, then lets the base form release its handle.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.label1 = new System.Windows.Forms.Label();
			this.listViewGroups = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.buttonRemove = new System.Windows.Forms.Button();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.labelPermissions = new System.Windows.Forms.Label();
			this.buttonApply = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.label6 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.checkBoxDeleteDeny = new System.Windows.Forms.CheckBox();
			this.checkBoxDeleteAllow = new System.Windows.Forms.CheckBox();
			this.checkBoxWriteDeny = new System.Windows.Forms.CheckBox();
			this.checkBoxWriteAllow = new System.Windows.Forms.CheckBox();
			this.checkBoxReadDeny = new System.Windows.Forms.CheckBox();
			this.checkBoxReadAllow = new System.Windows.Forms.CheckBox();
			this.checkBoxExploreDeny = new System.Windows.Forms.CheckBox();
			this.checkBoxExploreAllow = new System.Windows.Forms.CheckBox();
			this.checkBoxFullControlDeny = new System.Windows.Forms.CheckBox();
			this.checkBoxFullControlAllow = new System.Windows.Forms.CheckBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(128, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Group or user names:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// listViewGroups
			// 
			this.listViewGroups.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							 this.columnHeader1});
			this.listViewGroups.FullRowSelect = true;
			this.listViewGroups.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.listViewGroups.HideSelection = false;
			this.listViewGroups.Location = new System.Drawing.Point(16, 40);
			this.listViewGroups.MultiSelect = false;
			this.listViewGroups.Name = "listViewGroups";
			this.listViewGroups.Size = new System.Drawing.Size(304, 97);
			this.listViewGroups.TabIndex = 1;
			this.listViewGroups.UseCompatibleStateImageBehavior = false;
			this.listViewGroups.View = System.Windows.Forms.View.Details;
			this.listViewGroups.SelectedIndexChanged += new System.EventHandler(this.listViewGroups_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "";
			this.columnHeader1.Width = 259;
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// buttonRemove
			// 
			this.buttonRemove.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonRemove.Location = new System.Drawing.Point(248, 144);
			this.buttonRemove.Name = "buttonRemove";
			this.buttonRemove.Size = new System.Drawing.Size(75, 23);
			this.buttonRemove.TabIndex = 2;
			this.buttonRemove.Text = "Remove";
			this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
			// 
			// buttonAdd
			// 
			this.buttonAdd.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonAdd.Location = new System.Drawing.Point(168, 144);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Size = new System.Drawing.Size(75, 23);
			this.buttonAdd.TabIndex = 3;
			this.buttonAdd.Text = "Add...";
			this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
			// 
			// labelPermissions
			// 
			this.labelPermissions.Location = new System.Drawing.Point(16, 184);
			this.labelPermissions.Name = "labelPermissions";
			this.labelPermissions.Size = new System.Drawing.Size(176, 23);
			this.labelPermissions.TabIndex = 5;
			this.labelPermissions.Text = "Permissions";
			this.labelPermissions.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// buttonApply
			// 
			this.buttonApply.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonApply.Location = new System.Drawing.Point(240, 328);
			this.buttonApply.Name = "buttonApply";
			this.buttonApply.Size = new System.Drawing.Size(75, 23);
			this.buttonApply.TabIndex = 6;
			this.buttonApply.Text = "Apply";
			this.buttonApply.Click += new System.EventHandler(this.buttonApply_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(160, 328);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 7;
			this.buttonCancel.Text = "Cancel";
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(80, 328);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 8;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(208, 184);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(40, 23);
			this.label6.TabIndex = 10;
			this.label6.Text = "Allow";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(264, 184);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(48, 23);
			this.label7.TabIndex = 11;
			this.label7.Text = "Deny";
			this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel1.Controls.Add(this.checkBoxDeleteDeny);
			this.panel1.Controls.Add(this.checkBoxDeleteAllow);
            this.panel1.Controls.Add(this.label8);
			this.panel1.Controls.Add(this.checkBoxWriteDeny);
			this.panel1.Controls.Add(this.checkBoxWriteAllow);
			this.panel1.Controls.Add(this.checkBoxReadDeny);
			this.panel1.Controls.Add(this.checkBoxReadAllow);
			this.panel1.Controls.Add(this.checkBoxExploreDeny);
			this.panel1.Controls.Add(this.checkBoxExploreAllow);
			this.panel1.Controls.Add(this.checkBoxFullControlDeny);
			this.panel1.Controls.Add(this.checkBoxFullControlAllow);
			this.panel1.Controls.Add(this.label5);
			this.panel1.Controls.Add(this.label4);
			this.panel1.Controls.Add(this.label3);
			this.panel1.Controls.Add(this.label2);
			this.panel1.Location = new System.Drawing.Point(16, 208);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(304, 104);
			this.panel1.TabIndex = 12;
			// 
			// checkBoxDeleteDeny
			// 
			this.checkBoxDeleteDeny.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxDeleteDeny.Location = new System.Drawing.Point(256, 72);
			this.checkBoxDeleteDeny.Name = "checkBoxDeleteDeny";
			this.checkBoxDeleteDeny.Size = new System.Drawing.Size(16, 24);
			this.checkBoxDeleteDeny.TabIndex = 18;
			this.checkBoxDeleteDeny.CheckedChanged += new System.EventHandler(this.checkBoxDeleteDeny_CheckedChanged);
			// 
			// checkBoxDeleteAllow
			// 
			this.checkBoxDeleteAllow.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxDeleteAllow.Location = new System.Drawing.Point(200, 72);
			this.checkBoxDeleteAllow.Name = "checkBoxDeleteAllow";
			this.checkBoxDeleteAllow.Size = new System.Drawing.Size(16, 24);
			this.checkBoxDeleteAllow.TabIndex = 17;
			this.checkBoxDeleteAllow.CheckedChanged += new System.EventHandler(this.checkBoxDeleteAllow_CheckedChanged);
			// 
			// checkBoxWriteDeny
			// 
			this.checkBoxWriteDeny.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxWriteDeny.Location = new System.Drawing.Point(256, 54);
			this.checkBoxWriteDeny.Name = "checkBoxWriteDeny";
			this.checkBoxWriteDeny.Size = new System.Drawing.Size(16, 24);
			this.checkBoxWriteDeny.TabIndex = 15;
			this.checkBoxWriteDeny.CheckedChanged += new System.EventHandler(this.checkBoxWriteDeny_CheckedChanged);
			// 
			// checkBoxWriteAllow
			// 
			this.checkBoxWriteAllow.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxWriteAllow.Location = new System.Drawing.Point(200, 54);
			this.checkBoxWriteAllow.Name = "checkBoxWriteAllow";
			this.checkBoxWriteAllow.Size = new System.Drawing.Size(16, 24);
			this.checkBoxWriteAllow.TabIndex = 14;
			this.checkBoxWriteAllow.CheckedChanged += new System.EventHandler(this.checkBoxWriteAllow_CheckedChanged);
			// 
			// checkBoxReadDeny
			// 
			this.checkBoxReadDeny.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxReadDeny.Location = new System.Drawing.Point(256, 36);
			this.checkBoxReadDeny.Name = "checkBoxReadDeny";
			this.checkBoxReadDeny.Size = new System.Drawing.Size(16, 24);
			this.checkBoxReadDeny.TabIndex = 13;
			this.checkBoxReadDeny.CheckedChanged += new System.EventHandler(this.checkBoxReadDeny_CheckedChanged);
			// 
			// checkBoxReadAllow
			// 
			this.checkBoxReadAllow.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxReadAllow.Location = new System.Drawing.Point(200, 36);
			this.checkBoxReadAllow.Name = "checkBoxReadAllow";
			this.checkBoxReadAllow.Size = new System.Drawing.Size(16, 24);
			this.checkBoxReadAllow.TabIndex = 12;
			this.checkBoxReadAllow.CheckedChanged += new System.EventHandler(this.checkBoxReadAllow_CheckedChanged);
			// 
			// checkBoxExploreDeny
			// 
			this.checkBoxExploreDeny.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxExploreDeny.Location = new System.Drawing.Point(256, 18);
			this.checkBoxExploreDeny.Name = "checkBoxExploreDeny";
			this.checkBoxExploreDeny.Size = new System.Drawing.Size(16, 24);
			this.checkBoxExploreDeny.TabIndex = 11;
			this.checkBoxExploreDeny.CheckedChanged += new System.EventHandler(this.checkBoxExploreDeny_CheckedChanged);
			// 
			// checkBoxExploreAllow
			// 
			this.checkBoxExploreAllow.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxExploreAllow.Location = new System.Drawing.Point(200, 18);
			this.checkBoxExploreAllow.Name = "checkBoxExploreAllow";
			this.checkBoxExploreAllow.Size = new System.Drawing.Size(16, 24);
			this.checkBoxExploreAllow.TabIndex = 10;
			this.checkBoxExploreAllow.CheckedChanged += new System.EventHandler(this.checkBoxExploreAllow_CheckedChanged);
			// 
			// checkBoxFullControlDeny
			// 
			this.checkBoxFullControlDeny.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxFullControlDeny.Location = new System.Drawing.Point(256, 0);
			this.checkBoxFullControlDeny.Name = "checkBoxFullControlDeny";
			this.checkBoxFullControlDeny.Size = new System.Drawing.Size(16, 24);
			this.checkBoxFullControlDeny.TabIndex = 9;
			this.checkBoxFullControlDeny.CheckedChanged += new System.EventHandler(this.checkBoxFullControlDeny_CheckedChanged);
			// 
			// checkBoxFullControlAllow
			// 
			this.checkBoxFullControlAllow.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxFullControlAllow.Location = new System.Drawing.Point(200, 0);
			this.checkBoxFullControlAllow.Name = "checkBoxFullControlAllow";
			this.checkBoxFullControlAllow.Size = new System.Drawing.Size(16, 24);
			this.checkBoxFullControlAllow.TabIndex = 8;
			this.checkBoxFullControlAllow.CheckedChanged += new System.EventHandler(this.checkBoxFullControlAllow_CheckedChanged);
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 54);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(80, 23);
			this.label5.TabIndex = 7;
			this.label5.Text = "Write";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 36);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(80, 23);
			this.label4.TabIndex = 6;
			this.label4.Text = "Read";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 18);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(101, 23);
			this.label3.TabIndex = 5;
			this.label3.Text = "List Bin Contents";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(80, 23);
			this.label2.TabIndex = 4;
			this.label2.Text = "Full Control";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(8, 77);
            this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(100, 23);
			this.label8.TabIndex = 16;
			this.label8.Text = "Delete";

            //
			// Permissions
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(338, 360);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonApply);
			this.Controls.Add(this.labelPermissions);
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.buttonRemove);
			this.Controls.Add(this.listViewGroups);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Permissions";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Security";
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// DownLevelFilterFlags set here is overwritten in buttonAdd_Click before the picker dialog
		/// opens.
		/// </summary>
		private void InitializeObjectPickerHelper(string host)
		{
			picker=new ObjectPickerHelper.CADObjectPickerClass();
			picker.ComputerName=host;
			picker.DownLevelFilterFlags	=0x801F7FF7;
		}

		

		/// <summary>
		/// Shows the picker, then adds each chosen object to mediaSecurity and to the list,
		/// selecting the last row so its rights load into the check boxes.
		/// </summary>
		private void buttonAdd_Click(object sender, System.EventArgs e)
		{
			// Returns without a message when the list already holds more than MaxEntities rows;
			// the per-object check below and the button disabling at exactly MaxEntities cover the
			// other cases.
			if(listViewGroups.Items.Count>MaxEntities) 
				return;

			// Flag values are handed unchanged to the picker helper and are reset on every click.
			picker.ScopeTypeFlags=0x0000037F;
			picker.ScopeFlags=0x000000C3;
			picker.UplevelFilterFlags_Both=0x000003C2;
			picker.UplevelFilterFlags_Mixed=0x00000000;
			picker.UplevelFilterFlags_Native=0x00000000;
			picker.DownLevelFilterFlags	=0x80000003;
			picker.InitInfo_OptionFlags=(int)ADFlagConstants.DSOP_FLAG.MULTISELECT;

			
			// The dialog is parented to the active form's window handle, passed as a 32-bit
			// integer; the chosen objects are read from ADObjectsColl afterwards.
			picker.InvokeDialog(System.Windows.Forms.Form.ActiveForm.Handle.ToInt32());
			ObjectPickerHelper.CADObjectColl coll=(ObjectPickerHelper.CADObjectColl)picker.ADObjectsColl;

			int count=0;
			foreach(ObjectPickerHelper.CADObjectInfo adObj in coll)
			{
				//This checks for all users. If ADPath has "/" then that entity is a user.GetName cannot handle it 
				//which is why using Picker.Adobjectscoll.item returns null
				if (adObj.ADPath.IndexOf("/")!=-1)
				{
					// Paths are reduced by FormatADPath to a backslash-separated name before they
					// are stored or shown.
					string FormattedADPath=FormatADPath(adObj.ADPath);
					// The limit is checked only for objects in this branch; it warns and stops, so
					// later picks are dropped while earlier ones in this loop stay added.
					if(mediaSecurity.permissionsLD.Count>=MaxEntities)
					{
						MessageBox.Show("Maximum number of entries have been added, cannot add entry","Entry limit reached",MessageBoxButtons.OK,MessageBoxIcon.Warning);
						return;
					}

					// A row is added only when AddNewGroup returns true; on false the list is left
					// unchanged.
					if (mediaSecurity.AddNewGroup(FormattedADPath)) 
					{
						listViewGroups.Items.Add(new ListViewItem(FormattedADPath));
					}
				}
				else if (mediaSecurity.AddNewGroup(adObj.Name)) 
				{
					listViewGroups.Items.Add(new ListViewItem(adObj.Name));
				}
				// Runs whether or not a row was added, selecting the last row, which raises
				// SelectedIndexChanged and reloads pi for it.
				listViewGroups.Focus();
				listViewGroups.Items[listViewGroups.Items.Count - 1].Selected = true;
				count++;
				// Equality test, so Add is disabled at the moment the list reaches exactly
				// MaxEntities rows.
				if(listViewGroups.Items.Count==MaxEntities)
				{
					buttonAdd.Enabled=false;
				}
			}
			

		}

		/// <summary>
		/// Runs on every selection change, including when the old selection is cleared before a new
		/// one is set.
		/// </summary>
		private void listViewGroups_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// With nothing selected, the boxes are greyed without changing their Checked state,
			// and Remove is disabled.
			if (listViewGroups.SelectedItems.Count == 0 || listViewGroups.Items.Count == 0)
			{
				DisablePermissions();
				labelPermissions.Text = "Permissions";
				buttonRemove.Enabled = false;
				return;
			}

			string key = listViewGroups.SelectedItems[0].Text; 
			// For "HOST1\Editors", keyL is {"HOST1", "Editors"} and the label reads "Permissions
			// for Editors"; a name with no backslash gives one element, used both as label name
			// and as the host test.
			string[] keyL = key.Split('\\');
			string name=keyL[keyL.Length-1];
			labelPermissions.Text = "Permissions for " + name;

			// The third argument makes the comparison ignore case; a matching host prefix keys
			// BinPermissions by the displayed name, any other prefix by the SID that GetSid
			// returns for it.
			if (string.Compare(keyL[0],host,true)==0)
			{
				
				pi = mediaSecurity.BinPermissions(listViewGroups.SelectedItems[0].Text);
			}
			else
			{
				string sid=MediaSecurity.GetSid(listViewGroups.SelectedItems[0].Text);
				pi = mediaSecurity.BinPermissions(sid);
			}
			// Pushes the loaded pi into the check boxes with their handlers muted.
			UpdatePermissions();
		}

		/// <summary>
		/// Relies on a selected row; Remove is enabled only by UpdatePermissions and disabled again
		/// when the selection is cleared.
		/// </summary>
		private void buttonRemove_Click(object sender, System.EventArgs e)
		{
			string key = listViewGroups.SelectedItems[0].Text; 
			string[] keyL = key.Split('\\');
			
			// pi belongs to the selected row because selection reloads it, so this tests that row;
			// an entry whose rights are inherited is kept and a warning is shown.
			if (pi.InheritsPermissions) 
			{
				MessageBox.Show(this, "You cannot remove \"" + key + "\" because this object is inheriting permissions from its parent.  To remove \"" + key + "\", you must prevent the object from inheriting permissions.  Turn off the option for inheriting permissions in the file system, and then try removing \"" + key + "\" again.", "Security", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// Removing the row raises SelectedIndexChanged with no selection, which greys the
			// boxes until a new row is selected below.
			mediaSecurity.RemoveGroup(listViewGroups.SelectedItems[0].Text);
			// The index is taken before removal. With 3 rows and index 2 removed, Count becomes 2,
			// so index equals Count and row 1 is selected; removing the only row leaves index 0
			// and Count 0, so nothing is selected.
			int index=listViewGroups.SelectedItems[0].Index;
			listViewGroups.Items.RemoveAt(listViewGroups.SelectedItems[0].Index);
			listViewGroups.Focus();
			if (index < listViewGroups.Items.Count) 
			{
				listViewGroups.Items[index].Selected = true;
			}
			else if (index == listViewGroups.Items.Count && index > 0) 
			{
				listViewGroups.Items[index - 1].Selected = true;
			}
			
			// Re-enables Add that may have been disabled at the limit.
			if (listViewGroups.Items.Count<MaxEntities)
			{
				buttonAdd.Enabled = true;
			}
		}

		/// <summary>
		/// Saves the edited rights; the button's DialogResult of OK then closes the form, while
		/// Cancel closes it without this call.
		/// </summary>
		private void buttonOK_Click(object sender, System.EventArgs e)
		{
            mediaSecurity.Serialize();
		}

		/// <summary>
		/// Saves like OK but leaves the dialog open, so it can be pressed again after further
		/// edits.
		/// </summary>
		private void buttonApply_Click(object sender, System.EventArgs e)
		{
            mediaSecurity.Serialize();
		}

		/// <summary>
		/// Checking Full Control Allow clears every enabled Deny box and checks every enabled Allow
		/// box; unchecking it changes nothing else. Disabled boxes hold inherited rights and are
		/// skipped so those values stay as loaded. Each Checked assignment that changes a box
		/// raises that box's handler too, so for example setting Explore Allow runs its handler,
		/// which clears Explore Deny again.
		/// </summary>
		private void checkBoxFullControlAllow_CheckedChanged(object sender, System.EventArgs e)
		{
            if (updateInProgress)
                return;
            pi.FullControl.Allow = checkBoxFullControlAllow.Checked;
            if (checkBoxFullControlAllow.Checked)
            {
                if (checkBoxFullControlDeny.Enabled)
                {
                    checkBoxFullControlDeny.Checked = false;
                    pi.FullControl.Deny = false;
                }
                if (checkBoxExploreDeny.Enabled)
                {
                    checkBoxExploreDeny.Checked = false;
                    pi.Explore.Deny = false;
                }
                if (checkBoxReadDeny.Enabled)
                {
                    checkBoxReadDeny.Checked = false;
                    pi.Read.Deny = false;
                }
                if (checkBoxWriteDeny.Enabled)
                {
                    checkBoxWriteDeny.Checked = false;
                    pi.Write.Deny = false;
                }
                if (checkBoxDeleteDeny.Enabled)
                {
                    checkBoxDeleteDeny.Checked = false;
                    pi.Delete.Deny = false;
                }
                if (checkBoxExploreAllow.Enabled)
                {
                    checkBoxExploreAllow.Checked = true;
                    pi.Explore.Allow = true;
                }
                if (checkBoxReadAllow.Enabled)
                {
                    checkBoxReadAllow.Checked = true;
                    pi.Read.Allow = true;
                }
                if (checkBoxWriteAllow.Enabled)
                {
                    checkBoxWriteAllow.Checked = true;
                    pi.Write.Allow = true;
                }
                if (checkBoxDeleteAllow.Enabled)
                {
                    checkBoxDeleteAllow.Checked = true;
                    pi.Delete.Allow = true;
                }
            }
		}

		/// <summary>
		/// Checking Full Control Deny checks every enabled Deny box and clears every enabled Allow
		/// box; unchecking it changes nothing else. The nested handlers fire as each box changes:
		/// setting Explore Deny, for instance, also sets Read and Write Deny and clears the Allow
		/// boxes.
		/// </summary>
		private void checkBoxFullControlDeny_CheckedChanged(object sender, System.EventArgs e)
		{
            if (updateInProgress)
                return;
            pi.FullControl.Deny = checkBoxFullControlDeny.Checked;
            if (checkBoxFullControlDeny.Checked)
            {
                if (checkBoxExploreDeny.Enabled)
                {
                    checkBoxExploreDeny.Checked = true;
                    pi.Explore.Deny = true;
                }
                if (checkBoxReadDeny.Enabled)
                {
                    checkBoxReadDeny.Checked = true;
                    pi.Read.Deny = true;
                }
                if (checkBoxWriteDeny.Enabled)
                {
                    checkBoxWriteDeny.Checked = true;
                    pi.Write.Deny = true;
                }
                if (checkBoxDeleteDeny.Enabled)
                {
                    checkBoxDeleteDeny.Checked = true;
                    pi.Delete.Deny = true;
                }
                if (checkBoxFullControlAllow.Enabled)
                {
                    checkBoxFullControlAllow.Checked = false;
                    pi.FullControl.Allow = false;
                }
                if (checkBoxExploreAllow.Enabled)
                {
                    checkBoxExploreAllow.Checked = false;
                    pi.Explore.Allow = false;
                }  
                if (checkBoxReadAllow.Enabled)
                {
                    checkBoxReadAllow.Checked = false;
                    pi.Read.Allow = false;
                }
                if (checkBoxWriteAllow.Enabled)
                {
                    checkBoxWriteAllow.Checked = false;
                    pi.Write.Allow = false;
                }
                if (checkBoxDeleteAllow.Enabled)
                {
                    checkBoxDeleteAllow.Checked = false;
                    pi.Delete.Allow = false;
                }
            }
		}

		/// <summary>
		/// Unchecking Explore Allow also clears Full Control, Read, Write and Delete Allow, the
		/// counterpart of those handlers turning Explore Allow on when they are checked; checking
		/// it only clears Explore Deny.
		/// </summary>
		private void checkBoxExploreAllow_CheckedChanged(object sender, System.EventArgs e)
		{
            if (updateInProgress)
                return;
            pi.Explore.Allow =checkBoxExploreAllow.Checked;
            if (!checkBoxExploreAllow.Checked)
            {
                // This test reads the Full Control check box, while the other handlers read
                // pi.FullControl.Allow; both are kept equal by the assignments in these handlers
                // and in UpdatePermissions.
                if (checkBoxFullControlAllow.Checked && checkBoxFullControlAllow.Enabled)
                {
                    checkBoxFullControlAllow.Checked = false;
                    pi.FullControl.Allow = false;
                }
                if (checkBoxReadAllow.Enabled)
                {
                    checkBoxReadAllow.Checked = false;
                    pi.Read.Allow = false;
                }
                if (checkBoxWriteAllow.Enabled)
                {
                    checkBoxWriteAllow.Checked = false;
                    pi.Write.Allow = false;
                }
                if (checkBoxDeleteAllow.Enabled)
                {
                    checkBoxDeleteAllow.Checked = false;
                    pi.Delete.Allow = false;
                }
            }
            else
            {
                if (checkBoxExploreDeny.Enabled)
                {
                    checkBoxExploreDeny.Checked = false;
                    pi.Explore.Deny = false;
                }
            }
        }

		/// <summary>
		/// Checking Explore Deny sets Read and Write Deny, leaves Delete Deny as it is, and clears
		/// every enabled Allow box.
		/// </summary>
		private void checkBoxExploreDeny_CheckedChanged(object sender, System.EventArgs e)
		{
            if (updateInProgress)
                return;
            pi.Explore.Deny  = checkBoxExploreDeny.Checked;
            if (checkBoxExploreDeny.Checked)
            {
                if (checkBoxWriteDeny.Enabled)
                {
                    checkBoxWriteDeny.Checked = true;
                    pi.Write.Deny = true;
                }

                if (checkBoxReadDeny.Enabled)
                {
                    checkBoxReadDeny.Checked = true;
                    pi.Read.Deny = true;
                }

                if (checkBoxFullControlAllow.Checked && checkBoxFullControlAllow.Enabled)
                {
                    checkBoxFullControlAllow.Checked = false;
                    pi.FullControl.Allow = false;
                }
                if (checkBoxExploreAllow.Enabled)
                {
                    checkBoxExploreAllow.Checked = false;
                    pi.Explore.Allow = false;
                }
                if (checkBoxReadAllow.Enabled)
                {
                    checkBoxReadAllow.Checked = false;
                    pi.Read.Allow = false;
                }
                if (checkBoxWriteAllow.Enabled)
                {
                    checkBoxWriteAllow.Checked = false;
                    pi.Write.Allow = false;
                }
                if (checkBoxDeleteAllow.Enabled)
                {
                    checkBoxDeleteAllow.Checked = false;
                    pi.Delete.Allow = false;
                }
            }
            else
            {
                // Once Explore is no longer denied, a full Deny no longer holds, so Full Control
                // Deny is cleared.
                if (pi.FullControl.Deny && checkBoxFullControlDeny.Enabled)
                {
                    checkBoxFullControlDeny.Checked = false;
                    pi.FullControl.Deny = false;
                }
            } 
		}

		/// <summary>
		/// Checking Read Allow turns Explore Allow on and clears Read Deny; unchecking it clears
		/// Full Control Allow, which needs every Allow right.
		/// </summary>
		private void checkBoxReadAllow_CheckedChanged(object sender, System.EventArgs e)
		{
            if (updateInProgress)
                return;
            pi.Read.Allow = checkBoxReadAllow.Checked;
            if (checkBoxReadAllow.Checked)
            {
                // Tests pi rather than the box; pi.Explore.Allow is written before the box so the
                // Explore handler sees the same value.
                if (!pi.Explore.Allow && checkBoxExploreAllow.Enabled)
                {
                    pi.Explore.Allow = true;
                    checkBoxExploreAllow.Checked = true;
                }
                if (checkBoxReadDeny.Enabled)
                {
                    checkBoxReadDeny.Checked = false;
                    pi.Read.Deny = false;
                }
            }
            else
            {
                if (pi.FullControl.Allow && checkBoxFullControlAllow.Enabled)
                {
                    checkBoxFullControlAllow.Checked = false;
                    pi.FullControl.Allow = false;
                }
            }
        }

		/// <summary>
		/// Checking Read Deny clears Full Control Allow and Read Allow; unchecking it clears Full
		/// Control Deny and Explore Deny, since Explore Deny sets Read Deny when checked.
		/// </summary>
		private void checkBoxReadDeny_CheckedChanged(object sender, System.EventArgs e)
		{
            if (updateInProgress)
                return;
            pi.Read.Deny = checkBoxReadDeny.Checked;
            if (checkBoxReadDeny.Checked)
            {
                if (pi.FullControl.Allow && checkBoxFullControlAllow.Enabled)
                {
                    checkBoxFullControlAllow.Checked = false;
                    pi.FullControl.Allow = false;
                }
                if (checkBoxReadAllow.Enabled)
                {
                    checkBoxReadAllow.Checked = false;
                    pi.Read.Allow = false;
                }
            }
            else
            {
                if (pi.FullControl.Deny && checkBoxFullControlDeny.Enabled)
                {
                    checkBoxFullControlDeny.Checked = false;
                    pi.FullControl.Deny = false;
                }
                if (pi.Explore.Deny && checkBoxExploreDeny.Enabled)
                {
                    checkBoxExploreDeny.Checked = false;
                    pi.Explore.Deny = false;
                }
            }
        }

		/// <summary>
		/// Same pattern as Read Allow: checking turns Explore Allow on and clears Write Deny;
		/// unchecking clears Full Control Allow.
		/// </summary>
		private void checkBoxWriteAllow_CheckedChanged(object sender, System.EventArgs e)
		{
            if (updateInProgress)
                return;
            pi.Write.Allow = checkBoxWriteAllow.Checked;
            if (checkBoxWriteAllow.Checked)
            {
                if (!pi.Explore.Allow && checkBoxExploreAllow.Enabled)
                {
                    pi.Explore.Allow = true;
                    checkBoxExploreAllow.Checked = true;
                }
                if (checkBoxWriteDeny.Enabled)
                {
                    checkBoxWriteDeny.Checked=false;
                    pi.Write.Deny = false;
                }
            }
            else
            {
                if (pi.FullControl.Allow && checkBoxFullControlAllow.Enabled)
                {
                    checkBoxFullControlAllow.Checked = false;
                    pi.FullControl.Allow = false;
                }
            }
        }

		/// <summary>
		/// Same pattern as Read Deny: checking clears Full Control and Write Allow; unchecking
		/// clears Full Control and Explore Deny.
		/// </summary>
		private void checkBoxWriteDeny_CheckedChanged(object sender, System.EventArgs e)
		{
            if (updateInProgress)
                return;
            pi.Write.Deny = checkBoxWriteDeny.Checked;
            if (checkBoxWriteDeny.Checked)
            {
                if (pi.FullControl.Allow && checkBoxFullControlAllow.Enabled)
                {
                    checkBoxFullControlAllow.Checked = false;
                    pi.FullControl.Allow = false;
                }

                if (checkBoxWriteAllow.Enabled)
                {
                    checkBoxWriteAllow.Checked = false;
                    pi.Write.Allow = false;
                }
            }
            else
            {
                if (pi.FullControl.Deny && checkBoxFullControlDeny.Enabled)
                {
                    checkBoxFullControlDeny.Checked = false;
                    pi.FullControl.Deny = false;
                }
                if (pi.Explore.Deny && checkBoxExploreDeny.Enabled)
                {
                    checkBoxExploreDeny.Checked = false;
                    pi.Explore.Deny = false;
                }
            }
		}

		/// <summary>
		/// Same pattern as Read Allow for Delete: checking turns Explore Allow on and clears Delete
		/// Deny; unchecking clears Full Control Allow.
		/// </summary>
		private void checkBoxDeleteAllow_CheckedChanged(object sender, System.EventArgs e)
		{
            if (updateInProgress)
                return;
            pi.Delete.Allow = checkBoxDeleteAllow.Checked;
            if (checkBoxDeleteAllow.Checked)
            {
                if (!pi.Explore.Allow && checkBoxExploreAllow.Enabled)
                {
                    pi.Explore.Allow = true;
                    checkBoxExploreAllow.Checked = true;
                }
                if (checkBoxDeleteDeny.Enabled)
                {
                    checkBoxDeleteDeny.Checked = false;
                    pi.Delete.Deny = false;
                }
            }
            else
            {
                if (pi.FullControl.Allow && checkBoxFullControlAllow.Enabled)
                {
                    checkBoxFullControlAllow.Checked = false;
                    pi.FullControl.Allow = false;
                }
            }		
		}

		/// <summary>
		/// Checking Delete Deny clears Full Control and Delete Allow; unchecking clears Full
		/// Control Deny and Explore Deny, although checking Explore Deny does not set Delete Deny.
		/// </summary>
		private void checkBoxDeleteDeny_CheckedChanged(object sender, System.EventArgs e)
		{
            if (updateInProgress)
                return;
            pi.Delete.Deny = checkBoxDeleteDeny.Checked;
            if (checkBoxDeleteDeny.Checked)
            {
                if (pi.FullControl.Allow && checkBoxFullControlAllow.Enabled)
                {
                    checkBoxFullControlAllow.Checked = false;
                    pi.FullControl.Allow = false;
                }
                if (checkBoxDeleteAllow.Enabled)
                {
                    checkBoxDeleteAllow.Checked = false;
                    pi.Delete.Allow = false;
                }
            }
            else
            {
                if (pi.FullControl.Deny && checkBoxFullControlDeny.Enabled)
                {
                    checkBoxFullControlDeny.Checked = false;
                    pi.FullControl.Deny = false;
                }
                if (pi.Explore.Deny && checkBoxExploreDeny.Enabled)
                {
                    checkBoxExploreDeny.Checked = false;
                    pi.Explore.Deny = false;
                }
            }
		}

        private string FormatADPath(string adPath)
        {
            DirectoryEntry entry=new DirectoryEntry(adPath);
            PropertyCollection props = entry.Properties;
            entry.Dispose();
            string trimmedPath = adPath.Substring(8);
            string convertedPath = trimmedPath.Replace("/", "\\");
            string[] platformL=convertedPath.Split('\\');
            if(platformL.Length>=2)
            {
                convertedPath=platformL[platformL.Length-2]+"\\"+platformL[platformL.Length-1];
                return convertedPath;
            }
            else
            {
                string sid=MediaSecurity.GetSid(convertedPath);
                return MediaSecurity.GetName(sid);
            }
        }


		/// <summary>
		/// Fills the list from the keys of mediaSecurity.permissionsLD in its enumeration order.
		/// Keys containing a backslash are shown as they are; any other key is passed to
		/// MediaSecurity.GetName, the same call FormatADPath uses on a SID, and the returned name
		/// is shown.
		/// </summary>
		private void InitializeGroups()
		{
            String key;
            ArrayList restrictToRemove=new ArrayList();
            foreach (DictionaryEntry de in mediaSecurity.permissionsLD)
			{
				key = (string)de.Key; 
                string[] keyL = key.Split('\\');
				string name=keyL[keyL.Length-1];
                if (keyL.Length>1)
                {
                    listViewGroups.Items.Add(new ListViewItem(key));
                }
                else
                {
                    key=MediaSecurity.GetName((string)de.Key);
                    listViewGroups.Items.Add(new ListViewItem(key));
                }
			}

            for (int i=0;i<restrictToRemove.Count;i++)
                mediaSecurity.RemoveGroup((string)restrictToRemove[i]);

            restrictToRemove.Clear();
			// Equality test, as in buttonAdd_Click; Add stays enabled when the list holds fewer
			// entries.
			if (listViewGroups.Items.Count==MaxEntities)
			{
				buttonAdd.Enabled=false;
			}
	    }

		/// <summary>
		/// updateInProgress mutes the CheckedChanged handlers while pi is copied into the boxes, so
		/// loading an entry never cascades or writes back. A box is enabled only when its right is
		/// not inherited, which is why every handler checks Enabled before changing a box. Remove
		/// is enabled because a row is selected whenever this runs.
		/// </summary>
		private void UpdatePermissions()
		{
            updateInProgress=true;
            checkBoxFullControlAllow.Checked	=pi.FullControl.Allow;
            checkBoxFullControlAllow.Enabled	= !pi.FullControl.AllowInherited;
            checkBoxExploreAllow.Checked		=pi.Explore.Allow;
            checkBoxExploreAllow.Enabled		= !pi.Explore.AllowInherited;
            checkBoxReadAllow.Checked			=pi.Read.Allow;
            checkBoxReadAllow.Enabled			= !pi.Read.AllowInherited;
            checkBoxWriteAllow.Checked			=pi.Write.Allow;
            checkBoxWriteAllow.Enabled			= !pi.Write.AllowInherited;
            checkBoxDeleteAllow.Checked			= pi.Delete.Allow;
            checkBoxDeleteAllow.Enabled			= !pi.Delete.AllowInherited;
            checkBoxFullControlDeny.Checked		= pi.FullControl.Deny;
	        checkBoxFullControlDeny.Enabled		= !pi.FullControl.DenyInherited;
            checkBoxExploreDeny.Checked			= pi.Explore.Deny;
            checkBoxExploreDeny.Enabled			= !pi.Explore.DenyInherited;
            checkBoxReadDeny.Checked			= pi.Read.Deny;
            checkBoxReadDeny.Enabled			= !pi.Read.DenyInherited;
            checkBoxWriteDeny.Checked			= pi.Write.Deny;
            checkBoxWriteDeny.Enabled			= !pi.Write.DenyInherited;
            checkBoxDeleteDeny.Checked			= pi.Delete.Deny;
            checkBoxDeleteDeny.Enabled			= !pi.Delete.DenyInherited;
            buttonRemove.Enabled				= true;
            updateInProgress = false;
		}

		/// <summary>
		/// Greys all ten boxes without touching Checked or pi.
		/// </summary>
		private void DisablePermissions()
		{
			checkBoxFullControlAllow.Enabled = false;
			checkBoxFullControlDeny.Enabled = false;
			checkBoxExploreAllow.Enabled = false;
			checkBoxExploreDeny.Enabled = false;
			checkBoxReadAllow.Enabled = false;
			checkBoxReadDeny.Enabled = false;
			checkBoxWriteAllow.Enabled = false;
			checkBoxWriteDeny.Enabled = false;
			checkBoxDeleteAllow.Enabled = false;
			checkBoxDeleteDeny.Enabled = false;
		}

		/// <summary>
		/// Enables all ten boxes without regard to inheritance, unlike UpdatePermissions.
		/// </summary>
		private void EnablePermissions()
		{
			checkBoxFullControlAllow.Enabled = true;
			checkBoxFullControlDeny.Enabled = true;
			checkBoxExploreAllow.Enabled = true;
			checkBoxExploreDeny.Enabled = true;
			checkBoxReadAllow.Enabled = true;
			checkBoxReadDeny.Enabled = true;
			checkBoxWriteAllow.Enabled = true;
			checkBoxWriteDeny.Enabled = true;
			checkBoxDeleteAllow.Enabled = true;
			checkBoxDeleteDeny.Enabled = true;
		}
	
		/// <summary>
		/// Disables only the five Allow boxes.
		/// </summary>
		private void DisableAllowPermissions()
		{
			checkBoxFullControlAllow.Enabled = false;
			checkBoxExploreAllow.Enabled = false;
			checkBoxReadAllow.Enabled = false;
			checkBoxWriteAllow.Enabled = false;
			checkBoxDeleteAllow.Enabled = false;
		}

		/// <summary>
		/// Enables only the five Deny boxes.
		/// </summary>
		private void EnableDenyPermissions()
		{
			checkBoxFullControlDeny.Enabled = true;
			checkBoxExploreDeny.Enabled = true;
			checkBoxReadDeny.Enabled = true;
			checkBoxWriteDeny.Enabled = true;
			checkBoxDeleteDeny.Enabled = true;
		}

	}

}
