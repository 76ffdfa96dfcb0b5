/*
 * Plain value holders for configuration data. A dataset has a name, an LD name and a list of
 * TFCDADesc members, while TRCBConfig and TGCBConfig hold the settings of report and GOOSE control
 * blocks, each with its dataset name as a string.
 */
using System;
using System.Collections.Generic;

namespace CBMCfg
{
	public struct TFCDADesc
	{
		public string ldInst;
		public string prefix;
		public string lnClass;
		public string lnInst;
		public string fc;
		public string doName;
		public string daName;
	}

	public struct TDatasetConfig
	{
		public string sName;
		public string sLDName;
		public List<TFCDADesc> aElements;
	}

	public struct TRCBConfig
	{
		public uint nTrigOpts;
		public uint nOptFields;
		public uint nConfRev;
		public uint nBuffTm;
		public uint nIntegrityPd;
		public string sDatSetName;
		public bool bBuffered;
		public string sReportId;
		public string sName;
		public string sLocation;
	};

	public struct TGCBConfig
	{
		public UInt16 nAppId;
		public UInt32 nConfRev;
		public UInt64 nMAC;
		public string sGOOSEID;
		public string sDatSetName;
		public string sName;
		public string sLocation;
	};
}
