using AudioNote.Model;

namespace AudioNote.Util.Prefs
{
	/// <summary>
	/// Brings the user's colour templates up to the set that comes with this version of the app.
	/// </summary>
	internal class ColourTemplateUpgrader
	{
		private ColourTemplateList m_templates;
		private ColourTemplateList m_bundledTemplates;

		public ColourTemplateUpgrader(ColourTemplateList templates, ColourTemplateList bundledTemplates)
		{
			m_templates = templates;
			m_bundledTemplates = bundledTemplates;
		}

		/// <summary>
		/// Adds each bundled template whose name the user's list lacks. The user's templates, and their edits
		/// of the bundled ones, are left alone.
		/// </summary>
		public void UpgradeIfRequired()
		{
			foreach (ColourKey bundled in m_bundledTemplates)
			{
				if (!m_templates.Exists(bundled.Name))
				{
					// A clone is added so that later edits to the user's list never alter the
					// bundled template.
					m_templates.Add((ColourKey)bundled.Clone());
				}
			}
		}
	}
}
