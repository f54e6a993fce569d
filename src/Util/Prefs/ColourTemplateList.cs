using System;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;
using AudioNote.Model;
using AudioNote.Util.Prefs;

namespace AudioNote.Util.Prefs {

	// A list of ColourKey's in the Preferences, with functions to manage the default

	internal class ColourTemplateList : PreferencesList<ColourKey>
	{

		public ColourTemplateList() {
			defaultTemplate = null;
		}

		public ColourTemplateList(ColourTemplateList copyFrom) : base(copyFrom) {
			// The field is set directly, so no DefaultTemplateChanged is raised and this copy does
			// not hook the template's ColourKeyChanged.
			defaultTemplate = copyFrom.defaultTemplate;
		}

		// Preferences XMl Attributes
		private const string ATTR_NAME_DEFAULT = "default";

		// event fired when the default template is changed.
		// - this happens (a) when the current template is changed, or (b) if the current
		//   template is deleted
		public event EventHandler DefaultTemplateChanged;

		// event fired when the default template's colour key is changed (from editing preferences)
		public event EventHandler DefaultTemplateColourKeyChanged;

		public ColourKey DefaultTemplate {
			get { return defaultTemplate; }
			set {
				if (defaultTemplate != value) {
					// Only the current default forwards ColourKeyChanged, so the old one is
					// unhooked first. DefaultTemplateChanged is raised before the new one is
					// hooked.
					if (defaultTemplate != null) defaultTemplate.ColourKeyChanged -= DefaultTemplate_ColourKeyChanged;
					defaultTemplate = value;
					OnDefaultTemplateChanged(new EventArgs());
					if (defaultTemplate != null) defaultTemplate.ColourKeyChanged += DefaultTemplate_ColourKeyChanged;
				}
			}
		}

		public override void ReadXml(XmlElement rootElement) {
			base.ReadXml(rootElement);
			if (Count > 0) {
				string defaultStr = rootElement.GetAttribute(ATTR_NAME_DEFAULT);
				int defaultInt = 0;
				Int32.TryParse(defaultStr, out defaultInt);
				// A missing or unparseable attribute leaves 0. Out-of-range values are clamped,
				// e.g. 7 with three templates gives 2, and -4 gives 0.
				defaultInt = Math.Max(0, Math.Min(defaultInt, Count - 1));
				DefaultTemplate = this[defaultInt];
			} else {
				DefaultTemplate = null;
			}
		}

		public override void WriteXml(XmlElement rootElement) {
			base.WriteXml(rootElement);
			// IndexOf gives -1 when there is no default or it is not in the list, and that is
			// stored as 0.
			int defaultInt = Math.Max(0, IndexOf(DefaultTemplate));
			rootElement.SetAttribute(ATTR_NAME_DEFAULT,
				defaultInt.ToString(CultureInfo.CurrentCulture));
		}

		// FindByName
		//
		// returns the index of a template with the specified name, or -1 if no template with that name is found.
		// case-insensitive.

		public int FindByName(String name) {
			for (int i = 0; i < Count; i++) {
				if (ColourKey.CompareNames(name, this[i].Name)) {
					return i;
				}
			}
			return -1;
		}

		// Find
		//
		// returns the index of the template which matches the specified template, or -1 if not found.

		public int Find(ColourKey key, bool ignoreOrder = true) {
			if (ignoreOrder) {
				return FindIgnoreOrder(key);
			} else {
				return FindExact(key);
			}
		}

		// FindTemplate
		//
		// returns a ColourKey object from the list that corresponds to the specified key, or returns null if not found.
		// Uses Find() to locate the ColourKey, so ignoreOrder options are available.

		public ColourKey FindTemplate(ColourKey key, bool ignoreOrder = true) {
			int index = Find(key, ignoreOrder);
			if (index < 0) return null;
			return this[index];
		}

		// Exists
		//
		// checks if a template exists with the specified name. (case-insensitive)

		public bool Exists(String name) {
			return FindByName(name) >= 0;
		}

		// Replace
		//
		// replace template(s) in the current list that share a name with the new list.
		// Any new templates (ones whose names are not found in the current list) are appended to the list.

		public void Replace(IEnumerable<ColourKey> newKeys) {
			foreach (ColourKey key in newKeys) {
				Replace(key);
			}
		}

		public ColourKey Replace(ColourKey newKey) {
			int replaceIndex = FindByName(newKey.Name);
			if (replaceIndex >= 0) {
				// Updated in place, so references to it, including the default, stay valid. The
				// list's instance is returned, not newKey.
				this[replaceIndex].CopyFrom(newKey);
				return this[replaceIndex];
			} else {
				Add(newKey);
				return newKey;
			}
		}

		// OnListChanged
		//
		// Override of the list changed callback. Used for updating the default
		// template when templates are added or removed.

		protected override void OnListChanged(ListChangedEventArgs<ColourKey> e) {
			switch (e.ChangeType) {
				case ListChangeType.Add: {
					// The first template added while there is no default becomes the default.
					if (defaultTemplate == null && Count > 0) {
						DefaultTemplate = this[0];
					}
					break;
				}

				case ListChangeType.Remove:
				case ListChangeType.Clear: {
					// This runs before base.OnListChanged, so list listeners already see the
					// fallback: the first remaining template, or null when empty.
					if (e.OldItems.Contains(defaultTemplate)) {
						if (Count > 0) {
							DefaultTemplate = this[0];
						} else {
							DefaultTemplate = null;
						}
					}
					break;
				}
			}

			base.OnListChanged(e);
		}

		// events

		protected virtual void OnDefaultTemplateChanged(EventArgs e) {
			if (DefaultTemplateChanged != null) DefaultTemplateChanged(this, e);
		}

		// private methods

		private int FindExact(ColourKey key) {
			for (int i = 0; i < Count; i++) {
				if (this[i].CompareTo(key, ColourKey.CompareFlags.Exact)) {
					return i;
				}
			}
			return -1;
		}

		private int FindIgnoreOrder(ColourKey key) {
			int bestIndex = -1;
			int bestCompareFlags = 0;
			for (int i = 0; i < Count; i++) {
				int compareFlags = 0;
				// Entries must match. A matching name as well scores 2 over 1, and ties keep the
				// earliest index because the comparison is strict.
				if (this[i].CompareTo(key, ColourKey.CompareFlags.Entries)) {
					if (this[i].CompareTo(key, ColourKey.CompareFlags.Name)) {
						compareFlags = 2;
					} else {
						compareFlags = 1;
					}
				}
				if (compareFlags > bestCompareFlags) {
					bestIndex = i;
					bestCompareFlags = compareFlags;
				}
			}
			return bestIndex;
		}

		private void DefaultTemplate_ColourKeyChanged(object sender, EventArgs e) {
			if (DefaultTemplateColourKeyChanged != null) DefaultTemplateColourKeyChanged(this, e);
		}

		private ColourKey defaultTemplate;

	}
}
