namespace CBMCfg
{
	/// <summary>
	/// These are bit flags for the report trigger options. The all value is 0x3E, and bit 0 is left
	/// unused.
	/// </summary>
	public enum S61850_REPORT_TRGOP
	{
		data_change        = 0x0002,
		quality_change     = 0x0004,
		data_update        = 0x0008,
		integrity          = 0x0010,
		general_interrogation = 0x0020,
		all					  = data_change | quality_change | data_update | integrity | general_interrogation
	};

	/// <summary>
	/// These are bit flags for optional report fields. all_urcb is all with buffer_overflow and
	/// entryID cleared, because those fields apply only to buffered reports.
	/// </summary>
	public enum S61850_REPORT_OPTFLD
	{
		reserved		= 0x0001,
		sequence_number = 0x0002,
		report_time_stamp = 0x0004,
		reason_for_inclusion = 0x0008,
		data_set_name = 0x0010,
		data_reference = 0x0020,
		buffer_overflow = 0x0040,
		entryID = 0x0080,
		conf_rev = 0x0100,
		segmentation = 0x0200,
		all_urcb = 0x3F3E,
		all	= 0x3FFE
	};

	/// <summary>
	/// The values follow the depth of the model tree, from the IED (0) down to a basic attribute
	/// (6).
	/// </summary>
	internal enum ICDDataNodeTypes
	{
		eIEDNode  = 0,
		eLDNode   = 1,
		eLNNode   = 2,
		eDONode   = 3,
		eSDONode  = 4,
		eDANode   = 5,
		eBDANode  = 6
	};

	/// <summary>
	/// The depth of a node in the model tree, as TreeNode.Level gives it: the IED is level 0, an LD
	/// level 1 and an LN level 2.
	/// </summary>
	internal enum ICDDataNodeLevels
	{
		eLNLevel  = 2
	};

	public enum HttpVerb {

		GET,
		POST,
		PUT,
		DELETE
	};
}
