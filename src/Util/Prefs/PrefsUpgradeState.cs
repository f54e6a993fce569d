namespace AudioNote.Util.Prefs
{
	/// <summary>
	/// Records which one-off upgrades of saved preferences have been made.
	/// </summary>
	internal class PrefsUpgradeState : PreferencesGroup
	{
		private bool m_iphPaidMinimalProcessingUpdated;

		/// <summary>
		/// True once the auto-processing playback effects have been switched on for preferences saved before them.
		/// </summary>
		[ElementName("IphPaidMinimalProcessingUpdated")]
		public bool IphPaidMinimalProcessingUpdated
		{
			get { return m_iphPaidMinimalProcessingUpdated; }
			set { m_iphPaidMinimalProcessingUpdated = value; }
		}

		/// <summary>
		/// Sets the state of fresh preferences: their defaults are current, so no upgrade is pending.
		/// </summary>
		public void Reset()
		{
			// Fresh preferences already have the current defaults, so the upgrade is marked done
			// to stop it being applied over them.
			IphPaidMinimalProcessingUpdated = true;
		}
	}
}
