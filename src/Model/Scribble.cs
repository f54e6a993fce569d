using System;
using System.Collections.Generic;
using System.Drawing;

using AudioNote.Util;
using AudioNote.Util.Undo;

namespace AudioNote.Model
{
	/// <summary>
	/// The drawn notes of a section: pen and highlighter paths and numbered pins, drawn over the section's slide.
	/// Adding and removing paths and pins can be undone.
	/// </summary>
	internal class Scribble : IChainedEventSource, IUndoable, ICloneable
	{
		UndoableList<AttributedPath> m_paths;
		UndoableList<AttributedPath> m_pins;
		Size m_size;
		ExtRecords m_extData;

		/// <summary>
		/// Raised for every change of the paths and pins, and for the events they pass on.
		/// </summary>
		public event EventHandler<ChainedEventArgs> ChainedEvent;

		/// <summary>
		/// Raised when a path or pin is added or removed.
		/// </summary>
		public event EventHandler<UndoableChangeEventArgs> UndoableChange;

		/// <summary>
		/// Raised when <see cref="Size"/> changes.
		/// </summary>
		public event EventHandler SizeChanged;

		/// <summary>
		/// Initialises an empty scribble with no size.
		/// </summary>
		public Scribble() : this(Size.Empty)
		{
		}

		/// <summary>
		/// Initialises an empty scribble of the given size.
		/// </summary>
		public Scribble(Size size)
		{
			m_size = size;
			m_extData = new ExtRecords();
			m_paths = CreateList();
			m_pins = CreateList();
		}

		#region Properties

		/// <summary>
		/// Gets the pen and highlighter paths, in drawing order.
		/// </summary>
		public IObservableList<AttributedPath> Paths
		{
			get { return m_paths; }
		}

		/// <summary>
		/// Gets the pins, in the order they were placed.
		/// </summary>
		public IObservableList<AttributedPath> Pins
		{
			get { return m_pins; }
		}

		/// <summary>
		/// Gets the paths followed by the pins.
		/// </summary>
		public IEnumerable<AttributedPath> AllAttributedPaths
		{
			// Paths come before pins, so the pins are yielded last.
			get
			{
				foreach (AttributedPath path in m_paths)
				{
					yield return path;
				}

				foreach (AttributedPath pin in m_pins)
				{
					yield return pin;
				}
			}
		}

		/// <summary>
		/// Gets or sets the size of the drawing area in scribble units.
		/// </summary>
		public Size Size
		{
			get { return m_size; }
			set
			{
				// SizeChanged fires only on a real change, and it carries no old size.
				if (m_size != value)
				{
					m_size = value;
					if (SizeChanged != null)
					{
						SizeChanged(this, new EventArgs());
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets where the section's slide lies within the drawing area.
		/// </summary>
		public Rectangle SlideBounds { get; set; }

		/// <summary>
		/// Gets the extension records read with the scribble that this version does not decode.
		/// </summary>
		public ExtRecords ExtendedData
		{
			get { return m_extData; }
		}

		/// <summary>
		/// Gets whether the scribble has no paths and no pins.
		/// </summary>
		public bool IsEmpty
		{
			get { return m_paths.Count == 0 && m_pins.Count == 0; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Adding and removing go through UndoableList, so each change raises UndoableChange and
		/// ChainedEvent on this scribble.
		/// </summary>
		public void AddPath(AttributedPath path)
		{
			m_paths.Add(path);
		}

		public void AddPin(AttributedPath pin)
		{
			m_pins.Add(pin);
		}

		public bool RemovePath(AttributedPath path)
		{
			return m_paths.Remove(path);
		}

		public bool RemovePin(AttributedPath pin)
		{
			return m_pins.Remove(pin);
		}

		/// <summary>
		/// Creates a copy with copies of the paths and pins.
		/// </summary>
		public object Clone()
		{
			// The clone's events have no subscribers yet, so copying the paths in raises nothing
			// that reaches an undo listener.
			Scribble clone = new Scribble(m_size);
			clone.SlideBounds = SlideBounds;
			clone.m_extData = new ExtRecords(m_extData);

			foreach (AttributedPath path in m_paths)
			{
				clone.m_paths.Add((AttributedPath)path.Clone());
			}

			foreach (AttributedPath pin in m_pins)
			{
				clone.m_pins.Add((AttributedPath)pin.Clone());
			}

			return clone;
		}

		#endregion

		#region Private

		UndoableList<AttributedPath> CreateList()
		{
			// Both lists take this scribble as owner and forward their events through it.
			// Listeners therefore subscribe once, on the scribble, for paths and pins alike.
			UndoableList<AttributedPath> list = new UndoableList<AttributedPath>(this);
			list.ChainedEvent += List_ChainedEvent;
			list.UndoableChange += List_UndoableChange;
			return list;
		}

		void List_ChainedEvent(object sender, ChainedEventArgs e)
		{
			if (ChainedEvent != null)
			{
				ChainedEvent(this, e);
			}
		}

		void List_UndoableChange(object sender, UndoableChangeEventArgs e)
		{
			if (UndoableChange != null)
			{
				UndoableChange(this, e);
			}
		}

		#endregion
	}
}
