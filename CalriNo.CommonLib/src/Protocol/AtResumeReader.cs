#region Variable Descriptions
// Public
// static readonly int ID				:: ID of the command
#endregion
using CalriNo.CommonLib.Extension;

namespace CalriNo.CommonLib.Protocol {
	public class AtResumeReader {
		public static readonly int ID = (int)PriorityIDs.Resume;

		public AtResumeReader() {
		}

		/// <summary>
		/// The packet contents are ignored; only the type of command matters.
		/// </summary>
		public AtResumeReader(byte [] pbyteData) {
			// None of the bits in the ID container are used or cared about.
		}
	}
}
