using System;
using System.Collections.Generic;
using System.Drawing;

using AudioNote.Model;
using AudioNote.Util;
using LocStrings = AudioNote.Properties.LocStrings;

namespace AudioNote.Forms
{
	/// <summary>
	/// Base class for a list of chunk or section colours, to be overridden by a UIKit or Android list, with defaults to be set prior to edit
	/// </summary>
	internal abstract class ANColourListBase
	{
		/// <summary>
		/// Order of these types sets the group order, since a group index is looked up here by
		/// position.
		/// </summary>
		private ColourKey.ColourType[] m_enabledColourTypes;

		private ColourKey colourKey;
		private OptionalColour selectedChunkColour;
		private OptionalColour selectedSectionColour;
		private bool showDefaultChunkColour;
		private bool showDefaultSectionColour;
		private bool m_showAddNewChunkColour;
		private bool m_showAddNewSectionColour;
		private bool enabled;
		private bool m_tableUpdatesSuspended;

		public event EventHandler<ColourListEventArgs> ChunkColourTapped;
		public event EventHandler<ColourListEventArgs> SectionColourTapped;
		public event EventHandler<ColourListEventArgs> AddChunkColourTapped;
		public event EventHandler<ColourListEventArgs> AddSectionColourTapped;

		#region Properties
		/// <summary>
		/// Number of group sections.
		/// </summary>
		public int ColourGroupCount {
			get { return m_enabledColourTypes.Length; }
		}

		/// <summary>
		/// The colour key whose colours are displayed.
		/// </summary>
		public ColourKey ColourKey {
			get { return colourKey; }
			set
			{
				if (colourKey != value)
				{
					if (colourKey != null)
						RemoveColourKeyEventHandlers(colourKey);
					colourKey = value;
					if (colourKey != null)
						AddColourKeyEventHandlers(colourKey);
					// Reloads even when the key is cleared, so the list drops to only the default
					// and add-new rows.
					ReloadTableViewInternal();
				}
			}
		}

		/// <summary>
		/// The currently selected colour. If not found within SelectableChunkColours, the cell will not be highlighted.
		/// </summary>
		public OptionalColour SelectedChunkColour {
			get { return selectedChunkColour; }
			set
			{
				// Equal values raise nothing. This setter does not reload the table, so showing
				// the new highlight is left to HandleSelectedColourChange.
				if (!selectedChunkColour.Equals(value))
				{
					OptionalColour oldColour = selectedChunkColour;
					selectedChunkColour = value;
					HandleSelectedColourChange(ColourKey.ColourType.Chunk, oldColour, selectedChunkColour);
				}
			}
		}

		/// <summary>
		/// The currently selected colour key entry, or blank if the it isn't found in the chunk colours list.
		/// </summary>
		public ColourKeyEntry SelectedChunkColourEntry
		{
			get
			{
				// Matches on Colour alone and returns the first hit, so two entries with the same
				// colour always resolve to the earlier one. Throws if ColourKey is null.
				foreach (ColourKeyEntry entry in ColourKey.ChunkColours)
				{
					if (entry.Colour == SelectedChunkColour.Colour)
						return entry;
				}
				// A blank entry rather than null, so callers never get null when nothing matches.
				return new ColourKeyEntry();
			}
		}

		/// <summary>
		/// The currently selected section colour. If not found within SelectableSectionColours, the cell will not be highlighted.
		/// </summary>
		public OptionalColour SelectedSectionColour {
			get { return selectedSectionColour; }
			set
			{
				if (!selectedSectionColour.Equals(value))
				{
					OptionalColour oldColour = selectedSectionColour;
					selectedSectionColour = value;
					HandleSelectedColourChange(ColourKey.ColourType.Section, oldColour, selectedSectionColour);
				}
			}
		}

		/// <summary>
		/// The currently selected colour key entry, or blank if the it isn't found in the section colours list.
		/// </summary>
		public ColourKeyEntry SelectedSectionColourEntry
		{
			get
			{
				foreach (ColourKeyEntry entry in ColourKey.SectionBGColours)
				{
					if (entry.Colour == SelectedSectionColour.Colour)
						return entry;
				}
				return new ColourKeyEntry();
			}
		}

		/// <summary>
		/// Whether or not the first chunk colour entry should show the default colour.
		/// </summary>
		public bool ShowDefaultChunkColour
		{
			get { return showDefaultChunkColour; }
			set
			{
				if (showDefaultChunkColour != value)
				{
					showDefaultChunkColour = value;
					ReloadTableViewInternal();
				}
			}
		}

		/// <summary>
		/// Whether or not the first section colour entry should show the default colour.
		/// </summary>
		public bool ShowDefaultSectionColour
		{
			get { return showDefaultSectionColour; }
			set
			{
				if (showDefaultSectionColour != value)
				{
					showDefaultSectionColour = value;
					ReloadTableViewInternal();
				}
			}
		}

		/// <summary>
		/// Determines the enabled state of taps on the colour list.
		/// </summary>
		public bool Enabled
		{
			get { return enabled; }
			set
			{
				if (enabled != value)
				{
					enabled = value;
					ReloadTableViewInternal();
				}
			}
		}

		public bool ShowAddNewChunkColour
		{
			get { return m_showAddNewChunkColour; }
			set
			{
				if (m_showAddNewChunkColour != value)
				{
					m_showAddNewChunkColour = value;
					ReloadTableViewInternal();
				}
			}
		}

		public bool ShowAddNewSectionColour
		{
			get { return m_showAddNewSectionColour; }
			set
			{
				if (m_showAddNewSectionColour != value)
				{
					m_showAddNewSectionColour = value;
					ReloadTableViewInternal();
				}
			}
		}

		public bool TableUpdatesSuspended
		{
			get { return m_tableUpdatesSuspended; }
			set
			{
				// Clearing the flag does not reload, so changes made while suspended stay unshown
				// until the next reload.
				if (m_tableUpdatesSuspended == value)
					return;

				m_tableUpdatesSuspended = value;
			}
		}
		#endregion

		public class ColourListEventArgs : ColourEventArgs
		{
			/// <summary>
			/// Colour index, not row: -1 for the default row, and the colour count for the add-new
			/// row.
			/// </summary>
			public int ListIndex { get; private set; }
			public string Label { get; private set; }

			public ColourListEventArgs(OptionalColour colour, string label, int index)
				: base(colour)
			{
				ListIndex = index;
				Label = label;
			}
		}

		public ANColourListBase()
		{
			Initialise(new[] {ColourKey.ColourType.Chunk, ColourKey.ColourType.Section});
		}

		public ANColourListBase(ColourKey.ColourType[] enabledColourTypes)
		{
			Initialise(enabledColourTypes);
		}

		protected abstract void ReloadTableView();

		protected abstract void HandleSelectedColourChange(ColourKey.ColourType type, OptionalColour oldValue, OptionalColour newValue);

		protected ColourKey.ColourType[] EnabledColourTypes {
			get { return m_enabledColourTypes; }
		}

		protected virtual void OnChunkColourTapped(ColourListEventArgs e)
		{
			if (ChunkColourTapped != null)
				ChunkColourTapped(this, e);
		}

		protected virtual void OnSectionColourTapped(ColourListEventArgs e)
		{
			if (SectionColourTapped != null)
				SectionColourTapped(this, e);
		}

		protected virtual void OnAddChunkColourTapped(ColourListEventArgs e)
		{
			if (AddChunkColourTapped != null)
				AddChunkColourTapped(this, e);
		}

		protected virtual void OnAddSectionColourTapped(ColourListEventArgs e)
		{
			if (AddSectionColourTapped != null)
				AddSectionColourTapped(this, e);
		}

		protected void AddColourKeyEventHandlers(ColourKey colourKey)
		{
			colourKey.ColourKeyChanged += colourKey_ColourKeyChanged;
		}

		protected void RemoveColourKeyEventHandlers(ColourKey colourKey)
		{
			colourKey.ColourKeyChanged -= colourKey_ColourKeyChanged;
		}

		protected void colourKey_ColourKeyChanged(object sender, EventArgs e)
		{
			ReloadTableViewInternal();
		}

		/// <summary>
		/// Number of rows in a list section.
		/// </summary>
		protected int GetColourCount(ColourKey.ColourType type)
		{
			// Rows are the colours plus the optional default and add-new rows. For example, 3
			// colours with both shown give 5 rows, and with no key only the extra rows are
			// counted.
			int count = 0;
			if (colourKey != null)
				count = colourKey.GetColourList(type).Count;
			if (GetShowDefaultColour(type))
				count++;
			if (GetShowAddNewColour(type))
				count++;
			return count;
		}

		protected bool GetShowAddNewColour(ColourKey.ColourType type)
		{
			switch (type)
			{
				case ColourKey.ColourType.Chunk:
					return m_showAddNewChunkColour;
				case ColourKey.ColourType.Section:
					return m_showAddNewSectionColour;
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Returns the actual Color object that represents an optional colour, resolving the optional colour
		/// to its default value if necessary.
		/// </summary>
		protected Color ResolveColour(ColourKey.ColourType type, OptionalColour optColour)
		{
			// A default optional colour resolves to the current preference, so it follows later
			// preference changes.
			return optColour.IsDefault ? GetDefaultColour(type) : optColour.Colour;
		}

		protected bool GetShowDefaultColour(ColourKey.ColourType type)
		{
			switch (type)
			{
				case ColourKey.ColourType.Chunk:
					return showDefaultChunkColour;
				case ColourKey.ColourType.Section:
					return showDefaultSectionColour;
				default:
					throw new NotImplementedException();
			}
		}

		protected Color GetDefaultColour(ColourKey.ColourType type)
		{
			switch (type)
			{
				case ColourKey.ColourType.Chunk:
					return Preferences.SharedInstance.DefaultChunkColour;
				case ColourKey.ColourType.Section:
					return Preferences.SharedInstance.DefaultSectionBgColour;
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Convert a colour index to a row index taking into account whether it shows the default colour in row 1
		/// </summary>
		protected int GetRowForColourIndex(ColourKey.ColourType colType, int colourIndex)
		{
			// When shown, the default colour takes row 0, so colour index 2 sits in row 3.
			return GetShowDefaultColour(colType) ? colourIndex + 1 : colourIndex;
		}

		/// <summary>
		/// Convert a row index to a colour index taking into account whether it shows the default colour in row 1
		/// </summary>
		protected int GetColourIndexForRow(ColourKey.ColourType colType, int rowIndex)
		{
			// With the default row shown, row 0 gives -1, which callers treat as the default
			// colour.
			return GetShowDefaultColour(colType) ? rowIndex - 1 : rowIndex;
		}

		protected bool IsAddNewRow(ColourKey.ColourType type, int index)
		{
			if (colourKey == null)
				return false;

			// The add-new row always sits after the last colour. For example, with 4 colours and
			// the default shown, row 5 gives colour index 4, which equals Count.
			int colourIndex = GetColourIndexForRow(type, index);
			IList<ColourKeyEntry> colourList = colourKey.GetColourList(type);
			bool showAdd = GetShowAddNewColour(type);
			return showAdd && colourIndex == colourList.Count;
		}

		protected OptionalColour GetColourForRow(ColourKey.ColourType type, int index)
		{
			int colourIndex = GetColourIndexForRow(type, index);

			// Tested before indexing the list, since the add-new row's colour index equals Count
			// and would be out of range.
			if (IsAddNewRow(type, index))
				return OptionalColour.Default;
			if (colourIndex < 0 || colourKey == null)
				return OptionalColour.Default;
			return colourKey.GetColourList(type)[colourIndex].Colour;
		}

		protected string GetLabelForRow(ColourKey.ColourType type, int index)
		{
			int colourIndex = GetColourIndexForRow(type, index);

			if (IsAddNewRow(type, index))
				return LocStrings.ColourNewName;
			if (colourIndex < 0 || colourKey == null)
				return LocStrings.ColourDefaultName;
			string label = colourKey.GetColourList(type)[colourIndex].Label;
			// Empty and null labels both show the untitled name.
			if (string.IsNullOrEmpty(label))
				label = LocStrings.ColourUntitledName;
			return label;
		}

		protected int GetGroupIndexForColourType(ColourKey.ColourType type)
		{
			// Fixed positions that match the default Chunk then Section order. They are not looked
			// up in the enabled types.
			switch (type)
			{
				case ColourKey.ColourType.Chunk:
					return 0;
				case ColourKey.ColourType.Section:
					return 1;
				default:
					throw new NotImplementedException();
			}
		}

		protected ColourKey.ColourType GetColourTypeForGroupIndex(int section)
		{
			// Only the upper bound is checked here; a negative group fails on the array access
			// instead.
			if (section >= m_enabledColourTypes.Length)
				throw new NotImplementedException();
			return m_enabledColourTypes[section];
		}


		//
		// Handle user interactions
		//
		protected void HandleGroupItemSelected(int group,  int index)
		{
			ColourKey.ColourType type = GetColourTypeForGroupIndex(group);
			OptionalColour colour = GetColourForRow(type, index);
			int colourIndex = GetColourIndexForRow(type, index);
			string label = GetLabelForRow(type, index);
			bool isAdd = IsAddNewRow(type, index);

			// The event args carry the colour index, so listeners receive -1 for the default row.
			ColourListEventArgs rowSelectedArgs = new ColourListEventArgs(colour, label, colourIndex);
			switch (type)
			{
				case ColourKey.ColourType.Chunk:
					if (isAdd)
						OnAddChunkColourTapped(rowSelectedArgs);
					else
						OnChunkColourTapped(rowSelectedArgs);
					break;
				case ColourKey.ColourType.Section:
					if (isAdd)
						OnAddSectionColourTapped(rowSelectedArgs);
					else
						OnSectionColourTapped(rowSelectedArgs);
					break;
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Removes a colour key entry specified by the group and index and returns it, returning
		/// null if that entry is not able to be removed.
		/// </summary>
		protected ColourKeyEntry RemoveGroupItem(int group, int index)
		{
			ColourKey.ColourType type = GetColourTypeForGroupIndex(group);
			int colourIndex = GetColourIndexForRow(type, index);

			// The default row and the add-new row have no entry behind them, so they can never be
			// removed.
			if (colourIndex < 0 || colourKey == null || IsAddNewRow(type, index))
				return null;

			IList<ColourKeyEntry> colourList = colourKey.GetColourList(type);
			ColourKeyEntry entry = colourList[colourIndex];
			colourList.RemoveAt(colourIndex);
			return entry;
		}

		/// <summary>
		/// Inserts a colour key entry specified by the group and index and returns true, or returns false
		/// if the insert operation is not allowed.
		/// </summary>
		protected bool InsertGroupItem(ColourKeyEntry item, int group, int index)
		{
			ColourKey.ColourType type = GetColourTypeForGroupIndex(group);
			int colourIndex = GetColourIndexForRow(type, index);

			// The add-new row position gives index Count, which Insert takes as an append. A
			// larger index makes the list throw.
			if (colourIndex < 0 || colourKey == null)
				return false;

			IList<ColourKeyEntry> colourList = colourKey.GetColourList(type);
			colourList.Insert(colourIndex, item);
			return true;
		}

		protected string GetHeadingForType(ColourKey.ColourType type)
		{
			switch (type)
			{
				case ColourKey.ColourType.Chunk:
					return LocStrings.ChunkColourListHeading;
				case ColourKey.ColourType.Section:
					return LocStrings.SectionColourListHeading;
				default:
					throw new NotImplementedException();
			}
		}

		private void ReloadTableViewInternal()
		{
			if (!TableUpdatesSuspended)
				ReloadTableView();
		}

		private void Initialise(ColourKey.ColourType[] enabledColourTypes)
		{
			selectedChunkColour = OptionalColour.Default;
			selectedSectionColour = OptionalColour.Default;
			showDefaultChunkColour = true;
			showDefaultSectionColour = true;
			enabled = true;

			// Checked after the defaults are set, so a throw here leaves no partly built list in
			// use.
			if (enabledColourTypes == null)
				throw new ArgumentNullException("enabledColourTypes");
			m_enabledColourTypes = enabledColourTypes;
		}
	}
}
