#region Variable Descriptions
// Public
// uint		m_uiPayloadHigh		:: Payload data to pass with an event
// uint		m_uiPayloadLow		:: Payload data to pass with an event

// Private
// static readonly string m_strDisplayName :: The name of the event which is also it's unique identifier
#endregion
using System;
using System.IO;
using CalriNo.CommonLib.Extension;
using CalriNo.CommonLib.Protocol;

namespace CalriNo.CommonLib.Protocol {
/// <summary>
/// Carries two 32-bit payload words for an event; the XML readers here leave the payloads
/// untouched.
/// </summary>
public class EventReader : BaseConfig, IBaseXmlReader {

#region Variables

	public const uint Opcode = 8;

	private string m_strDefaultFileName;
	private static readonly string m_strDisplayName;
	private string m_strType;
	private string m_strVersion;
	private uint m_uiPayloadHigh;
	private uint m_uiPayloadLow;

#endregion

#region Constructors

	public EventReader() {
		m_strDefaultFileName = "";
		m_strType = "EventData";
		m_strVersion = "1.0";
	}

	static EventReader() {
		m_strDisplayName = "Event";
	}

#endregion

#region Properties

	public override string DefaultFileName {
		get {
			return(m_strDefaultFileName);
		}
	}

	static public string DisplayName {
		get {
			return(m_strDisplayName);
		}
	}

	public uint PayloadHigh {
		get {
			return(m_uiPayloadHigh);
		}
		set {
			m_uiPayloadHigh = value;
		}
	}

	public uint PayloadLow {
		get {
			return(m_uiPayloadLow);
		}
		set {
			m_uiPayloadLow = value;
		}
	}

	public override string Type {
		get {
			return(m_strType);
		}
	}

	public override string Version {
		get {
			return(m_strVersion);
		}
	}

#endregion

#region Methods, Public

	/// <summary>
	/// Both FromXML overloads do nothing, so an event's payload is set only through the properties
	/// or the byte constructor.
	/// </summary>
	public virtual void FromXML(StreamReader poData) {
	}

	public virtual void FromXML(string pstrData) {
	}

#endregion
}
}
