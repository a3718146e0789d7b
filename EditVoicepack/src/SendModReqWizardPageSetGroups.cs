using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// Lets the user choose the standard groups the modification should be in. The choice
	/// replaces the group references of the wizard's copy of the modification. Skipped when the
	/// request carries no group assignment (a deletion).
	/// </summary>
	public class SendModReqWizardPageSetGroups : WizardPage
	{
		private SendModReqWizard wizard;
		private Modification modification;
		private bool isCustom;
		/// <summary>
		/// The groups in the order of the list's items.
		/// </summary>
		private ArrayList groups = new ArrayList();
		private System.Windows.Forms.CheckedListBox checkedListBoxGroups;

		public SendModReqWizardPageSetGroups(SendModReqWizard wizard, Modification modification, bool isCustom) : base(wizard)
		{
			this.wizard = wizard;
			this.modification = modification;
			this.isCustom = isCustom;
			// This call is required by the Windows Form Designer.
			InitializeComponent();

			AddGroups(MainForm.LocalDataStorage.GroupsRoot.Items, "");
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.checkedListBoxGroups = new System.Windows.Forms.CheckedListBox();
			this.SuspendLayout();
			// 
			// checkedListBoxGroups
			// 
			this.checkedListBoxGroups.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.checkedListBoxGroups.CheckOnClick = true;
			this.checkedListBoxGroups.IntegralHeight = false;
			this.checkedListBoxGroups.Location = new System.Drawing.Point(16, 8);
			this.checkedListBoxGroups.Name = "checkedListBoxGroups";
			this.checkedListBoxGroups.Size = new System.Drawing.Size(472, 210);
			this.checkedListBoxGroups.TabIndex = 0;
			// 
			// SendModReqWizardPageSetGroups
			// 
			this.Controls.Add(this.checkedListBoxGroups);
			this.Name = "SendModReqWizardPageSetGroups";
			this.Size = new System.Drawing.Size(504, 226);
			this.ResumeLayout(false);

		}
		#endregion

		public override string MainTitle
		{
			get
			{
				return "Groups";
			}
		}

		public override string SubTitle
		{
			get
			{
				if (isCustom)
					return "Check the groups your new modification should be placed in.";
				return "Check the groups this modification should be in.";
			}
		}

		/// <summary>
		/// Lists the standard groups, sub-groups after their parent and shown with their path.
		/// Custom groups (those with an identifier prefix) are left out.
		/// </summary>
		private void AddGroups(Groups level, string path)
		{
			foreach (Group group in level)
			{
				string name = path + group.Name;
				if (group.IdentifierPrefix == null)
				{
					groups.Add(group);
					checkedListBoxGroups.Items.Add(name, modification.GroupReferences.Contains(group.GuidId));
				}
				AddGroups(group.Items, name + " \\ ");
			}
		}

		public override void OnSetActive()
		{
			if (!wizard.IncludeGroupAssignment)
			{
				Wizard.SkipPage();
			}
		}

		public override void OnNext()
		{
			modification.GroupReferences.Clear();
			foreach (int index in checkedListBoxGroups.CheckedIndices)
			{
				modification.GroupReferences.Add(new GroupReference((Group) groups[index]));
			}
		}
	}
}
