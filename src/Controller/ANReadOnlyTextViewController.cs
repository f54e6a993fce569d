/*
 * Keeps a text string and, when a text view is linked, mirrors it into that view. While a view is
 * linked, reads copy the view's text into the stored copy and writes go to both.
 * UserActionEventArgs carries the EventTrigger behind a user action.
 */
using System;
using AudioNote.View;

namespace AudioNote.Controller
{
    internal class UserActionEventArgs : EventArgs {

        private EventTrigger trigger;

        public EventTrigger Trigger {
            get { return trigger; }
        }

        /// <summary>
        /// With no trigger given, the event reports EventTrigger.Unknown.
        /// </summary>
        public UserActionEventArgs() : this(EventTrigger.Unknown) {}

        public UserActionEventArgs(EventTrigger trigger) {
            this.trigger = trigger;
        }
    }

    class ANReadOnlyTextViewController : IReadOnlyTextViewController {

        private IReadOnlyTextViewController m_textView;
        private string m_text;

        public IReadOnlyTextViewController LinkedTextView {
            get {
                return m_textView;
            }
            set {
                // Setting the same view again does nothing. Setting null when no view is linked
                // also does nothing.
                if (m_textView != value) {//Ignore repeat events
                    // Detaching blanks the old view's text before it is dropped. The controller
                    // keeps whatever m_text held at that point.
                    if (m_textView != null && value == null) {//Detaching text view, need to store text
                        m_textView.Text = "";
                        m_textView = null;
                    }
                    else if (value != null) {//Attach or replace text view
                        // A new or replacement view gets the stored text right away, so it shows
                        // the current value from the start.
                        m_textView = value;
                        m_textView.Text = m_text;
                    }
                }
            }
        }

        public string Text {
            get {
                // Reading while linked refreshes m_text from the view, so the stored copy follows
                // edits made through the view.
                if (m_textView != null) {
                    m_text = m_textView.Text;
                }
                return m_text;
            }
            set {
                m_text = value;
                if(m_textView != null){
                    m_textView.Text = m_text;
                }
            }
        }

        public ANReadOnlyTextViewController() {
            m_textView = null;
            // Starts unlinked with empty text, so a view attached before any Text assignment is
            // cleared.
            m_text = "";
        }

    }

}
