using System;
using System.Collections.Generic;

namespace AudioNote.Model
{
	/// <summary>
	/// Identifies a link between items of content. Instances are tracked by their ID
	/// through weak references, so that the same ID always yields the same live instance.
	/// </summary>
	class ContentLink
	{
		/// <summary>
		/// Entries hold weak references, so this table never keeps a link alive. Entries for
		/// collected links stay until GarbageCollectLinks removes them.
		/// </summary>
		private static Dictionary<Guid, WeakReference> linksByID = new Dictionary<Guid, WeakReference>();
	
		public Guid Guid { get; private set; }

		public ContentLink() : this (Guid.NewGuid()) {}

		public static ContentLink GetLinkWithID(Guid guid)
		{
			bool created;
			return GetLinkWithID(guid, out created);
		}

		public static ContentLink GetLinkWithID(Guid guid, out bool created)
		{
			lock(linksByID) {
				WeakReference probableLink;
				ContentLink result = null;
				if(linksByID.TryGetValue(guid, out probableLink)) {
					result = probableLink.Target as ContentLink;
				}
				// A null result means the ID was never registered or its link was collected. The
				// constructor then replaces the stale entry.
				if(result == null) {
					result = new ContentLink(guid);
					created = true;
				} else {
					created = false;
				}
				return result;
			}
		}

		public static void GarbageCollectLinks()
		{
			lock(linksByID) {
				// Copy the entries first, because removing from the dictionary while enumerating
				// it throws.
				var allLinks = new LinkedList<KeyValuePair<Guid, WeakReference>>(linksByID);
				foreach(var kvp in allLinks) {
					if(!kvp.Value.IsAlive) {
						linksByID.Remove(kvp.Key);
					}
				}
			}
		}

		protected ContentLink(Guid guid)
		{
			this.Guid = guid;
			// Every instance registers itself here, overwriting any entry for the same ID. The
			// lock can be re-entered when called from GetLinkWithID.
			lock(linksByID) {
				linksByID[guid] = new WeakReference(this);
			}
		}
	}
}
