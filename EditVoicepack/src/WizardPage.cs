/*
 * Serves as the base for wizard pages. It keeps the owning Wizard, lets a page ask that wizard to
 * make it the active page, and offers virtual hooks and titles that subclasses override. By
 * default the hooks do nothing and the titles return placeholder text.
 */
using System.Windows.Forms;

namespace EditVoicepack
{
    public class WizardPage : UserControl
    {
		private Wizard wizard;
		public Wizard Wizard
		{
			get
			{
				return wizard;
			}
		}

		public WizardPage(Wizard wizard)
		{
			this.wizard = wizard;
		}

        /// <summary>
        /// Activation is delegated entirely to the owning wizard.
        /// </summary>
        public void SetActive()
        {
            wizard.SetActive(this);
        }

        /// <summary>
        /// This and the other hooks are empty by default, so a page overrides only the ones it
        /// needs.
        /// </summary>
        public virtual void OnSetActive()
        {
        }

        public virtual void OnNext()
        {
        }

        public virtual void OnBack()
        {
        }

        public virtual string MainTitle
        {
            get
            {
                return "Main Page Title";
            }
        }

        public virtual string SubTitle
        {
            get
            {
                return "Sub Page Title";
            }
        }

        /// <summary>
        /// Returns an empty string unless a subclass gives the page a name.
        /// </summary>
        public virtual string PageName
        {
            get
            {
                return "";
            }
        }
    }
}
