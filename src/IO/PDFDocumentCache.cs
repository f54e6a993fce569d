using System;
using System.Collections.Generic;
using System.Linq;
using AudioNote.Util;

namespace AudioNote.IO
{
	/// <summary>
	/// Cache for prevent duplicate loads of the same PDF
	/// </summary>
	internal class PDFDocumentCache
	{
		/// <summary>
		/// Compares hashes by content. The default comparer for arrays would match only the same
		/// array instance.
		/// </summary>
		private class ByteArrayComparer : IEqualityComparer<byte[]>
		{
			public Boolean Equals(byte[] x, byte[] y)
			{
				// Two nulls are equal; a null and an array are not.
				if (x == null || y == null)
				{
					return x == y;
				}
				return x.SequenceEqual(y);
			}
			public int GetHashCode(byte[] key)
			{
				if (key == null) throw new ArgumentNullException("key");
				// Equal arrays have equal byte sums, as the dictionary needs. Unequal arrays may
				// share a sum (1,2 and 2,1 both give 3), and Equals then tells them apart.
				return key.Sum(x => x);
			}
		};

		private Dictionary<byte[], PDFDocumentBase> m_cacheDictionary;

		/// <summary>
		/// Initialises a new instance of the PDFDocumentCache class
		/// </summary>
		public PDFDocumentCache()
		{
			m_cacheDictionary = new Dictionary<byte[], PDFDocumentBase>(new ByteArrayComparer());
		}

		/// <summary>
		/// Returns whether a PDF document is cached
		/// </summary>
		/// <param name="doc">PDF document to check cache existance of</param>
		/// <returns>True if document in cache; otherwise; false</returns>
		public bool Contains(PDFDocumentBase doc)
		{
			return Contains(doc.DocumentHash);
		}

		/// <summary>
		/// Returns whether a PDF document is cached
		/// </summary>
		/// <param name="documentHash">Document hsah to check cache existance of</param>
		/// <returns>True if document in cache; otherwise; false</returns>
		public bool Contains(byte[] documentHash)
		{
			return m_cacheDictionary.ContainsKey(documentHash);
		}

		/// <summary>
		/// Gets a cached PDF document
		/// </summary>
		/// <param name="doc">PDF document to look up</param>
		/// <returns>Cached object</returns>
		public PDFDocumentBase GetPDF(PDFDocumentBase doc)
		{
			return Get(doc.DocumentHash);
		}

		/// <summary>
		/// Gets a cached PDF document
		/// </summary>
		/// <param name="documentHash">Document hash to look up</param>
		/// <returns>Cached object</returns>
		/// <exception cref="KeyNotFoundException">If document is not in cache</exception>
		public PDFDocumentBase Get(byte[] documentHash)
		{
			return m_cacheDictionary[documentHash];
		}

		/// <summary>
		/// Gets the cached version of a PDF doc or adds it to the cache if not present
		/// </summary>
		/// <param name="inDoc">The doc to check in cache and/or add to cache</param>
		/// <returns>The cached doc</returns>
		public PDFDocumentBase GetAndAddIfRequired(PDFDocumentBase inDoc)
		{
			PDFDocumentBase returnDoc;
			// The first document stored for a hash stays cached. A later document with an equal
			// hash gets that first one back and is not stored itself.
			if (! m_cacheDictionary.TryGetValue(inDoc.DocumentHash, out returnDoc))
			{
				m_cacheDictionary.Add(inDoc.DocumentHash, inDoc);
				returnDoc = inDoc;
			}

			return returnDoc;
		}

		/// <summary>
		/// Adds a document to the cache
		/// </summary>
		/// <param name="doc">Document to add to cache</param>
		/// <exception cref="ArgumentException">If doc is already in cache</exception>
		public void Add(PDFDocumentBase doc)
		{
			// Throws ArgumentException if a document with an equal hash is already cached; use
			// GetAndAddIfRequired to avoid that.
			m_cacheDictionary.Add(doc.DocumentHash, doc);
		}



		/// <summary>
		/// Clears this cache
		/// </summary>
		public void Clear()
		{
			m_cacheDictionary.Clear();
		}
	}
}
