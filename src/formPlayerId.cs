/*
 * Asks for the Player ID of a cloned speech, keeping the ID box and the name box in step. Typing
 * an ID shows that player's name beside it, and typing a known name fills in its ID. OK checks the
 * ID text and only then stores it and closes with DialogResult.OK. Cancel closes without storing,
 * so PlayerID stays 0.
 */
using System;
using System.Windows.Forms;

namespace CommentaryMaster
{
	/// <summary>
	/// Asks the Player ID of a cloned speech
	/// </summary>
	public class formPlayerId : System.Windows.Forms.Form
	{
		private FormCM m_Owner;
		private uint m_PlayerId;

		private System.Windows.Forms.Label labelPlayerId;
		private System.Windows.Forms.TextBox textBoxPlayerId;
		private System.Windows.Forms.Label labelPlayerName;
		private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.TextBox textBoxName;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		public formPlayerId( uint playerId, FormCM owner )
		{
			m_Owner = owner;
			InitializeComponent();
			textBoxPlayerId.Text = playerId.ToString();
		}

		public uint PlayerID
		{
			get { return m_PlayerId; }
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.labelPlayerId = new System.Windows.Forms.Label();
			this.textBoxPlayerId = new System.Windows.Forms.TextBox();
			this.labelPlayerName = new System.Windows.Forms.Label();
			this.labelName = new System.Windows.Forms.Label();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelPlayerId
			// 
			this.labelPlayerId.Location = new System.Drawing.Point(8, 12);
			this.labelPlayerId.Name = "labelPlayerId";
			this.labelPlayerId.Size = new System.Drawing.Size(64, 16);
			this.labelPlayerId.Text = "Player ID";
			// 
			// textBoxPlayerId
			// 
			this.textBoxPlayerId.Location = new System.Drawing.Point(80, 8);
			this.textBoxPlayerId.Name = "textBoxPlayerId";
			this.textBoxPlayerId.Size = new System.Drawing.Size(64, 20);
			this.textBoxPlayerId.TabIndex = 0;
			this.textBoxPlayerId.TextChanged += new System.EventHandler(this.textBoxPlayerId_TextChanged);
			// 
			// labelPlayerName
			// 
			this.labelPlayerName.Location = new System.Drawing.Point(152, 12);
			this.labelPlayerName.Name = "labelPlayerName";
			this.labelPlayerName.Size = new System.Drawing.Size(160, 16);
			// 
			// labelName
			// 
			this.labelName.Location = new System.Drawing.Point(8, 44);
			this.labelName.Name = "labelName";
			this.labelName.Size = new System.Drawing.Size(64, 16);
			this.labelName.Text = "Name";
			// 
			// textBoxName
			// 
			this.textBoxName.Location = new System.Drawing.Point(80, 40);
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.Size = new System.Drawing.Size(232, 20);
			this.textBoxName.TabIndex = 1;
			this.textBoxName.TextChanged += new System.EventHandler(this.textBoxName_TextChanged);
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new System.Drawing.Point(152, 72);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(237, 72);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			// 
			// formPlayerId
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(320, 104);
			this.Controls.Add(this.labelPlayerId);
			this.Controls.Add(this.textBoxPlayerId);
			this.Controls.Add(this.labelPlayerName);
			this.Controls.Add(this.labelName);
			this.Controls.Add(this.textBoxName);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "formPlayerId";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "New Player ID";
			this.ResumeLayout(false);

		}
		#endregion

		private void textBoxPlayerId_TextChanged(object sender, System.EventArgs e)
		{
			int id = Utils.FileNameToInt(textBoxPlayerId.Text);

			// A negative result means the text is not a number (for example "12a"), so the name
			// label is cleared.
			labelPlayerName.Text = (id < 0) ? null : m_Owner.PlayerIdToPlayerName(id);
		}

		private void textBoxName_TextChanged(object sender, System.EventArgs e)
		{
			int id = m_Owner.PlayerNameToPlayerId(textBoxName.Text);

			// -1 means no player has that name, and the ID is left as typed. Setting the ID text
			// fires its TextChanged, which refreshes the name label.
			if (id != -1)
				textBoxPlayerId.Text = id.ToString();
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			// The ID must give a file name (Utils.IntToFileName): a number from 0 to 999999.
			int id = Utils.FileNameToInt(textBoxPlayerId.Text);

			// Empty text and more than 6 digits are refused, which keeps the ID between 0 and
			// 999999.
			if (id < 0 || textBoxPlayerId.Text.Length == 0 || textBoxPlayerId.Text.Length > 6)
			{
				Win32.MessageBox(0, "Invalid Player ID " + textBoxPlayerId.Text, "Error - Commentary Master 2005", 0);
				return;
			}

			m_PlayerId = (uint)id;
			// buttonOK has no DialogResult of its own, so the dialog closes only here.
			this.DialogResult = DialogResult.OK;
		}
	}
}
