/*
 * Event data carrying a single undo step name, fixed at construction.
 */
using System;


namespace AudioNote.Model
{
	class EndUndoStepEventArgs : EventArgs
	{
        private string stepName;


        public string StepName
        {
            get { return stepName; }
        }


		public EndUndoStepEventArgs(string stepName)
		{
            this.stepName = stepName;
		}
	}
}
