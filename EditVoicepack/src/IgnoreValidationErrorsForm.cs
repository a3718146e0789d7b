using System;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace EditVoicepack
{
	/// <summary>
	/// Lists the validation errors of a modification, each with a check box to ignore it. An
	/// error whose validator cannot be overridden cannot be checked.
	/// </summary>
	public class IgnoreValidationErrorsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelErrors;
		private System.Windows.Forms.Panel panelErrors;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private string[] ignoredValidationErrors = new string[0];
		/// <summary>
		/// One check box per validation error; the Tag holds the Validator.
		/// </summary>
		private ArrayList checkBoxes = new ArrayList();

		public IgnoreValidationErrorsForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
			this.labelErrors = new System.Windows.Forms.Label();
			this.panelErrors = new System.Windows.Forms.Panel();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelErrors
			// 
			this.labelErrors.Location = new System.Drawing.Point(8, 8);
			this.labelErrors.Name = "labelErrors";
			this.labelErrors.Size = new System.Drawing.Size(400, 16);
			this.labelErrors.TabIndex = 0;
			this.labelErrors.Text = "Check the validation errors that should be ignored for this modification:";
			// 
			// panelErrors
			// 
			this.panelErrors.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panelErrors.AutoScroll = true;
			this.panelErrors.BackColor = System.Drawing.SystemColors.Window;
			this.panelErrors.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panelErrors.Location = new System.Drawing.Point(8, 28);
			this.panelErrors.Name = "panelErrors";
			this.panelErrors.Size = new System.Drawing.Size(400, 208);
			this.panelErrors.TabIndex = 1;
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(252, 244);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(333, 244);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			// 
			// IgnoreValidationErrorsForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(416, 275);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.panelErrors);
			this.Controls.Add(this.labelErrors);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "IgnoreValidationErrorsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Ignore Validation Errors";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The codes of the ignored validators. Codes of validators that are not in the list
		/// (because the modification no longer has that error) are handed back unchanged.
		/// </summary>
		public string[] IgnoredValidationErrors
		{
			get
			{
				ArrayList shownCodes = new ArrayList();
				ArrayList codes = new ArrayList();
				foreach (CheckBox checkBox in checkBoxes)
				{
					Validator validator = (Validator)checkBox.Tag;
					shownCodes.Add(validator.Code);
					if (checkBox.Checked)
					{
						codes.Add(validator.Code);
					}
				}
				foreach (string code in ignoredValidationErrors)
				{
					if (!shownCodes.Contains(code))
					{
						codes.Add(code);
					}
				}
				return (string[])codes.ToArray(typeof(string));
			}
			set
			{
				ignoredValidationErrors = value;
				foreach (CheckBox checkBox in checkBoxes)
				{
					checkBox.Checked = IsIgnored((Validator)checkBox.Tag);
				}
			}
		}

		/// <summary>
		/// The validation errors of the modification, ignored ones included. Each gets a check
		/// box with its text and, below it, its description. The check box of an error that
		/// cannot be overridden is disabled.
		/// </summary>
		public Validator[] ValidationErrors
		{
			set
			{
				panelErrors.Controls.Clear();
				checkBoxes.Clear();
				int width = panelErrors.ClientSize.Width - SystemInformation.VerticalScrollBarWidth - 8;
				int top = 4;
				Graphics graphics = panelErrors.CreateGraphics();
				foreach (Validator validator in value)
				{
					CheckBox checkBox = new CheckBox();
					checkBox.Location = new Point(4, top);
					checkBox.Size = new Size(width, 20);
					checkBox.Font = new Font(panelErrors.Font, FontStyle.Bold);
					checkBox.Text = validator.Text;
					checkBox.Tag = validator;
					checkBox.Enabled = validator.CanOverride;
					checkBox.Checked = IsIgnored(validator);
					panelErrors.Controls.Add(checkBox);
					checkBoxes.Add(checkBox);

					Label labelDescription = new Label();
					int height = (int)graphics.MeasureString(validator.Description, panelErrors.Font, width - 20).Height + 4;
					labelDescription.Location = new Point(24, top + 22);
					labelDescription.Size = new Size(width - 20, height);
					labelDescription.Text = validator.Description;
					panelErrors.Controls.Add(labelDescription);

					top += 22 + height + 8;
				}
				graphics.Dispose();
			}
		}

		private bool IsIgnored(Validator validator)
		{
			return validator.CanOverride && (Array.IndexOf(ignoredValidationErrors, validator.Code) >= 0);
		}
	}
}
