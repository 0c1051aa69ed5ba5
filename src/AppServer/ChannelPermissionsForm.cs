/*
 * Shows and edits the user list of one channel. The constructor copies every entry of the
 * IChannelPermissions object into the grid in index order, and Add and Remove change only the
 * grid. OK writes the whole grid back, replacing the object's entries, and then saves them. Cancel
 * leaves the permissions object as it was.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using IxmeZo.Mseries.ChannelAccessSecurity;

namespace IxmeZo.Mseries.AppServer
{
	/// <summary>
	/// The channel permissions dialog: lists the users of a channel with allow and deny, and adds,
	/// removes and saves them through IChannelPermissions. Read-only unless EnablePermissionsDialog.
	/// </summary>
	public class ChannelPermissionsForm : System.Windows.Forms.Form
	{
		private IChannelPermissions permissions;
		private DataGridView grid = new DataGridView();
		private TextBox textBoxUser = new TextBox();
		private Button buttonAdd = new Button();
		private Button buttonRemove = new Button();
		private Button buttonOK = new Button();
		private Button buttonCancel = new Button();

		public ChannelPermissionsForm(IChannelPermissions permissions, string hostName)
		{
			this.permissions = permissions;

			grid.SetBounds(8, 8, 376, 200);
			// New rows come only from the Add button, so every grid row is a real entry when OK
			// writes the rows out.
			grid.AllowUserToAddRows = false;
			grid.RowHeadersVisible = false;
			grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Users on " + hostName, ReadOnly = true, Width = 236 });
			grid.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Allow", Width = 60 });
			grid.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Deny", Width = 60 });
			textBoxUser.SetBounds(8, 216, 216, 24);
			buttonAdd.SetBounds(232, 215, 72, 26);
			buttonAdd.Text = "Add";
			buttonAdd.Click += new EventHandler(buttonAdd_Click);
			buttonRemove.SetBounds(312, 215, 72, 26);
			buttonRemove.Text = "Remove";
			buttonRemove.Click += new EventHandler(buttonRemove_Click);
			buttonOK.SetBounds(232, 252, 72, 26);
			buttonOK.Text = "OK";
			buttonOK.Click += new EventHandler(buttonOK_Click);
			buttonCancel.SetBounds(312, 252, 72, 26);
			buttonCancel.Text = "Cancel";
			buttonCancel.DialogResult = DialogResult.Cancel;

			Controls.AddRange(new System.Windows.Forms.Control[] { grid, textBoxUser, buttonAdd, buttonRemove, buttonOK, buttonCancel });
			ClientSize = new Size(392, 286);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			CancelButton = buttonCancel;
			Text = "Permissions";

			// A count of zero leaves an empty grid; otherwise rows appear for indexes 0 to
			// count-1, and the isValidAccount result is not put in the grid.
			int count = permissions.GetEntityCount();
			for (int i = 0; i < count; i++)
			{
				string user;
				bool allow, deny, isValidAccount;
				permissions.GetUserPermissions(i, out user, out allow, out deny, out isValidAccount);
				grid.Rows.Add(user, allow, deny);
			}
		}

		public bool EnablePermissionsDialog
		{
			// The getter reports the OK button, which the setter keeps in step with the grid and
			// the other edit controls. All of them start enabled, so the dialog can be edited
			// until this is set to false.
			get { return buttonOK.Enabled; }
			set
			{
				grid.ReadOnly = !value;
				textBoxUser.Enabled = value;
				buttonAdd.Enabled = value;
				buttonRemove.Enabled = value;
				buttonOK.Enabled = value;
			}
		}

		private void buttonAdd_Click(object sender, EventArgs e)
		{
			string user = textBoxUser.Text.Trim();
			if (user.Length > 0)
			{
				// A new user starts allowed and not denied. The text is trimmed first and blank
				// input is ignored, but a name already listed is added again as a second row.
				grid.Rows.Add(user, true, false);
				textBoxUser.Text = "";
			}
		}

		private void buttonRemove_Click(object sender, EventArgs e)
		{
			foreach (DataGridViewRow row in grid.SelectedRows)
			{
				grid.Rows.Remove(row);
			}
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			// Commits a checkbox that is still being edited, so its last click is part of the
			// values saved below.
			grid.EndEdit();
			// The list is rebuilt from scratch in grid order, so removed rows drop out of the
			// saved list. An unset checkbox cell is null, and Convert.ToBoolean turns it into
			// false.
			permissions.Clear();
			foreach (DataGridViewRow row in grid.Rows)
			{
				permissions.AddUserPermissions((string)row.Cells[0].Value, Convert.ToBoolean(row.Cells[1].Value), Convert.ToBoolean(row.Cells[2].Value));
			}
			permissions.Save();
			DialogResult = DialogResult.OK;
		}
	}
}
