using System;

namespace CBMCfg
{
	/// <summary>
	/// Description of the attribute source connecting to this input
	/// </summary>
	public struct TExtRefDesc
	{
		//!<name of subscribed IED
		public string	iedName;
		//!<LDinst of the linked control block
		public string	ldInst;
		//!<LNprefix of the linked control block
		public string	prefix;
		//!<LN class of the linked control block
		public string	lnClass;
		//!<LNinst of the linked control block
		public string	lnInst;
		//!<Data object reference of the linked control block
		public string	doName;
		//!<Data attribute reference of the linked control block
		public string	daName;
		//!<Functional constraint
		public string	fc;
		//!<Reference to GoCB/SvCB
		public string	gcbRef;
	};
	/// <summary>
	/// Network destination of the goose message
	/// </summary>
	public struct TExtRefAddr
	{
		//!<APPID of the GOOSE message
		public ushort	nAppId;
		//!<Configuration revision of the GoCB generating this message
		public uint	nConfRev;
		//!<Destination (multicast) MAC address
		public ulong	nMAC;
		//!<Index of the data value that will be used (zero based)
		public ushort	nDataIndex;
		//!<GOOSE ID string
		public string	sGOOSEID;
		//!<Dataset name that will be put into received message
		public string	sDatSetName;
		//!<Name of the input
		public string	sName;
	}
	/// <summary>
	/// Allows to configure attribute's subscription and GOOSE reception parameters
	/// </summary>
	public struct TExtRefConfig
	{
		//!<Signal source description
		public TExtRefDesc rDesc;
		//!<Signal network properties
		public TExtRefAddr rAddr;
		//!<File name to load the signal from (whether not defined the destination list is unavailable)
		public string sFileName;
	};
}
