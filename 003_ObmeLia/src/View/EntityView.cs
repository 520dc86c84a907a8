/*
 * Base view for the game's entity editors, holding the binding source and controller references
 * shared by derived views, a PropertyChanged event, the game's display name and a text-changed
 * handler that caps board trust input. The constructor only stores processController; the other
 * controller fields are protected and are not set here. The public controller properties just
 * return those fields, and their private setters discard any value.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using AnstossTrainer.Shared;

namespace ObmeLia.View
{
    public class EntityView : TrainerView
    {
        protected BindingSource bindingSource;
        protected Controller.ClubController clubController;
        protected Controller.CoachController coachController;
        protected Controller.PlayerController playerController;
        protected Controller.ProcessController processController;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is raised only when at least one handler is subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public Controller.ClubController ClubController
        {
            get
            {
                return clubController;
            }
            // The setter body is empty, so assigning through the property has no effect; the field
            // must be set directly.
            private set
            {
            }
        }

        public Controller.CoachController CoachController
        {
            get
            {
                return coachController;
            }
            private set
            {
            }
        }

        public Controller.PlayerController PlayerController
        {
            get
            {
                return playerController;
            }
            private set
            {
            }
        }

        protected EntityView(ProcessMemory memory, Controller.ProcessController processController)
            : base(memory)
        {
            this.processController = processController;
        }

        protected override string GameDisplayName
        {
            get
            {
                return "Anstoss-2-Gold";
            }
        }
        /// <summary>
        /// Empty text is left alone so the user can clear the box; text that is not an integer or
        /// is above MaxBoardTrust is replaced by MaxBoardTrust, and the caret moves to the end.
        /// Only the upper limit is checked, so "-5" stays.
        /// </summary>
        protected void BoardTrustMax_TextChanged(object sender, EventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (!string.IsNullOrEmpty(tb.Text))
            {
                int val;
                if (!int.TryParse(tb.Text, out val) || val > Model.Coach.MaxBoardTrust)
                {
                    tb.Text = Model.Coach.MaxBoardTrust.ToString();
                    tb.SelectionStart = tb.Text.Length;
                }
            }
        }
    }
}
