/*
 * Shows one Group as a node in the voicepack tree and keeps the node's text, colour and checkbox
 * image in step with that group. Children are built lazily: the constructor adds a placeholder
 * child when the group has subgroups or modifications, and the first PopulateChildren call swaps
 * it for real GroupTreeNode and ModificationTreeNode children. The group's include-state and
 * validation events drive redraws, and include-state changes are marshalled onto the tree's
 * thread. Context-menu actions change the group model held in MainForm.LocalDataStorage, mirror
 * the change in the tree and mark storage dirty. Adding a modification or removing a group also
 * reruns Validator.
 */
using System;
using System.Drawing;
using System.Web;
using System.Windows.Forms;


namespace EditVoicepack
{
	/// <summary>
	/// Node that holds a Group
	/// </summary>
	public class GroupTreeNode : MyTreeNode
	{
		/// <summary>
		/// One control is shared by every GroupTreeNode; the Control getter reloads it from
		/// whichever node asks.
		/// </summary>
		private static DefaultListControl control = new DefaultListControl();

		private Group group;
		public Group Group
		{
			get
			{
				return group;
			}
		}

		/// <summary>
		/// True only while the placeholder child is present, so the real children are built at most
		/// once.
		/// </summary>
		private bool canPopulateChildren = false;

		#region Constructor

		public GroupTreeNode(Group group)
		{
			this.group = group;
			Text = group.Name;

			// Add a dummy child so we get a +/- next to us.
			if(group.Items.Count > 0 || group.Modifications.Count > 0)
			{
				Nodes.Add(new TreeNode("--"));
				canPopulateChildren = true;
			}

			// MyTreeNode.SetCheckState picks image 0–3: +1 when included, +2 when Default; an
			// included group in Default state shows image 3.
			SetCheckState(group.IsIncluded, group.IncludedState);

			// These handlers keep the group referencing this node until Release detaches them.
			group.IncludeStateChanged += new IncludeStateChangedDelegate(OnIncludeStateChanged);
			group.ValidationStateChanged += new ValidationStateChangedDelegate(OnValidationStateChanged);

			UpdateColor();
		}

		#endregion Constructor

		private void OnValidationStateChanged(object sender)
		{
			UpdateColor();
		}

		#region Validation Error Stuff

		private void UpdateColor()
		{
			if(group.ValidationError)
			{
				ForeColor = Color.Red;
			}
			else
			{
				ForeColor = SystemColors.ControlText;
			}
		}

		#endregion Validation Error Stuff

		#region Include State Stuff

		protected override IncludedStates SetNextIncludedState()
		{
			// Cycle through Included -> Default (mixed) -> Excluded -> Included
			IncludedStates state;
			// A root node that is Included moves to Excluded instead of Default, so roots only
			// toggle between Included and Excluded.
			if(group.IncludedState == IncludedStates.Excluded)
				state = IncludedStates.Included;
			else if(group.IncludedState == IncludedStates.Default)
				state = IncludedStates.Excluded;
			else // Included
				state = IncludedStates.Default;
			
			// Except, a root node is never mixed.
			if(state == IncludedStates.Default && Parent == null)
				state = IncludedStates.Excluded;

			group.IncludedState = state;
			MainForm.LocalDataStorage.SetDirty(true);

			return state;
		}

		private void OnIncludeStateChanged(object sender)
		{
			// Invoke runs the update on the thread that owns the tree control and blocks until it
			// finishes.
			TreeView.Invoke(new IncludeStateChangedDelegate(OnIncludeStateChangedCorrectThread), new object[]{sender});
		}

		private void OnIncludeStateChangedCorrectThread(object sender)
		{
			SetCheckState(group.IsIncluded, group.IncludedState);
		}
		#endregion Include State Stuff

		/// <summary>
		/// We delay populating the list until the +/- is opened.
		/// </summary>
		public override void PopulateChildren()
		{
			if(canPopulateChildren)
			{
				// Clearing first drops the "--" placeholder; subgroups are then listed before
				// modifications.
				Nodes.Clear();
				foreach(Group g in group.Items)
				{
					Nodes.Add(new GroupTreeNode(g));
				}

				foreach(Modification mod in group.Modifications)
				{
					Nodes.Add(new ModificationTreeNode(mod));
				}

				canPopulateChildren = false;
			}
		}

		public override IncludedStates IncludedState
		{
			get { return group.IncludedState; }
		}

        /// <summary>
        /// Presents the right-click menu to the user.
        /// </summary>
        /// <param name="contextMenu"></param>
        public override void PopulateContextMenu(ContextMenu contextMenu)
		{
			if(IsCustom)
			{
				contextMenu.MenuItems.Add("Create New", new EventHandler(OnCreateNew));
			}


			if(MainForm.AdminMode)
			{
				contextMenu.MenuItems.Add("Set Group Comment", new EventHandler(OnSetGroupComment));
				
				contextMenu.MenuItems.Add("Create Sub Group", new EventHandler(OnCreateSubGroup));

				// An unexpanded group with content still holds its placeholder, so Nodes.Count is
				// 1 and removal is not offered.
				if(Nodes.Count == 0)
					contextMenu.MenuItems.Add("Remove Group", new EventHandler(OnRemoveGroup));
			}
		}

		private void OnCreateSubGroup(object sender, EventArgs e)
		{
			Group g = new Group();
			// New groups take their GuidId from the DeletedGroups store.
			g.GuidId = MainForm.LocalDataStorage.DeletedGroups.ReuseGuidId();
			g.Name = "_New Group_";
			group.Items.Add(g);
			GroupTreeNode node = new GroupTreeNode(g);
			MainForm.LocalDataStorage.SetDirty(false);

			Nodes.Add(node);
			node.EnsureVisible();
			// Puts the new node straight into label editing so the placeholder name can be
			// replaced.
			node.BeginEdit();
		}

		private void OnSetGroupComment(object sender, EventArgs e)
		{
			EditGroupCommentForm dlg = new EditGroupCommentForm(group.Name, group.Comment);
			if(dlg.ShowDialog(MainForm.TheMainForm) == DialogResult.OK)
			{
				if(group.Comment != dlg.Comment)
				{
					group.Comment = dlg.Comment;
					MainForm.LocalDataStorage.SetDirty(false);
				}
			}
		}

		private void OnRemoveGroup(object sender, System.EventArgs e)
		{
			// Same rule as the menu: only a node with no child nodes is removed.
			if(Nodes.Count > 0)
				return;

			// Remove from parent grouplists
			if(Parent == null)
				MainForm.LocalDataStorage.GroupsRoot.Items.Remove(group);
			else
				(Parent as GroupTreeNode).Group.Items.Remove(group);

			// Remove from gui.
			Remove();

			// Validation runs after the group leaves both the model and the tree.
			Validator.Validate(MainForm.GvpHandler, MainForm.LocalDataStorage);

			MainForm.LocalDataStorage.DeletedGroups.Add(group);
			MainForm.LocalDataStorage.SetDirty(true);
		}

		private void OnCreateNew(object sender, EventArgs e)
		{
			// The children of a group never opened are built first; otherwise the expansion that
			// selecting the new node causes would rebuild them and drop the new node.
			PopulateChildren();

			Modification mod = new Modification();

			// With an IdentifierPrefix of "X" the new identifier is "X [NEW]".
			mod.Identifier = Group.IdentifierPrefix + " " + "[NEW]";

			mod.IgnoredValidations = new string[]{};

			// The new modification gets one empty Voice for each voice name the handler knows.
			foreach(string voiceName in MainForm.GvpHandler.VoiceCollection)
			{
				Voice voice = new Voice();
				voice.Name = voiceName;
				mod.Voices.Add(voice);
			}

			// The modification is registered in storage and linked both ways to this group before
			// Validate, so validation sees it in place.
			MainForm.LocalDataStorage.Modifications.Add(mod);
			mod.GroupReferences.Add(new GroupReference(Group));
			Group.Modifications.Add(mod);

			Validator.Validate(MainForm.GvpHandler, MainForm.LocalDataStorage);
			
			ModificationTreeNode node = new ModificationTreeNode(mod);
			Nodes.Add(node);
			node.TreeView.SelectedNode = node;
			node.TreeView.SelectedNode.EnsureVisible();
			MainForm.LocalDataStorage.SetDirty(true);
		}
		
		public override string Tooltip
		{
			get
			{
				return group.Comment;
			}
		}

		public bool IsCustom
		{
			get { return group.IdentifierPrefix != null; }
		}

		public override void ChangeText(string text)
		{
			// Unchanged or null text returns early, leaving the dirty flag untouched.
			if(group.Name == text || text == null)
				return;

			group.Name = text;
			Text = text;
			MainForm.LocalDataStorage.SetDirty(false);
			// A top-level group has no parent node, so the group sorts itself among its siblings.
			SortSubNodes(this);
		}

		public override Control Control
		{
			get
			{
				// Loads this node's data into the shared control before handing it out.
				control.SetFromNode(this);
				return control;
			}
		}

		public override void Release()
		{
			// Remove delegates so we don't error if a group is attempted update after being deleted.
			group.IncludeStateChanged -= new IncludeStateChangedDelegate(OnIncludeStateChanged);
			group.ValidationStateChanged -= new ValidationStateChangedDelegate(OnValidationStateChanged);
			// The base call walks the child nodes and releases each MyTreeNode among them.
			base.Release();
		}
	}

}
