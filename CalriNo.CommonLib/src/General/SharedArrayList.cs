/*
 * Keeps a list of values keyed by integer id, where adding an id that is already present raises a
 * share count instead of adding a second entry. Removing lowers that count, and the entry leaves
 * the list only at zero. The string overloads turn their id into an integer with CalcId and then
 * call the integer overloads, and every lookup is a linear scan through IndexOf(int).
 */
using System;
using System.Collections;

namespace CalriNo.CommonLib.General
{
	public class SharedArrayList : ICollection, IEnumerable
	{
		ArrayList recordList;

		public SharedArrayList()
		{
			this.recordList = new ArrayList();
		}

		public virtual int Count
		{
			get { return recordList.Count; }
		}

		public virtual bool IsSynchronized
		{
			get { return recordList.IsSynchronized; }
		}

		/// <summary>
		/// Returns the stored value itself, whereas GetEnumerator and CopyTo hand out the wrapping
		/// SharedNode objects.
		/// </summary>
		public object this[int index]
		{
			get
			{
				SharedNode node = (SharedNode)recordList[index];
				return node.m_oNodeValue;
			}
		}

		public virtual object SyncRoot
		{
			get { return recordList.SyncRoot; }
		}

		public int Add(string pstrId)
		{
			int id = CalcId(pstrId);
			return this.Add(id);
		} // Add(string pstrId)

		public int Add(object poValue, string pstrId)
		{
			int id = CalcId(pstrId);
			return this.Add(poValue, id);
		} // Add(object poValue, string pstrId)

		/// <summary>
		/// When the id already exists, its first value is kept and poValue is dropped; only the
		/// count grows, and the existing index is returned.
		/// </summary>
		public int Add(object poValue, int piId)
		{

			int index = this.IndexOf(piId);
			if (index == -1)
			{
				SharedNode node = new SharedNode();
				node.m_oNodeValue = poValue;
				node.m_iId = piId;
				node.m_uiRefCount = 1;
				return recordList.Add(node);
			}
			else
			{
				((SharedNode)recordList[index]).m_uiRefCount++;
				return index;
			}
		} // Add(object poValue, int piId)

		/// <summary>
		/// Returns -1 and adds nothing when the id is absent, because there is no value to store;
		/// Add(string) behaves the same way.
		/// </summary>
		public int Add(int piId)
		{
			int index = this.IndexOf(piId);
			if (index != -1)
			{
				((SharedNode)recordList[index]).m_uiRefCount++;
			} // if
			return index;
		} // Add(int piId)

		/// <summary>
		/// Ids are compared only as integers, so two strings count as the same entry whenever their
		/// hash codes match.
		/// </summary>
		public static int CalcId(string pstrId)
		{
			return pstrId.GetHashCode();
		} // CalcId(string pstrId)

		public virtual void CopyTo(Array array, int index)
		{
			recordList.CopyTo(array, index);
		}

		public virtual IEnumerator GetEnumerator()
		{
			return recordList.GetEnumerator();
		}

		public int IndexOf(string pstrId)
		{
			int id = CalcId(pstrId);
			return IndexOf(id);
		} // IndexOf (id)

		public int IndexOf(int piId)
		{
			int i = 0;
			foreach (SharedNode node in recordList)
			{
				if (node.m_iId == piId) return i;
				i++;
			}
			return -1;
		} // IndexOf(piId)

		public void Remove(int piId)
		{
			int index = this.IndexOf(piId);
			if (index != -1)
			{
				this.RemoveAt(index);
			} // if
		} // Remove(int piId)

		public void Remove(string pstrId)
		{
			int id = CalcId(pstrId);
			this.Remove(id);
		} // Remove(string pstrId)

		/// <summary>
		/// Each call lowers the count by one. For example, an id added three times stays in the
		/// list until the third call; later entries then shift down one index.
		/// </summary>
		public void RemoveAt(int piLocation)
		{
			SharedNode node = (SharedNode)recordList[piLocation];
			node.m_uiRefCount--;
			if (node.m_uiRefCount == 0)
			{
				recordList.RemoveAt(piLocation);
			}
		} // RemoveAt(int piLocation)

		public uint ShareCountAt(int piLocation)
		{
			SharedNode node = (SharedNode)recordList[piLocation];
			return node.m_uiRefCount;
		} // ShareCountAt(int piLocation)
	} // class SharedArrayList
} // namespace CalriNo.CommonLib.General
