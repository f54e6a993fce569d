/*
 * Lays out chunk views for one horizontally scrolling section, and keeps native Android views only
 * for the part near the visible area. Chunk models are grouped into fixed-width subsections, which
 * are kept sorted by range. A map records each model's subsection, and that placement is worked
 * out again whenever the model's bounds change. On each scroll, up to three subsections are picked
 * for display, and only their children get native ChunkElement views. Those views come from a pool
 * shared by every SectionElement and go back to it when a chunk leaves the display.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using AudioNote.Platform.Droid.Util;
using AudioNote.Util;
using AudioNote.View;
using AudioNote.View.Mobile.Window;

using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AudioNote.Platform.Droid.View.Mobile.Window
{
	using Range = Util.Range<int>;

	internal class SectionElement : BorderedViewElement, IAudioViewSectionView
	{
		/// <summary>
		/// Number of display slots: the predecessor of the left-edge subsection, the left-edge
		/// subsection, and the right-edge subsection.
		/// </summary>
		private const int DISPLAY_COUNT = 3;

		private float m_borderWidth;
		/// <summary>
		/// Width of every subsection, set to twice the larger window dimension so that one
		/// subsection spans more than a screen.
		/// </summary>
		private int m_subsectionSize;
		/// <summary>
		/// Last visible horizontal range in pixels; reused when a newly created subsection forces
		/// the display slots to be chosen again.
		/// </summary>
		private Range m_currentVisibleArea;
		/// <summary>
		/// Subsections whose children currently have native views, indexed by slot; unused slots
		/// are null.
		/// </summary>
		private readonly SubSection[] m_displayedSubSections = new SubSection[DISPLAY_COUNT];
		private readonly SubSectionList m_subsections;
		/// <summary>
		/// Which subsection each chunk model belongs to. A model is filed in at most one
		/// subsection, and AddViewToSubsection checks this map to avoid adding a model twice.
		/// </summary>
		private readonly Dictionary<ChunkElementModel, SubSection> m_elementSubSectionMap;

		/// <summary>
		/// Static, so released ChunkElement views are reused across all section instances; the size
		/// counter counts views created because the pool was empty.
		/// </summary>
		private static readonly JavaObjectPool m_chunkViewPool = new JavaObjectPool();
		private static int m_chunkViewPoolSize;

		public SectionElement(Context context, ANHorizontalScrollView scrollView)
			: base(context)
		{
			m_subsections = new SubSectionList();
			m_elementSubSectionMap = new Dictionary<ChunkElementModel, SubSection>();
			var windowSize = AndroidUtils.GetWindowSize();
			// For example, a 1080×1920 window gives subsections 3840 wide.
			m_subsectionSize = Math.Max(windowSize.X, windowSize.Y) * 2;
			scrollView.VisibleAreaChanged += ScrollView_VisibleAreaChanged;
			m_currentVisibleArea = new Range(scrollView.ScrollX, scrollView.ScrollX + scrollView.Width);
		}

		#region IAudioViewSectionView implementation

		public float BorderWidth
		{
			get { return m_borderWidth; }
			set
			{
				m_borderWidth = value;
				// Applies the width to one side only, passing zero for the other three.
				SetBorderWidths(0,0,m_borderWidth,0);
			}
		}

		#region ViewElement overrides

		public override void AddChild(IViewElement item)
		{
			((ChunkElementModel)item).BoundsChanged += ChildVewElement_BoundsChanged;
			// Does not call the base implementation. UpdateContainingSubsection files the model
			// and adds a native view only if its subsection is on display.
			UpdateContainingSubsection(item);
		}

		public override void RemoveChild(IViewElement item)
		{
			var vm = (ChunkElementModel)item;
			vm.BoundsChanged -= ChildVewElement_BoundsChanged;
			RemoveViewFromSubsection(vm);
		}

		public override void RemoveAllViews()
		{
			m_subsections.Clear();
			m_elementSubSectionMap.Clear();
			CleanupDisplayedSubsections();
		}

		#endregion

		/// <summary>
		/// Detaches the native views of every displayed subsection and empties the slots; the
		/// subsections and the model grouping are left as they are.
		/// </summary>
		private void CleanupDisplayedSubsections()
		{
			for (int i = 0; i < DISPLAY_COUNT; i++)
			{
				if (m_displayedSubSections[i] != null)
				{
					RemoveNativeViews(m_displayedSubSections[i].Children);
					m_displayedSubSections[i] = null;
				}
			}
		}

		private void ScrollView_VisibleAreaChanged (object sender, ScrollEventArgs e)
		{
			// Bounds are in dp while the scroll rectangle is compared in pixels, so the bounds are
			// converted before the intersection test.
			var thisRectangle = AndroidUtils.ConvertDpToPx(Rectangle.Round(Bounds));

			// if we can't intersect - our parent should be invisible
			if (!e.VisibleRectangle.IntersectsWith (thisRectangle))
			{
				CleanupDisplayedSubsections();
				return;
			}

			// Only the horizontal extent matters. It is stored so that UpdateContainingSubsection
			// can repeat the selection later.
			var newVisibleArea = new Range(e.VisibleRectangle.Left, e.VisibleRectangle.Right);
			m_currentVisibleArea = newVisibleArea;
			UpdateVisibleSubSections(newVisibleArea);
		}

		/// <summary>
		/// Chooses the three display slots, then adds or removes native views only for subsections
		/// entering or leaving the display. Children that stay displayed keep their views.
		/// </summary>
		private void UpdateVisibleSubSections(Range visibleArea)
		{
			if (visibleArea == null)
				return;

			var newSubSections = new SubSection[DISPLAY_COUNT];
			var minSubSectionIndex = m_subsections.FindContainingSubSectionIndex(visibleArea.Min);
			newSubSections[1] = minSubSectionIndex >= 0 ? m_subsections[minSubSectionIndex] : null;

			// The right edge only reuses an existing subsection and never creates one; the slot is
			// dropped when the left-edge subsection already covers that edge.
			newSubSections[2] = m_subsections.FindContainingSubSection (visibleArea.Max);
			if (newSubSections[1] == newSubSections[2])
				newSubSections[2] = null;

			// A missing left-edge subsection is created and its index looked up again, because the
			// sort after Add can shift positions.
			if (newSubSections[1] == null)
			{
				newSubSections[1] = new SubSection (CalculateSubSectionRangeContaining (visibleArea.Min));
				m_subsections.Add (newSubSections[1]);
				minSubSectionIndex = m_subsections.FindContainingSubSectionIndex (visibleArea.Min);
			}

			// Slot 0 is the predecessor in sort order, which need not be adjacent in x; at index 0
			// there is none.
			newSubSections[0] = minSubSectionIndex > 0 ? m_subsections[minSubSectionIndex - 1] : null;

			// remove old subsections
			foreach (var old in m_displayedSubSections)
			{
				if (old != null)
				{
					int count = 0;
					foreach (var newSub in newSubSections)
					{
						if (old != newSub)
							count++;
					}

					// An old subsection that differs from all three new slots (null slots count as
					// differing) has left the display.
					if (count == DISPLAY_COUNT)
						RemoveNativeViews(old.Children);
				}
			}

			// add newsubsections
			foreach (var newSub in newSubSections)
			{
				if (newSub != null)
				{
					int count = 0;
					foreach (var old in m_displayedSubSections)
					{
						if (newSub != old)
							count++;
					}

					// Likewise, a new subsection that matches none of the old slots is entering
					// the display and needs native views.
					if (count == DISPLAY_COUNT)
						AddNativeViews(newSub.Children);
				}
			}

			// set the new subsections
			m_displayedSubSections[0] = newSubSections[0];
			m_displayedSubSections[1] = newSubSections[1];
			m_displayedSubSections[2] = newSubSections[2];
		}

		/// <summary>
		/// With a size of 3840, xpos 5000 gives 5000/3840 = 1, so the range is 3840 to 7680; any
		/// xpos from 0 to 3839 maps to 0 to 3840.
		/// </summary>
		private Range CalculateSubSectionRangeContaining(int xpos)
		{
			// do this based on a subsectionsize
			int rangeMin = (xpos / m_subsectionSize) * m_subsectionSize;
			int rangeMax = rangeMin + m_subsectionSize;
			return new Range(rangeMin, rangeMax);
		}

		private void RemoveNativeViews(IList<ChunkElementModel> views)
		{
			foreach (var v in views)
			{
				RemoveNativeView(v);
			}
		}

		private void AddNativeViews(IList<ChunkElementModel> views)
		{
			foreach (var v in views)
			{
				AddNativeView(v);
			}
		}

		private void ChildVewElement_BoundsChanged (object sender, BoundsChangedEventArgs e)
		{
			UpdateContainingSubsection(sender);
		}

		/// <summary>
		/// Files a chunk under the subsection holding its left edge. The chunk is removed first
		/// because AddViewToSubsection ignores models already in the map. A new subsection re-runs
		/// the slot selection so it can be displayed before the chunk is added.
		/// </summary>
		private void UpdateContainingSubsection(object sender)
		{
			var vm = (ChunkElementModel)sender;
			// Child bounds are relative to this section, so the section's left edge is added and
			// the sum is converted to pixels to match the subsection ranges.
			int x = GetElementAbsoulteXPosition(vm);
			var containingSubsection = m_subsections.FindContainingSubSection(x);
			RemoveViewFromSubsection(vm);

			if (containingSubsection == null)
			{
				var newRange = CalculateSubSectionRangeContaining(x);
				containingSubsection = new SubSection(newRange);
				m_subsections.Add(containingSubsection);

				// re-check the visible area
				UpdateVisibleSubSections(m_currentVisibleArea);
			}

			AddViewToSubsection(vm, containingSubsection);
		}

		private int GetElementAbsoulteXPosition(ChunkElementModel element)
		{
			return AndroidUtils.ConvertDpToPxInt(element.Bounds.Left + Bounds.Left);
		}

		private void AddViewToSubsection(ChunkElementModel view, SubSection subsection)
		{
			if (!m_elementSubSectionMap.ContainsKey(view))
			{
				subsection.Children.Add(view);
				m_elementSubSectionMap.Add(view, subsection);

				// The model gets a native view at once only when its subsection is currently
				// displayed.
				foreach (var displayed in m_displayedSubSections)
				{
					if (subsection == displayed)
						AddNativeView(view);
				}
			}
		}

		private void RemoveViewFromSubsection(ChunkElementModel view)
		{
			SubSection containingSubsection;
			if (m_elementSubSectionMap.TryGetValue(view, out containingSubsection))
			{
				// Takes the model out of its subsection and the map, and releases its native view
				// if it has one.
				containingSubsection.Children.Remove (view);
				m_elementSubSectionMap.Remove (view);
				RemoveNativeView(view);
			}
		}


		/// <summary>
		/// Reuses the model's existing ChunkElement; otherwise takes one from the shared pool;
		/// otherwise creates one through the model's window and counts it. The view is added only
		/// when it has no parent, so it is never added twice.
		/// </summary>
		private void AddNativeView(ChunkElementModel view)
		{
			var childView = view.View as ChunkElement;

			if (childView == null)
			{
				childView = (ChunkElement)m_chunkViewPool.Acquire();

				if (childView == null)
				{
					m_chunkViewPoolSize++;
					childView = (ChunkElement)view.Window.CreateChunkView();
				}
			}

			if (childView.Parent == null)
				AddView(childView);

			view.View = childView;
		}

		/// <summary>
		/// Detaches the view from the model and from this layout, then returns it to the shared
		/// pool for any section to reuse.
		/// </summary>
		private void RemoveNativeView(ChunkElementModel view)
		{
			var childView = view.View as ChunkElement;

			if (childView != null)
			{
				view.View = null;
				RemoveView(childView);
				m_chunkViewPool.Release (childView);
				childView = null;
			}
		}

		#endregion

		/// <summary>
		/// Pixel range of one subsection, plus the chunk models whose left edge falls inside it.
		/// </summary>
		private class SubSection : Range
		{
			public ObservableList<ChunkElementModel> Children { get; private set; }

			public SubSection(int min, int max)
				: base(min, max)
			{
				Initialise();
			}

			public SubSection(Range range)
				: base(range)
			{
				Initialise();
			}

			private void Initialise()
			{
				Children = new ObservableList<ChunkElementModel> ();
			}
		}

		/// <summary>
		/// Re-sorted with RangeComparer after every Add, Insert and indexer set, which the binary
		/// search relies on; the index passed to Insert does not survive the sort. Removal keeps
		/// the existing order without sorting.
		/// </summary>
		private class SubSectionList : IList<SubSection>
		{
			readonly List<SubSection> m_subsections = new List<SubSection>();
			readonly RangeComparer<int> m_comparer = new RangeComparer<int>();

			#region IList implementation

			public int IndexOf(SubSection item)
			{
				return m_subsections.IndexOf(item);
			}

			public void Insert(int index, SubSection item)
			{
				m_subsections.Insert(index, item);
				m_subsections.Sort(m_comparer);
			}

			public void RemoveAt(int index)
			{
				m_subsections.RemoveAt(index);
			}

			public SubSection this[int index]
			{
				get { return m_subsections[index]; }
				set
				{
					m_subsections[index] = value;
					m_subsections.Sort(m_comparer);
				}
			}

			#endregion

			#region ICollection implementation

			public void Add(SubSection item)
			{
				m_subsections.Add(item);
				m_subsections.Sort(m_comparer);
			}

			public void Clear()
			{
				m_subsections.Clear();
			}

			public bool Contains(SubSection item)
			{
				return m_subsections.Contains(item);
			}

			public void CopyTo(SubSection[] array, int arrayIndex)
			{
				m_subsections.CopyTo(array, arrayIndex);
			}

			public int Count
			{
				get { return m_subsections.Count; }
			}

			public bool IsReadOnly
			{
				get { return false; }
			}

			public bool Remove(SubSection item)
			{
				return m_subsections.Remove(item);
			}

			#endregion

			#region IEnumerable implementation

			public IEnumerator<SubSection> GetEnumerator()
			{
				return m_subsections.GetEnumerator();
			}

			#endregion

			/// <summary>
			/// Returns null when no subsection covers the position.
			/// </summary>
			public SubSection FindContainingSubSection(int val)
			{
				int index = FindContainingSubSectionIndex(val);
				if (index < 0)
					return null;

				return m_subsections[index];
			}

			/// <summary>
			/// Negative positions are clamped to 0. The result is an index into the sorted list,
			/// and callers treat a negative result as no containing subsection.
			/// </summary>
			public int FindContainingSubSectionIndex(int val)
			{
				if (val < 0)
					val = 0;

				var searcher = new BinarySearch<SubSection, int>(m_comparer.Compare);
				int res = searcher.Search(m_subsections, val);
				return res;
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return m_subsections.GetEnumerator();
			}

		}
	}
}
