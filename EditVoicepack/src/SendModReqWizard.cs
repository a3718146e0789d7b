/*
 * Builds a server update wizard that walks the user through sending a modification as a request.
 * The constructor clones the given modification and adds seven pages in a fixed order. The pages
 * that check or set groups receive that clone. Afterwards, callers read the request back through
 * the wizard's properties, which forward to the delete-or-set-group, comment and user-info pages
 * held in fields.
 */
namespace EditVoicepack {
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;

    public class SendModReqWizard : Wizard	{
        /// <summary>
        /// The clone made in the constructor; the pages and the Modification property share this
        /// object, not the caller's argument.
        /// </summary>
        private Modification modification;
        private bool isCustom;
        private SendModReqWizardPageStandardDeleteOrSetGroup standardDeleteOrSetGroupPage;
        private SendModReqWizardPageComment commentPage;
        public string commentText = "Please include information that will help validating your upload. For example a link to a web site confirming a callsign etc. You should also comment on any Validation Errors suppressed for your modification, or if you where missing one or more groups on the previous screen.";
        private System.Windows.Forms.ImageList imageList;
        private System.ComponentModel.IContainer components;
        private SendModReqWizardPageUserInfo userInfoPage;

        public Modification Modification {
            get {
                return this.modification;
            }
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SendModReqWizard));
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            // 
            // imageList
            // 
            this.imageList.ImageSize = new System.Drawing.Size(49, 49);
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // SendModReqWizard
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(504, 334);
            this.ControlBox = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SendModReqWizard";

        }

        /// <param name="modification">The modification to send as a request</param>
        public SendModReqWizard(Modification modification, bool isCustom) {
            // Must come first, because the icon assignment at the end of the constructor reads the
            // image list that InitializeComponent loads from resources.
            this.InitializeComponent();
            this.Text = "Server Update Wizard";
            this.modification = modification.Clone();
            this.isCustom = isCustom;

            // Add all wizard pages, in the correct order.
            this.AddPage( new SendModReqWizardPageCheckUpToDate(this, this.modification, isCustom) );
            // Kept in a field because IncludeGroupAssignment and RequestType read its Action
            // whenever they are called.
            this.standardDeleteOrSetGroupPage = new SendModReqWizardPageStandardDeleteOrSetGroup(this, this.modification);
            this.AddPage(this.standardDeleteOrSetGroupPage);
            this.AddPage( new SendModReqWizardPageSetGroups(this, this.modification, isCustom) );
            this.commentPage = new SendModReqWizardPageComment(this);
            this.AddPage( this.commentPage );
            this.userInfoPage = new SendModReqWizardPageUserInfo(this);
            this.AddPage( this.userInfoPage );
            this.AddPage( new SendModReqWizardPageConfirm(this) );
            this.AddPage( new SendModReqWizardPageUpload(this) );
            this.WizardIcon = this.imageList.Images[0];
        }


        public string CommentText {
            get {
                return this.commentText;
            }
            set {
                this.commentText = value;
            }
        }

        /// <summary>
        /// True for every custom modification; for a standard one it is false only when Delete was
        /// chosen, e.g. isCustom false with Action Delete gives false, any other action gives true.
        /// </summary>
        public bool IncludeGroupAssignment {
            get {
                return this.isCustom || this.standardDeleteOrSetGroupPage.Action != SendModReqWizardPageStandardDeleteOrSetGroup.Actions.Delete;
            }
        }

        /// <summary>
        /// Looks only at the page's Action, not at isCustom: Delete gives "DELETE", every other
        /// action gives "NEW".
        /// </summary>
        public string RequestType {
            get {
                if ( this.standardDeleteOrSetGroupPage.Action == SendModReqWizardPageStandardDeleteOrSetGroup.Actions.Delete )
                    return "DELETE";
                return "NEW";
            }
        }

        /// <summary>
        /// Forwards to the comment page on each read, so the value is whatever that page holds at
        /// the moment of the call.
        /// </summary>
        public string Comment {
            get {
                return this.commentPage.Comment;
            }
        }

        /// <summary>
        /// Like UploaderEmail, read live from the user-info page rather than stored in the wizard.
        /// </summary>
        public string UploaderName {
            get {
                return this.userInfoPage.UploaderName;
            }
        }

        public string UploaderEmail {
            get {
                return this.userInfoPage.UploaderEmail;
            }
        }

    }
}
