/*
 * Lists the speeches exported to the owner's Speech folder so the user can pick several, and
 * offers two check boxes: add new players, or replace existing ones. The list box and both check
 * boxes are public so code outside the form can read the choices after OK closes the dialog.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace CommentaryMaster
{
	/// <summary>
	/// Chooses the exported speeches to import, adding new players or replacing existing ones
	/// </summary>
	public class FormImportPlus : System.Windows.Forms.Form
	{
		public System.Windows.Forms.ListBox listBoxPlayers;
		public System.Windows.Forms.CheckBox checkBoxAdd;
		public System.Windows.Forms.CheckBox checkBoxReplace;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		public FormImportPlus( FormCM owner )
		{
			InitializeComponent();

			// Lists each speech exported in the Speech folder as the left list shows it.
			foreach (string hdrFileName in Directory.GetFiles(owner.m_SpeechFolder, "*.hdr"))
			{
				string fileName = Path.GetFileNameWithoutExtension(hdrFileName);
				string playerName;

				// The folder and name are joined by plain concatenation, so m_SpeechFolder must
				// end with a separator. A .hdr with no matching .dat is skipped, so each listed
				// entry has both files.
				if (!File.Exists(owner.m_SpeechFolder + fileName + ".dat"))
					continue;

				// A numeric name with a known player, such as "00101", becomes "00101 Aldo Test".
				// Other names stay bare.
				if (owner.IsNumeric(fileName) &&
					(playerName = owner.PlayerIdToPlayerName(Utils.FileNameToInt(fileName))) != null)
					fileName += " " + playerName;
				// The list is Sorted, so items come out in alphabetical order, not folder order.
				listBoxPlayers.Items.Add(fileName);
			}
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.listBoxPlayers = new System.Windows.Forms.ListBox();
			this.checkBoxAdd = new System.Windows.Forms.CheckBox();
			this.checkBoxReplace = new System.Windows.Forms.CheckBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// listBoxPlayers
			// 
			this.listBoxPlayers.Location = new System.Drawing.Point(8, 8);
			this.listBoxPlayers.Name = "listBoxPlayers";
			this.listBoxPlayers.ScrollAlwaysVisible = true;
			this.listBoxPlayers.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.listBoxPlayers.Size = new System.Drawing.Size(240, 186);
			this.listBoxPlayers.Sorted = true;
			this.listBoxPlayers.TabIndex = 0;
			// 
			// checkBoxAdd
			// 
			this.checkBoxAdd.Location = new System.Drawing.Point(8, 200);
			this.checkBoxAdd.Name = "checkBoxAdd";
			this.checkBoxAdd.Size = new System.Drawing.Size(240, 20);
			this.checkBoxAdd.TabIndex = 1;
			this.checkBoxAdd.Text = "Add new players";
			// 
			// checkBoxReplace
			// 
			this.checkBoxReplace.Location = new System.Drawing.Point(8, 224);
			this.checkBoxReplace.Name = "checkBoxReplace";
			this.checkBoxReplace.Size = new System.Drawing.Size(240, 20);
			this.checkBoxReplace.TabIndex = 2;
			this.checkBoxReplace.Text = "Replace existing players";
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(88, 256);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 3;
			this.buttonOK.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(173, 256);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = "Cancel";
			// 
			// FormImportPlus
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(256, 288);
			this.Controls.Add(this.listBoxPlayers);
			this.Controls.Add(this.checkBoxAdd);
			this.Controls.Add(this.checkBoxReplace);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormImportPlus";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Import Players";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
