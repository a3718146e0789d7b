/*
 * Shows one Modification as a tree node whose text, check state and colour follow the
 * modification's identifier, include state and validation state through event subscriptions made
 * in the constructor and removed in Release. Context-menu actions (export, copy, delete, group
 * assignment, server upload) change the modification or the shared LocalDataStorage, then set the
 * dirty flag, repopulate or update the tree and rerun Validator. Custom or admin status decides
 * which actions appear and whether the shared editor control is editable. The node's parent is
 * expected to be a GroupTreeNode, from which custom status and group membership are read.
 */
namespace EditVoicepack
{
    using System;
    using System.Windows.Forms;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;

    public class ModificationTreeNode: MyTreeNode
    {   
        /// <summary>
        /// One editor control is shared by every modification node; the Control getter reloads it
        /// with the current node's data each time.
        /// </summary>
        static readonly ModificationControl control = new ModificationControl();
        Modification modification;

        public Modification Modification 
        {
            get { return modification; }
        }
        
        public ModificationTreeNode(Modification modification) 
        {
            this.modification = modification;
            Text = modification.IdentifierName;
            
            // These subscriptions are undone in Release; without that, the modification would keep
            // calling back into a node that has left the tree.
            modification.IncludeStateChanged += new IncludeStateChangedDelegate(OnIncludeStateChanged);
            SetCheckState(modification.IsIncluded, modification.IncludedState);

            modification.ValidationStateChanged += 
                new ValidationStateChangedDelegate(OnValidationStateChanged);
            UpdateColor();
        }

        private void OnIncludeStateChanged(object sender)
        {
            // The event may be raised off the UI thread, so the check-state update is marshalled
            // onto the tree view's thread with Invoke.
            TreeView.Invoke(new IncludeStateChangedDelegate(
                OnIncludeStateChangedCorrectThread), new object[] { sender });
        }

        private void OnIncludeStateChangedCorrectThread(object sender)
        {
            SetCheckState(modification.IsIncluded, modification.IncludedState);
        }

        private void OnValidationStateChanged(object sender)
        {
            UpdateColor();
        }

        private void UpdateColor()
        {
            if (modification.ValidationError)
            {
                ForeColor = Color.Red;
            }
            else
            {
                ForeColor = SystemColors.ControlText;
            }
        }

        protected override IncludedStates SetNextIncludedState()
        {
            // Cycles Default (included with its groups), then Excluded, then Included (always), then
            // back to Default.
            IncludedStates nextState =
                modification.IncludedState == IncludedStates.Default? IncludedStates.Excluded: (
                modification.IncludedState == IncludedStates.Excluded? IncludedStates.Included: IncludedStates.Default);
            // The timestamp and dirty flag mark the change so storage sees the modification as
            // modified.
            modification.IncludedState = nextState;
            
            modification.Timestamp = DateTime.UtcNow;
            
            MainForm.LocalDataStorage.SetDirty(true);
            return nextState;
        }

        public override IncludedStates IncludedState 
        { 
            get { return modification.IncludedState; } 
        }
    
        public override void PopulateContextMenu(ContextMenu contextMenu) 
        {
            if (MainForm.AdminMode == true)
            {
                contextMenu.MenuItems.Add(new MenuItem("Set Groups...", new EventHandler(OnSetGroups)));
            }
            contextMenu.MenuItems.Add(new MenuItem("Export...", new EventHandler(OnExport)));
            contextMenu.MenuItems.Add(new MenuItem("Copy", new EventHandler(OnCopy)));
            // The upload entry appears only outside admin mode and only when the modification has
            // exactly ten voices; its caption depends on whether the parent group is custom.
            if(MainForm.AdminMode == false && Modification.Voices.Count == 10)
            {
                string buttonText = "Send to Server...";
                if (IsCustom == false)
                {
                    buttonText = "Update Server...";
                }
                contextMenu.MenuItems.Add(new MenuItem("-"));
                contextMenu.MenuItems.Add(new MenuItem(buttonText, new EventHandler(OnUpdateServer)));
            }
            if(IsCustom == true || MainForm.AdminMode == true)
            {
                contextMenu.MenuItems.Add(new MenuItem("-"));
                contextMenu.MenuItems.Add(new MenuItem("Delete", new EventHandler(OnDelete)));
            }
        }

        private void OnDelete(object sender, EventArgs e)
        {
            // The parent is captured first because Remove detaches this node, after which Parent
            // no longer points to the group.
            MyTreeNode parent = (MyTreeNode) Parent;
            Modification.Timestamp = DateTime.UtcNow;
            Remove();
            MainForm.LocalDataStorage.SetDirty(true);
            MainForm.TheMainForm.MainTreeView.SelectedNode = parent;
            // A list-style parent control is refreshed so it no longer shows the removed
            // modification.
            if (parent.Control is DefaultListControl)
            {
                ((DefaultListControl) parent.Control).SetFromNode(parent);
            }
            Validator.Validate(MainForm.GvpHandler, MainForm.LocalDataStorage);
        }

        private void OnExport(object sender, System.EventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();

            saveFileDialog.Filter = "Voicepack Modifications (*.vcpmod)|*.vcpmod|All files (*.*)|*.*";

            // Only IOException is caught and shown; other exceptions from writing pass to the
            // caller.
            if(saveFileDialog.ShowDialog() == DialogResult.OK)
                try
                {
                    modification.WriteToV10Format(saveFileDialog.FileName);
                }
                catch (System.IO.IOException ex)
                {
                    MessageBox.Show(MainForm.TheMainForm, ex.Message, "EditVoicepack - Error", 
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            saveFileDialog.Dispose();
        }

        void OnSetGroups(object sender, EventArgs e)
        {
            SetGroups dlg = new SetGroups(modification);
            if (dlg.ShowDialog(MainForm.TheMainForm) == DialogResult.OK) 
            {
                UpdateGroupAssignments(dlg.SelectedGroups);
            }
        }

        public void UpdateGroupAssignments(GroupReferences references)
        {
            MainTreeView tree = (MainTreeView) TreeView;

            // The whole reference list is replaced, not merged, so groups missing from the
            // dialog's selection are dropped.
            modification.GroupReferences.Clear();
            foreach (GroupReference reference in references)
            {
                modification.GroupReferences.Add(reference);
            }

            modification.Timestamp = DateTime.UtcNow;

            MainForm.LocalDataStorage.SetDirty(true);
            // The tree is rebuilt because the modification's position depends on its group
            // references.
            tree.Populate();
            Validator.Validate(MainForm.GvpHandler, MainForm.LocalDataStorage);
        }

        void OnCopy(object sender, EventArgs e)
        {
            // The copy gets a new GuidId and is moved into the custom group that matches its
            // identifier, so it exists apart from the source's groups; an identifier with no
            // matching custom group throws.
            Modification mod = modification.Clone();
            mod.GuidId = GuidId.NewGuid();
            mod.GroupReferences.Clear();
            Group group = MainForm.LocalDataStorage.GroupsRoot.LocateMatchingCustomGroup(mod.Identifier);
            if (group == null)
            {
                throw new Exception("Invalid modification identifier in copy command: " + mod.Identifier);
            }
            mod.GroupReferences.Add(new GroupReference(group));
            // Ignored validations are cleared so the copy is checked in full by the Validator run
            // below.
            mod.IgnoredValidations = new string[0];
            MainForm.LocalDataStorage.Modifications.Add(mod);
            mod.Timestamp = DateTime.UtcNow;

            MainForm.LocalDataStorage.SetDirty(true);

            // Repopulating comes before SelectModification, since the copy's node exists only
            // after the tree is rebuilt.
            MainForm.TheMainForm.MainTreeView.Populate();

            Validator.Validate(MainForm.GvpHandler, MainForm.LocalDataStorage);
            MainForm.TheMainForm.MainTreeView.SelectModification(mod);
        }

        private void OnUpdateServer(object sender, EventArgs e)
        {
            string errorString = "";
            if (this.Modification.IdentifierName == "" || this.Modification.IdentifierName.ToLower() == "[new]")
            {
                errorString = "Please specify an Identifyer before uploading.";
            }
            // Each check overwrites errorString, so when several problems exist the message names
            // only the last one found.
            foreach (Voice voice in this.Modification.Voices)
            {
                if(voice.Phrase == "")
                {
                    errorString = "One or more phrases are empty.";
                    continue;
                }
                if (voice.SoundSegments.Count == 0)
                {
                    errorString = "One or more voices do not have any sound segments.";
                }
            }
            // The wizard opens only when no check failed; it is told whether this is a new custom
            // upload or an update.
            if (errorString == "")
            {
                SendModReqWizard wizard = new SendModReqWizard(this.Modification, IsCustom);
                wizard.ShowDialog();
            }
            else
            {
                MessageBox.Show(MainForm.TheMainForm, "Unable to upload for the following reason:\n\n  " + errorString, "EditVoicepack", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public ModificationTreeNode[] GetRelatedNodes()
        {
            ArrayList nodes = new ArrayList();
            MainTreeView tree = (MainTreeView) this.TreeView; 

            return (ModificationTreeNode[]) nodes.ToArray(typeof(ModificationTreeNode));
        }

        public new void Remove()
        {
            // Hides the base Remove so an ordinary removal also unlinks the modification from its
            // group and may delete it.
            Remove(false);
        }

        /// <summary>
        /// Drops the parent group's reference and membership. With neverDelete false and no group
        /// references left, the modification is removed from storage, and in admin mode a
        /// DeletedModification entry is also recorded.
        /// </summary>
        public void Remove(bool neverDelete)
        {
            GroupTreeNode groupNode = (GroupTreeNode) this.Parent;
            modification.GroupReferences.Remove(groupNode.Group.GuidId);
            groupNode.Group.Modifications.Remove(modification);
            if(neverDelete == false && modification.GroupReferences.Count == 0)
            {
                //  Local/custom mods which have groups removed from them are deleted
                MainForm.LocalDataStorage.Modifications.Remove(modification);
                if(MainForm.AdminMode == true)
                {
                    MainForm.LocalDataStorage.DeletedModifications.Add(new DeletedModification(modification));
                }
            }
            base.Remove();
        }

        public override string Tooltip 
        { 
            get { return modification.Comment; } 
        }

        public override void ChangeText(string text)
        {
            if(text != null)
            {
                // Identifiers are held in upper case; the text box is written only when it
                // differs, so setting it does not trigger a repeat cycle through this method.
                this.Text = text.ToUpper(); 
                if(this.TreeView.SelectedNode == this)
                {
                    ModificationControl modificationControl = (ModificationControl)Control;
                    if(modificationControl.IdentifierTextBoxText != Text)
                    {
                        modificationControl.IdentifierTextBoxText = Text;
                    }
                }
                foreach(ModificationTreeNode mod in GetRelatedNodes())
                {
                    if(mod.Text != this.Text)
                        mod.ChangeText(this.Text);
                }
                ((MyTreeNode)Parent).SortSubNodes(this);
            }
        }

        public override Control Control 
        { 
            get 
            {
                // Editing is allowed only for custom modifications or in admin mode; otherwise the
                // shared control gets the data read-only.
                control.SetData(modification, IsCustom == true || MainForm.AdminMode == true); 
                return control;
            }
        }

        public bool IsCustom
        {
            get
            {
                // The cast assumes the parent is a GroupTreeNode; custom status belongs to the
                // group, not the modification.
                return ((GroupTreeNode) Parent).IsCustom;
            }
        }

        public override void Release()
        {
            // Delegate removal matches by target and method, so new delegate instances detach the
            // handlers added in the constructor.
            modification.IncludeStateChanged -= new IncludeStateChangedDelegate(OnIncludeStateChanged);
            modification.ValidationStateChanged -= new ValidationStateChangedDelegate(OnValidationStateChanged);
            base.Release();
        }
    }
}
