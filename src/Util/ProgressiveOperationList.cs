using System.Collections.Generic;

namespace AudioNote.Util
{
	/// <summary>
	/// Runs a list of operations one after the other. Its result is the list of their results, in order.
	/// </summary>
	internal class ProgressiveOperationList : CompoundProgressiveOperation
	{
		List<IProgressiveOperation> m_operations = new List<IProgressiveOperation>();
		List<object> m_results = new List<object>();
		int m_nextIndex;

		/// <summary>
		/// Adds an operation to run after those already added.
		/// </summary>
		/// <param name="operation">Operation.</param>
		public void Add(IProgressiveOperation operation)
		{
			m_operations.Add(operation);
		}

		/// <summary>
		/// Runs the operations one after the other on this thread.
		/// </summary>
		/// <returns><c>true</c> if all completed, <c>false</c> if one was cancelled.</returns>
		/// <param name="result">The list of the results.</param>
		public override bool StartSync(out object result)
		{
			List<object> results = new List<object>();
			result = results;

			for (int i = 0; i < m_operations.Count; i++)
			{
				object opResult;
				if (!m_operations[i].StartSync(out opResult))
					return false;

				results.Add(opResult);
				Progress = (float)(i + 1) / m_operations.Count;
			}

			return true;
		}

		protected override void Init()
		{
			m_nextIndex = 0;
			m_results = new List<object>();
		}

		protected override IProgressiveOperation GetNextOperation(out float progressMin, out float progressMax)
		{
			if (m_nextIndex >= m_operations.Count)
			{
				progressMin = progressMax = 1;
				return null;
			}

			progressMin = (float)m_nextIndex / m_operations.Count;
			progressMax = (float)(m_nextIndex + 1) / m_operations.Count;
			return m_operations[m_nextIndex++];
		}

		protected override void CurOperationComplete(OperationCompletedEventArgs e)
		{
			m_results.Add(e.Result);
		}

		protected override object Finish()
		{
			return m_results;
		}
	}
}
