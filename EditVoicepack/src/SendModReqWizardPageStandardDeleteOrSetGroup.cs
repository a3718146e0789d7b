using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// For a standard modification: asks whether the request is to delete it or to change the
	/// groups it is in. A custom modification (one in a custom group) skips this page and keeps
	/// the default, SetGroup.
	/// </summary>
	public class SendModReqWizardPageStandardDeleteOrSetGroup : WizardPage
	{
		public enum Actions
		{
			Delete,
			SetGroup
		}

		private Modification modification;
		private bool isCustom;
		private System.Windows.Forms.RadioButton radioButtonSetGroup;
		private System.Windows.Forms.RadioButton radioButtonDelete;

		public SendModReqWizardPageStandardDeleteOrSetGroup(SendModReqWizard wizard, Modification modification) : base(wizard)
		{
			this.modification = modification;
			// Decided here, before the set groups page replaces the group references.
			this.isCustom = IsInCustomGroup(MainForm.LocalDataStorage.GroupsRoot.Items);
			// This call is required by the Windows Form Designer.
			InitializeComponent();
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.radioButtonSetGroup = new System.Windows.Forms.RadioButton();
			this.radioButtonDelete = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// radioButtonSetGroup
			// 
			this.radioButtonSetGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.radioButtonSetGroup.Checked = true;
			this.radioButtonSetGroup.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButtonSetGroup.Location = new System.Drawing.Point(16, 24);
			this.radioButtonSetGroup.Name = "radioButtonSetGroup";
			this.radioButtonSetGroup.Size = new System.Drawing.Size(472, 32);
			this.radioButtonSetGroup.TabIndex = 0;
			this.radioButtonSetGroup.TabStop = true;
			this.radioButtonSetGroup.Text = "Change the &groups this modification belongs to.";
			// 
			// radioButtonDelete
			// 
			this.radioButtonDelete.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.radioButtonDelete.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButtonDelete.Location = new System.Drawing.Point(16, 64);
			this.radioButtonDelete.Name = "radioButtonDelete";
			this.radioButtonDelete.Size = new System.Drawing.Size(472, 32);
			this.radioButtonDelete.TabIndex = 1;
			this.radioButtonDelete.Text = "&Delete this modification from the standard data.";
			// 
			// SendModReqWizardPageStandardDeleteOrSetGroup
			// 
			this.Controls.Add(this.radioButtonDelete);
			this.Controls.Add(this.radioButtonSetGroup);
			this.Name = "SendModReqWizardPageStandardDeleteOrSetGroup";
			this.Size = new System.Drawing.Size(504, 226);
			this.ResumeLayout(false);

		}
		#endregion

		public override string MainTitle
		{
			get
			{
				return "Request Type";
			}
		}

		public override string SubTitle
		{
			get
			{
				return "Choose what the server should do with the standard modification '" + modification.Identifier + "'.";
			}
		}

		public Actions Action
		{
			get
			{
				if (radioButtonDelete.Checked)
					return Actions.Delete;
				return Actions.SetGroup;
			}
		}

		public override void OnSetActive()
		{
			if (isCustom)
			{
				Wizard.SkipPage();
			}
		}

		/// <summary>
		/// A modification is custom when one of the groups it refers to is a custom group, which
		/// is a group with an identifier prefix.
		/// </summary>
		private bool IsInCustomGroup(Groups groups)
		{
			foreach (Group group in groups)
			{
				if (group.IdentifierPrefix != null && modification.GroupReferences.Contains(group.GuidId))
					return true;
				if (IsInCustomGroup(group.Items))
					return true;
			}
			return false;
		}
	}
}
