/*
 * Holds an id, an untyped value and an unsigned reference count, with no behaviour of its own.
 */
namespace CalriNo.CommonLib.General
{
	internal class SharedNode
	{
		public int			m_iId;
		public object		m_oNodeValue;
		public uint			m_uiRefCount;

		public SharedNode()
		{
		}
	}
}
