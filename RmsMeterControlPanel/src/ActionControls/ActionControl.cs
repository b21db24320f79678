/*
 * Base user control for meter actions whose derived controls report progress through the protected
 * SetStatus overloads. Each overload stores the text in StatusString and, if anyone is subscribed,
 * raises StatusChanged with event args holding the text, an optional progress value and an
 * optional icon. The nested event args turn a StatusCategory into one of four images from
 * ActionControlResources. Begin, End and OnMeterHelperChanged are empty virtual hooks by default.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using LanvaDor.Common;

namespace RmsMeterControlPanel.ActionControls
{
    /// <summary>
    /// Base for meter actions. Derived controls override ActionName, Begin, End and
    /// OnMeterHelperChanged, and report progress through SetStatus.
    /// </summary>
    public class ActionControl : UserControl
    {
        /// <summary>
        /// Shared with derived controls as the idle status text.
        /// </summary>
        protected const string ReadyStatusString = "Готово";

        /// <summary>
        /// Created in InitializeComponent and disposed in Dispose when disposing is true.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Returns an empty string unless a derived control overrides it.
        /// </summary>
        public virtual string ActionName
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Assigning this does not call OnMeterHelperChanged; the caller has to invoke it.
        /// </summary>
        public MeterHelper MeterHelper
        {
            get;
            set;
        }

        /// <summary>
        /// Updated by SetStatus even when no handler is subscribed.
        /// </summary>
        public string StatusString
        {
            get;
            private set;
        }

        /// <summary>
        /// Raised only from SetStatus, synchronously on the thread that called it.
        /// </summary>
        public event EventHandler<StatusChangedEventArgs> StatusChanged;

        public ActionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Picks the icon placed in StatusChangedEventArgs.Image; None yields no icon.
        /// </summary>
        public enum StatusCategory
        {
            None,
            OK,
            Info,
            Warning,
            Error
        }

        public class StatusChangedEventArgs : EventArgs
        {
            public Image Image
            {
                get;
                private set;
            }

            public string StatusString
            {
                get;
                private set;
            }

            /// <summary>
            /// Null means the status carries no progress value.
            /// </summary>
            public float? ProgressValue
            {
                get;
                private set;
            }

            public StatusChangedEventArgs(string statusString, float? progressValue)
            {
                // With no category given, the args never carry an icon.
                this.Image = null;
                this.StatusString = statusString;
                this.ProgressValue = progressValue;
            }

            /// <summary>
            /// StatusCategory.None leaves Image null, the same as the overload without a category.
            /// </summary>
            public StatusChangedEventArgs(StatusCategory category,
                string statusString, float? progressValue)
            {
                // There is no default branch, so an undefined value cast to StatusCategory also
                // leaves Image null.
                switch (category)
                {
                    case StatusCategory.OK:
                        Image = ActionControlResources.OKImage;
                        break;
                    case StatusCategory.Info:
                        Image = ActionControlResources.InfoImage;
                        break;
                    case StatusCategory.Warning:
                        Image = ActionControlResources.WarningImage;
                        break;
                    case StatusCategory.Error:
                        Image = ActionControlResources.ErrorImage;
                        break;
                }
                this.StatusString = statusString;
                this.ProgressValue = progressValue;
            }
        }

        protected void SetStatus(string statusString, float? progressValue)
        {
            // The property is written before the event is raised, so a handler reading the
            // sender's StatusString already sees the new text.
            this.StatusString = statusString;
            // With no subscribers the event is null, and raising it would throw
            // NullReferenceException.
            if (StatusChanged != null)
            {
                StatusChanged(this, new StatusChangedEventArgs(statusString, progressValue));
            }
        }

        protected void SetStatus(StatusCategory category, string statusString, float? progressValue)
        {
            this.StatusString = statusString;
            if (StatusChanged != null)
            {
                StatusChanged(this, new StatusChangedEventArgs(category, statusString, progressValue));
            }
        }

        /// <summary>
        /// Passes a null progress value, so handlers receive ProgressValue null for this status.
        /// </summary>
        protected void SetStatus(string statusString)
        {
            SetStatus(statusString, null);
        }

        /// <summary>
        /// For example, SetStatus(StatusCategory.Error, text) raises args with ErrorImage, that
        /// text and a null ProgressValue.
        /// </summary>
        protected void SetStatus(StatusCategory category, string statusString)
        {
            SetStatus(category, statusString, null);
        }

        /// <summary>
        /// Default does nothing.
        /// </summary>
        public virtual void Begin()
        {
        }

        /// <summary>
        /// Default returns true without doing anything.
        /// </summary>
        public virtual bool End()
        {
            return true;
        }

        /// <summary>
        /// Default does nothing.
        /// </summary>
        public virtual void OnMeterHelperChanged()
        {
        }

        protected override void Dispose(bool disposing)
        {
            // The container is released only on an explicit Dispose, not from a finalizer call
            // with disposing false.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets AutoScaleMode to Font, so the control scales with its font.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
